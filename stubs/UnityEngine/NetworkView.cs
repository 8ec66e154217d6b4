// Stand-in for the game engine's NetworkView (UnityEngine): holds its view ID (registered with
// Network while set), observed component, state synchronisation and group, and sends RPCs.
namespace UnityEngine
{
	public sealed class NetworkView : Behaviour
	{
		NetworkViewID m_viewID;

		internal override void OnEngineDestroy()
		{
			Network.Unregister( this );
		}

		public NetworkViewID viewID
		{
			get { return m_viewID; }
			set
			{
				Network.Unregister( this );
				m_viewID = value;
				Network.Register( this );
			}
		}

		public Component observed { get; set; }

		public NetworkStateSynchronization stateSynchronization { get; set; } = NetworkStateSynchronization.ReliableDeltaCompressed;

		public int group { get; set; }

		public bool isMine
		{
			get { return m_viewID.isMine; }
		}

		public NetworkPlayer owner
		{
			get { return m_viewID.owner; }
		}

		public void RPC( string _name, RPCMode _mode, params object[] _args )
		{
			Network.SendRPC( this, _name, _mode, null, _args );
		}

		public void RPC( string _name, NetworkPlayer _target, params object[] _args )
		{
			Network.SendRPC( this, _name, RPCMode.Server, _target, _args );
		}

		public static NetworkView Find( NetworkViewID _viewID )
		{
			return Network.FindView( _viewID );
		}
	}
}
