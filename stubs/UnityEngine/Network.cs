// Stand-in for the game engine's legacy networking (UnityEngine): Network, NetworkPlayer,
// NetworkViewID, NetworkMessageInfo, BitStream and the enums. One program works as a server on its
// own: InitializeServer, view IDs, Network.Instantiate, RPCs (buffered ones kept) run the [RPC]
// methods of this peer when it is a receiver, Disconnect. Messages are built as NetworkMessage
// values and routed (run here, and handed to a transport for the other peers); the transport
// between programs is in NetworkTransport.cs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum NetworkPeerType
	{
		Disconnected = 0,
		Server = 1,
		Client = 2,
		Connecting = 3
	}

	public enum NetworkStateSynchronization
	{
		Off = 0,
		ReliableDeltaCompressed = 1,
		Unreliable = 2
	}

	public enum RPCMode
	{
		Server = 0,
		Others = 1,
		OthersBuffered = 5,
		All = 2,
		AllBuffered = 6
	}

	public enum NetworkDisconnection
	{
		LostConnection = 20,
		Disconnected = 19
	}

	public enum NetworkConnectionError
	{
		NoError = 0,
		RSAPublicKeyMismatch = 21,
		InvalidPassword = 23,
		ConnectionFailed = 15,
		TooManyConnectedPlayers = 18,
		ConnectionBanned = 22,
		AlreadyConnectedToServer = 16,
		AlreadyConnectedToAnotherServer = -1,
		CreateSocketOrThreadFailure = -2,
		IncorrectParameters = -3,
		EmptyConnectTarget = -4,
		InternalDirectConnectFailed = -5,
		NATTargetNotConnected = 69,
		NATTargetConnectionLost = 71,
		NATPunchthroughFailed = 73
	}

	public struct NetworkPlayer
	{
		internal int m_index;

		internal NetworkPlayer( int _index )
		{
			m_index = _index;
		}

		public string ipAddress
		{
			get { return Network.AddressOf( this ).Key; }
		}

		public int port
		{
			get { return Network.AddressOf( this ).Value; }
		}

		// No NAT facilitator is used, so the external address is unknown, as the engine reports it.
		public string externalIP
		{
			get { return "UNASSIGNED_SYSTEM_ADDRESS"; }
		}

		public int externalPort
		{
			get { return 65535; }
		}

		public string guid
		{
			get { return m_index.ToString(); }
		}

		public static bool operator ==( NetworkPlayer _a, NetworkPlayer _b )
		{
			return _a.m_index == _b.m_index;
		}

		public static bool operator !=( NetworkPlayer _a, NetworkPlayer _b )
		{
			return _a.m_index != _b.m_index;
		}

		public override bool Equals( object _other )
		{
			return _other is NetworkPlayer && ( (NetworkPlayer)_other ).m_index == m_index;
		}

		public override int GetHashCode()
		{
			return m_index;
		}

		public override string ToString()
		{
			return m_index.ToString();
		}
	}

	public struct NetworkViewID
	{
		internal int m_id;
		internal int m_owner;

		internal NetworkViewID( int _id, int _owner )
		{
			m_id = _id;
			m_owner = _owner;
		}

		public static NetworkViewID unassigned
		{
			get { return new NetworkViewID(); }
		}

		public bool isMine
		{
			get { return m_id != 0 && m_owner == Network.player.m_index; }
		}

		public NetworkPlayer owner
		{
			get { return new NetworkPlayer( m_owner ); }
		}

		public static bool operator ==( NetworkViewID _a, NetworkViewID _b )
		{
			return _a.m_id == _b.m_id && _a.m_owner == _b.m_owner;
		}

		public static bool operator !=( NetworkViewID _a, NetworkViewID _b )
		{
			return !( _a == _b );
		}

		public override bool Equals( object _other )
		{
			return _other is NetworkViewID && (NetworkViewID)_other == this;
		}

		public override int GetHashCode()
		{
			return m_id * 397 ^ m_owner;
		}

		public override string ToString()
		{
			return m_id == 0 ? "ViewID unassigned" : "ViewID " + m_id + " (owner " + m_owner + ")";
		}
	}

	public struct NetworkMessageInfo
	{
		public double timestamp { get; internal set; }
		public NetworkPlayer sender { get; internal set; }
		public NetworkView networkView { get; internal set; }
	}

	// Writes values into a queue, or reads them back in the same order.
	public sealed class BitStream
	{
		internal readonly List<object> m_values;
		int m_read;
		readonly bool m_writing;

		internal BitStream()
		{
			m_values = new List<object>();
			m_writing = true;
		}

		internal BitStream( List<object> _values )
		{
			m_values = _values;
			m_writing = false;
		}

		public bool isWriting
		{
			get { return m_writing; }
		}

		public bool isReading
		{
			get { return !m_writing; }
		}

		void Value<T>( ref T _value )
		{
			if ( m_writing )
			{
				m_values.Add( _value );
				return;
			}
			if ( m_read >= m_values.Count )
			{
				Debug.LogError( "BitStream: reading past the end of the stream" );
				return;
			}
			object v = m_values[m_read++];
			_value = v is T ? (T)v : (T)Convert.ChangeType( v, typeof( T ) );
		}

		public void Serialize( ref bool _value ) { Value( ref _value ); }
		public void Serialize( ref char _value ) { Value( ref _value ); }
		public void Serialize( ref short _value ) { Value( ref _value ); }
		public void Serialize( ref int _value ) { Value( ref _value ); }
		public void Serialize( ref float _value ) { Value( ref _value ); }
		/// <summary>
		/// The maxDelta overloads ignore their limit: each value is queued whole, whatever maxDelta
		/// says.
		/// </summary>
		public void Serialize( ref float _value, float _maxDelta ) { Value( ref _value ); }
		public void Serialize( ref Quaternion _value ) { Value( ref _value ); }
		public void Serialize( ref Quaternion _value, float _maxDelta ) { Value( ref _value ); }
		public void Serialize( ref Vector3 _value ) { Value( ref _value ); }
		public void Serialize( ref Vector3 _value, float _maxDelta ) { Value( ref _value ); }
		public void Serialize( ref NetworkPlayer _value ) { Value( ref _value ); }
		public void Serialize( ref NetworkViewID _value ) { Value( ref _value ); }
	}

	internal enum NetworkMessageKind
	{
		RPC,
		Instantiate,
		State,
		Destroy,
		RemoveRPCs
	}

	// One message between peers, as built by the sender: what a transport carries.
	internal sealed class NetworkMessage
	{
		public NetworkMessageKind m_kind;
		public NetworkPlayer m_sender;
		public double m_timestamp;
		public NetworkViewID m_viewID;
		public int m_group;
		// RPC: the method, its arguments, who receives it (a mode, or one player).
		public string m_name;
		public object[] m_args;
		public RPCMode m_mode;
		public NetworkPlayer? m_target;
		// Instantiate: the prefab (its resource path), where, and the view IDs of its views in order.
		public string m_prefab;
		public Vector3 m_position;
		public Quaternion m_rotation;
		public NetworkViewID[] m_viewIDs;
		// State: what the observed component wrote.
		public List<object> m_state;
		// RemoveRPCs: whose buffered messages go (by player, or by view when m_viewID is set).
		public NetworkPlayer m_player;
	}

	// Carries messages to the other peers. It reports back through Network's internal calls
	// (PlayerConnected, ConnectedToServer, Receive, ...). With none set, this program is alone.
	internal interface INetworkTransport
	{
		bool Listen( int _port, int _maxConnections );
		bool Connect( string _host, int _port );
		void Send( NetworkPlayer _to, NetworkMessage _message );
		void CloseConnection( NetworkPlayer _player );
		void Poll();
		void Shutdown();
	}

	public static class Network
	{
		internal static INetworkTransport s_transport = new NetworkTransport();

		const string c_loopback = "127.0.0.1";
		static NetworkPeerType s_peerType;
		static int s_player = -1;
		static int s_nextViewID;
		static readonly Dictionary<int, KeyValuePair<string, int>> s_addresses = new Dictionary<int, KeyValuePair<string, int>>();
		static readonly List<NetworkPlayer> s_connections = new List<NetworkPlayer>();
		static readonly List<NetworkMessage> s_buffer = new List<NetworkMessage>();
		static readonly Dictionary<NetworkViewID, NetworkView> s_views = new Dictionary<NetworkViewID, NetworkView>();
		static readonly Queue<KeyValuePair<string, object>> s_events = new Queue<KeyValuePair<string, object>>();
		static double s_lastStateSend;

		internal static void Reset()
		{
			if ( s_transport != null )
			{
				s_transport.Shutdown();
			}
			s_transport = new NetworkTransport();
			s_peerType = NetworkPeerType.Disconnected;
			s_player = -1;
			s_nextViewID = 0;
			s_addresses.Clear();
			s_connections.Clear();
			s_buffer.Clear();
			s_views.Clear();
			s_events.Clear();
			s_lastStateSend = 0.0;
			sendRate = 15.0f;
			isMessageQueueRunning = true;
		}

		public static NetworkPeerType peerType
		{
			get { return s_peerType; }
		}

		public static bool isServer
		{
			get { return s_peerType == NetworkPeerType.Server; }
		}

		public static bool isClient
		{
			get { return s_peerType == NetworkPeerType.Client; }
		}

		public static NetworkPlayer player
		{
			get { return new NetworkPlayer( s_player ); }
		}

		public static NetworkPlayer[] connections
		{
			get { return s_connections.ToArray(); }
		}

		public static float sendRate { get; set; } = 15.0f;

		public static bool isMessageQueueRunning { get; set; } = true;

		/// <summary>
		/// This is each program's own real time since startup, unlike Unity, where Network.time is
		/// kept in step with the server, so a timestamp that came from another program here is on
		/// that program's clock.
		/// </summary>
		public static double time
		{
			get { return Time.realtimeSinceStartup; }
		}

		internal static KeyValuePair<string, int> AddressOf( NetworkPlayer _player )
		{
			KeyValuePair<string, int> address;
			return s_addresses.TryGetValue( _player.m_index, out address ) ? address : new KeyValuePair<string, int>( "0.0.0.0", 0 );
		}

		// Engine messages reach every active object in the next network update.
		static void Notify( string _message, object _value )
		{
			s_events.Enqueue( new KeyValuePair<string, object>( _message, _value ) );
		}

		public static NetworkConnectionError InitializeServer( int _connections, int _listenPort, bool _useNat )
		{
			if ( s_peerType != NetworkPeerType.Disconnected )
			{
				Debug.LogError( "Failed to initialize network interface. Is the listen port already in use?" );
				return NetworkConnectionError.AlreadyConnectedToServer;
			}
			if ( _listenPort < 0 || _listenPort > 65535 || _connections < 0 )
			{
				return NetworkConnectionError.IncorrectParameters;
			}
			// _useNat is ignored, so no NAT punchthrough is set up, unlike Unity when it is true.
			if ( s_transport != null && !s_transport.Listen( _listenPort, _connections ) )
			{
				Debug.LogError( "Failed to initialize network interface. Is the listen port already in use?" );
				return NetworkConnectionError.CreateSocketOrThreadFailure;
			}
			s_peerType = NetworkPeerType.Server;
			s_player = 0;
			s_addresses[0] = new KeyValuePair<string, int>( c_loopback, _listenPort );
			Notify( "OnServerInitialized", null );
			return NetworkConnectionError.NoError;
		}

		public static NetworkConnectionError Connect( string _ip, int _remotePort )
		{
			return Connect( _ip, _remotePort, "" );
		}

		/// <summary>
		/// _password is ignored: it is neither sent nor checked, unlike Unity, where a wrong
		/// password ends the attempt with InvalidPassword.
		/// </summary>
		public static NetworkConnectionError Connect( string _ip, int _remotePort, string _password )
		{
			if ( s_peerType != NetworkPeerType.Disconnected )
			{
				return NetworkConnectionError.AlreadyConnectedToAnotherServer;
			}
			if ( string.IsNullOrEmpty( _ip ) )
			{
				return NetworkConnectionError.EmptyConnectTarget;
			}
			s_peerType = NetworkPeerType.Connecting;
			if ( s_transport == null || !s_transport.Connect( _ip, _remotePort ) )
			{
				ConnectionFailed( _ip, _remotePort, NetworkConnectionError.ConnectionFailed );
			}
			return NetworkConnectionError.NoError;
		}

		public static void Disconnect()
		{
			Disconnect( 200 );
		}

		/// <summary>
		/// _timeout is ignored: the transport is shut down at once rather than waiting up to that
		/// long for the other peers to be told.
		/// </summary>
		public static void Disconnect( int _timeout )
		{
			if ( s_peerType == NetworkPeerType.Disconnected )
			{
				return;
			}
			bool wasConnected = s_peerType != NetworkPeerType.Connecting;
			if ( s_transport != null )
			{
				s_transport.Shutdown();
			}
			s_peerType = NetworkPeerType.Disconnected;
			s_player = -1;
			s_connections.Clear();
			s_buffer.Clear();
			s_addresses.Clear();
			if ( wasConnected )
			{
				Notify( "OnDisconnectedFromServer", NetworkDisconnection.Disconnected );
			}
		}

		/// <summary>
		/// _sendDisconnectionNotification is ignored here, unlike Unity, where it decides whether
		/// the closed player is told; this peer still gets OnPlayerDisconnected from
		/// PlayerDisconnected when the player was in its connections.
		/// </summary>
		public static void CloseConnection( NetworkPlayer _target, bool _sendDisconnectionNotification )
		{
			if ( s_transport != null )
			{
				s_transport.CloseConnection( _target );
			}
			PlayerDisconnected( _target );
		}

		public static NetworkViewID AllocateViewID()
		{
			if ( s_peerType != NetworkPeerType.Server && s_peerType != NetworkPeerType.Client )
			{
				Debug.LogError( "Failed to allocate view ID because we are not connected." );
				return NetworkViewID.unassigned;
			}
			return new NetworkViewID( ++s_nextViewID, s_player );
		}

		// Instantiates here with new view IDs (set before Awake), and buffers the instantiation
		// for the other peers.
		public static Object Instantiate( Object _prefab, Vector3 _position, Quaternion _rotation, int _group )
		{
			if ( s_peerType != NetworkPeerType.Server && s_peerType != NetworkPeerType.Client )
			{
				Debug.LogError( "Failed Network.Instantiate because we are not connected." );
				return null;
			}
			GameObject source = _prefab as GameObject ?? ( _prefab is Component ? ( (Component)_prefab ).gameObject : null );
			if ( source == null )
			{
				Debug.LogError( "Network.Instantiate: the prefab is not a GameObject or Component" );
				return null;
			}
			int count = source.GetComponentsInChildren<NetworkView>( true ).Length;
			NetworkViewID[] ids = new NetworkViewID[count];
			for ( int i = 0; i < count; ++i )
			{
				ids[i] = AllocateViewID();
			}
			NetworkMessage message = new NetworkMessage { m_kind = NetworkMessageKind.Instantiate, m_sender = player, m_timestamp = time, m_group = _group, m_prefab = ResourcePath( source ), m_position = _position, m_rotation = _rotation, m_viewIDs = ids, m_mode = RPCMode.OthersBuffered };
			Object copy = InstantiateHere( _prefab, message );
			Route( message, true );
			return copy;
		}

		// The path the stage registered the prefab under, which the other peers load it by.
		static string ResourcePath( GameObject _prefab )
		{
			foreach ( KeyValuePair<string, Object> kv in Resources.s_registered )
			{
				if ( ReferenceEquals( kv.Value, _prefab ) )
				{
					return kv.Key;
				}
			}
			return _prefab.name;
		}

		static Object InstantiateHere( Object _prefab, NetworkMessage _message )
		{
			Object copy;
			Engine.BeginDefer();
			try
			{
				copy = Object.Instantiate( _prefab, _message.m_position, _message.m_rotation );
				GameObject go = copy as GameObject ?? ( (Component)copy ).gameObject;
				NetworkView[] views = go.GetComponentsInChildren<NetworkView>( true );
				for ( int i = 0; i < views.Length && i < _message.m_viewIDs.Length; ++i )
				{
					views[i].viewID = _message.m_viewIDs[i];
					views[i].group = _message.m_group;
				}
			}
			finally
			{
				Engine.EndDefer();
			}
			GameObject root = copy as GameObject ?? ( (Component)copy ).gameObject;
			if ( root != null )
			{
				NetworkView first = root.GetComponent<NetworkView>();
				Messages.Send( root, "OnNetworkInstantiate", new NetworkMessageInfo { timestamp = _message.m_timestamp, sender = _message.m_sender, networkView = first } );
			}
			return copy;
		}

		public static void Destroy( NetworkViewID _viewID )
		{
			NetworkView view = NetworkView.Find( _viewID );
			if ( view != null )
			{
				Destroy( view.gameObject );
			}
		}

		public static void Destroy( GameObject _gameObject )
		{
			if ( _gameObject == null )
			{
				return;
			}
			NetworkView view = _gameObject.GetComponent<NetworkView>();
			Object.Destroy( _gameObject );
			if ( view != null && s_peerType != NetworkPeerType.Disconnected )
			{
				Route( new NetworkMessage { m_kind = NetworkMessageKind.Destroy, m_sender = player, m_timestamp = time, m_viewID = view.viewID, m_mode = RPCMode.Others } );
			}
		}

		// Destroys the objects whose views the player owns (those it instantiated).
		public static void DestroyPlayerObjects( NetworkPlayer _player )
		{
			foreach ( NetworkView view in new List<NetworkView>( s_views.Values ) )
			{
				if ( view != null && view.viewID.m_owner == _player.m_index )
				{
					Destroy( view.gameObject );
				}
			}
		}

		public static void RemoveRPCs( NetworkPlayer _player )
		{
			s_buffer.RemoveAll( m => m.m_sender == _player );
			SendRemoval( new NetworkMessage { m_kind = NetworkMessageKind.RemoveRPCs, m_sender = player, m_player = _player } );
		}

		public static void RemoveRPCs( NetworkPlayer _player, int _group )
		{
			s_buffer.RemoveAll( m => m.m_sender == _player && m.m_group == _group );
			SendRemoval( new NetworkMessage { m_kind = NetworkMessageKind.RemoveRPCs, m_sender = player, m_player = _player, m_group = _group } );
		}

		public static void RemoveRPCs( NetworkViewID _viewID )
		{
			s_buffer.RemoveAll( m => m.m_kind == NetworkMessageKind.RPC && m.m_viewID == _viewID );
			SendRemoval( new NetworkMessage { m_kind = NetworkMessageKind.RemoveRPCs, m_sender = player, m_viewID = _viewID } );
		}

		// Buffers live on the server: a client asks it to remove them.
		static void SendRemoval( NetworkMessage _message )
		{
			if ( s_peerType == NetworkPeerType.Client && s_transport != null )
			{
				s_transport.Send( new NetworkPlayer( 0 ), _message );
			}
		}

		internal static void Register( NetworkView _view )
		{
			if ( _view.viewID != NetworkViewID.unassigned )
			{
				s_views[_view.viewID] = _view;
			}
		}

		internal static void Unregister( NetworkView _view )
		{
			NetworkView found;
			if ( s_views.TryGetValue( _view.viewID, out found ) && ReferenceEquals( found, _view ) )
			{
				s_views.Remove( _view.viewID );
			}
		}

		internal static NetworkView FindView( NetworkViewID _viewID )
		{
			NetworkView view;
			return s_views.TryGetValue( _viewID, out view ) && view != null ? view : null;
		}

		// Builds an RPC of a view and routes it.
		internal static void SendRPC( NetworkView _view, string _name, RPCMode _mode, NetworkPlayer? _target, object[] _args )
		{
			if ( s_peerType != NetworkPeerType.Server && s_peerType != NetworkPeerType.Client )
			{
				Debug.LogError( "Can't send RPC function since no connection was started." );
				return;
			}
			Route( new NetworkMessage { m_kind = NetworkMessageKind.RPC, m_sender = player, m_timestamp = time, m_viewID = _view.viewID, m_group = _view.group, m_name = _name, m_args = _args ?? new object[0], m_mode = _mode, m_target = _target } );
		}

		static bool Buffered( RPCMode _mode )
		{
			return _mode == RPCMode.AllBuffered || _mode == RPCMode.OthersBuffered;
		}

		// Delivery: runs the message here if this peer receives it, keeps it if buffered (on the
		// server), and hands it to the transport for the other peers (a client sends through the
		// server, which relays it).
		internal static void Route( NetworkMessage _message )
		{
			Route( _message, false );
		}

		static void Route( NetworkMessage _message, bool _ranHere )
		{
			bool fromHere = _message.m_sender.m_index == s_player;
			bool here;
			if ( _message.m_target.HasValue )
			{
				here = _message.m_target.Value.m_index == s_player;
			}
			else if ( _message.m_mode == RPCMode.Server )
			{
				here = isServer;
			}
			else if ( _message.m_mode == RPCMode.All || _message.m_mode == RPCMode.AllBuffered )
			{
				here = true;
			}
			else
			{
				here = !fromHere;
			}
			if ( here && !_ranHere )
			{
				Receive( _message );
			}
			if ( isServer && Buffered( _message.m_mode ) )
			{
				s_buffer.Add( _message );
			}
			if ( s_transport == null )
			{
				return;
			}
			if ( isClient )
			{
				if ( fromHere && !( _message.m_target.HasValue && _message.m_target.Value.m_index == s_player ) )
				{
					s_transport.Send( new NetworkPlayer( 0 ), _message );
				}
				return;
			}
			foreach ( NetworkPlayer p in s_connections )
			{
				// The server relays another peer's state by serialising the view itself, to all but
				// the view's owner.
				if ( p == _message.m_sender || ( _message.m_target.HasValue && _message.m_target.Value != p ) || _message.m_mode == RPCMode.Server && !_message.m_target.HasValue || _message.m_kind == NetworkMessageKind.State && ( !fromHere || p == _message.m_viewID.owner ) )
				{
					continue;
				}
				s_transport.Send( p, _message );
			}
		}

		// Runs a message on this peer (one built here or one the transport received).
		internal static void Receive( NetworkMessage _message )
		{
			switch ( _message.m_kind )
			{
				case NetworkMessageKind.RPC:
					RunRPC( _message );
					break;
				case NetworkMessageKind.Instantiate:
					GameObject prefab = Resources.Load( _message.m_prefab, typeof( GameObject ) ) as GameObject;
					if ( prefab == null )
					{
						Debug.LogError( "Network.Instantiate: no prefab '" + _message.m_prefab + "' to instantiate" );
						return;
					}
					InstantiateHere( prefab, _message );
					break;
				case NetworkMessageKind.Destroy:
					NetworkView gone = FindView( _message.m_viewID );
					if ( gone != null )
					{
						Object.Destroy( gone.gameObject );
					}
					break;
				case NetworkMessageKind.State:
					NetworkView view = FindView( _message.m_viewID );
					if ( view != null )
					{
						Serialize( view, new BitStream( _message.m_state ), _message );
					}
					break;
				case NetworkMessageKind.RemoveRPCs:
					if ( _message.m_viewID != NetworkViewID.unassigned )
					{
						RemoveRPCs( _message.m_viewID );
					}
					else
					{
						s_buffer.RemoveAll( m => m.m_sender == _message.m_player && ( _message.m_group == 0 || m.m_group == _message.m_group ) );
					}
					break;
			}
		}

		// Calls the [RPC] methods of that name on every script of the view's object (enabled or
		// not), with the arguments and, when the method takes it last, the message info.
		static void RunRPC( NetworkMessage _message )
		{
			NetworkView view = FindView( _message.m_viewID );
			if ( view == null )
			{
				Debug.LogWarning( "Could't invoke RPC function '" + _message.m_name + "' because the networkView '" + _message.m_viewID + "' doesn't exist" );
				return;
			}
			NetworkMessageInfo info = new NetworkMessageInfo { timestamp = _message.m_timestamp, sender = _message.m_sender, networkView = view };
			bool found = false;
			foreach ( Component c in view.gameObject.GetComponents<MonoBehaviour>() )
			{
				found |= Call( c, _message.m_name, _message.m_args, info, true );
			}
			if ( !found )
			{
				Debug.LogError( "RPC call failed because the function '" + _message.m_name + "' does not exist in any script attached to'" + view.gameObject.name + "'" );
			}
		}

		static bool Call( Component _target, string _name, object[] _args, NetworkMessageInfo _info, bool _needsRPC )
		{
			bool called = false;
			for ( Type t = _target.GetType(); t != null && t != typeof( MonoBehaviour ); t = t.BaseType )
			{
				foreach ( MethodInfo m in t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					if ( m.Name != _name || ( _needsRPC && !m.IsDefined( typeof( RPC ), true ) ) )
					{
						continue;
					}
					ParameterInfo[] ps = m.GetParameters();
					object[] args;
					if ( ps.Length == _args.Length )
					{
						args = _args;
					}
					else if ( ps.Length == _args.Length + 1 && ps[ps.Length - 1].ParameterType == typeof( NetworkMessageInfo ) )
					{
						args = new object[ps.Length];
						Array.Copy( _args, args, _args.Length );
						args[_args.Length] = _info;
					}
					else
					{
						continue;
					}
					try
					{
						m.Invoke( _target, args );
					}
					catch ( TargetInvocationException e )
					{
						Messages.LogException( e.InnerException ?? e );
					}
					catch ( ArgumentException e )
					{
						Debug.LogError( "RPC '" + _name + "' was called with arguments of the wrong types: " + e.Message );
					}
					called = true;
				}
				if ( called )
				{
					break;
				}
			}
			return called;
		}

		// The observed component writes or reads the view's state: a script through
		// OnSerializeNetworkView, a transform or body by its position and rotation.
		static void Serialize( NetworkView _view, BitStream _stream, NetworkMessage _message )
		{
			Component observed = _view.observed;
			if ( observed == null )
			{
				return;
			}
			NetworkMessageInfo info = new NetworkMessageInfo { timestamp = _message == null ? time : _message.m_timestamp, sender = _message == null ? player : _message.m_sender, networkView = _view };
			Transform t = observed as Transform;
			Rigidbody body = observed as Rigidbody;
			if ( t != null || body != null )
			{
				Transform tr = t ?? body.transform;
				Vector3 p = tr.position;
				Quaternion r = tr.rotation;
				_stream.Serialize( ref p );
				_stream.Serialize( ref r );
				if ( body != null )
				{
					Vector3 v = body.velocity;
					Vector3 w = body.angularVelocity;
					_stream.Serialize( ref v );
					_stream.Serialize( ref w );
					if ( _stream.isReading )
					{
						body.velocity = v;
						body.angularVelocity = w;
					}
				}
				if ( _stream.isReading )
				{
					tr.position = p;
					tr.rotation = r;
				}
				return;
			}
			Call( observed, "OnSerializeNetworkView", new object[] { _stream }, info, false );
		}

		// The network update of a frame: engine messages, the transport's traffic, then the state
		// of this peer's synchronised views at the send rate.
		internal static void Update()
		{
			while ( s_events.Count > 0 )
			{
				KeyValuePair<string, object> e = s_events.Dequeue();
				foreach ( GameObject go in Engine.SceneObjects() )
				{
					if ( go.activeInHierarchy )
					{
						Messages.Send( go, e.Key, e.Value );
					}
				}
			}
			if ( s_transport == null || !isMessageQueueRunning )
			{
				return;
			}
			s_transport.Poll();
			if ( s_connections.Count == 0 || sendRate <= 0.0f || time - s_lastStateSend < 1.0 / sendRate )
			{
				return;
			}
			s_lastStateSend = time;
			foreach ( NetworkView view in new List<NetworkView>( s_views.Values ) )
			{
				if ( view == null || !view.isActiveAndEnabled || view.stateSynchronization == NetworkStateSynchronization.Off || view.observed == null || !( view.isMine || isServer ) )
				{
					continue;
				}
				// Both synchronisation modes send the whole state at every send tick, changed or
				// not, whereas Unity's ReliableDeltaCompressed sends only what changed.
				BitStream stream = new BitStream();
				Serialize( view, stream, null );
				Route( new NetworkMessage { m_kind = NetworkMessageKind.State, m_sender = player, m_timestamp = time, m_viewID = view.viewID, m_group = view.group, m_state = stream.m_values, m_mode = RPCMode.Others } );
			}
		}

		// Calls for the transport.

		// A message from another peer: the server runs, keeps and relays it as its own routing
		// says; a client runs it.
		internal static void Received( NetworkMessage _message )
		{
			if ( isServer )
			{
				Route( _message );
			}
			else
			{
				Receive( _message );
			}
		}

		internal static void ConnectedToServer( int _playerIndex, string _ip, int _port )
		{
			s_peerType = NetworkPeerType.Client;
			s_player = _playerIndex;
			s_addresses[_playerIndex] = new KeyValuePair<string, int>( _ip, _port );
			s_connections.Add( new NetworkPlayer( 0 ) );
			Notify( "OnConnectedToServer", null );
		}

		internal static void ConnectionFailed( string _ip, int _port, NetworkConnectionError _error )
		{
			s_peerType = NetworkPeerType.Disconnected;
			Debug.Log( "The connection request to " + _ip + ":" + _port + " failed. Are you sure the server can be connected to?" );
			Notify( "OnFailedToConnect", _error );
		}

		internal static void ConnectionLost()
		{
			s_peerType = NetworkPeerType.Disconnected;
			s_player = -1;
			s_connections.Clear();
			Notify( "OnDisconnectedFromServer", NetworkDisconnection.LostConnection );
		}

		// On the server: a new player gets the buffered messages, then everyone hears of it.
		internal static void PlayerConnected( NetworkPlayer _player, string _ip, int _port )
		{
			s_connections.Add( _player );
			s_addresses[_player.m_index] = new KeyValuePair<string, int>( _ip, _port );
			if ( s_transport != null )
			{
				foreach ( NetworkMessage m in s_buffer )
				{
					s_transport.Send( _player, m );
				}
			}
			Notify( "OnPlayerConnected", _player );
		}

		internal static void PlayerDisconnected( NetworkPlayer _player )
		{
			if ( s_connections.Remove( _player ) )
			{
				Notify( "OnPlayerDisconnected", _player );
			}
		}
	}
}
