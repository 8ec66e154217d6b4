// Stand-in for the game engine's network layer under its legacy networking (UnityEngine): carries
// Network's messages between programs over TCP, in length-prefixed binary frames on non-blocking
// sockets polled from the frame loop. The server listens on every address at its port, numbers
// the players that connect (1, 2, ...) and greets each with its number; a client connects to the
// address it was given. While a session is open, time is kept to the wall clock, so that two
// programs run at the same pace.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine
{
	internal sealed class NetworkTransport : INetworkTransport
	{
		const byte c_welcome = 0;
		const byte c_message = 1;

		sealed class Connection
		{
			public Socket m_socket;
			public NetworkPlayer m_player;
			public readonly MemoryStream m_out = new MemoryStream();
			public byte[] m_in = new byte[4096];
			public int m_inCount;
		}

		Socket m_listener;
		int m_maxConnections;
		int m_nextPlayer;
		readonly List<Connection> m_clients = new List<Connection>();
		// A client's connection to the server, and whether the server has greeted it yet.
		Connection m_server;
		bool m_welcomed;
		string m_host;
		int m_port;
		readonly WallClock m_clock = new WallClock();

		public bool Listen( int _port, int _maxConnections )
		{
			Shutdown();
			try
			{
				// Network messages travel over TCP in this stub, whereas Unity's legacy networking
				// sends through RakNet over UDP.
				m_listener = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
				m_listener.Bind( new IPEndPoint( IPAddress.Any, _port ) );
				m_listener.Listen( Math.Max( 1, _maxConnections ) );
				m_listener.Blocking = false;
			}
			catch ( SocketException )
			{
				Shutdown();
				return false;
			}
			m_maxConnections = _maxConnections;
			return true;
		}

		public bool Connect( string _host, int _port )
		{
			Shutdown();
			m_host = _host;
			m_port = _port;
			IPAddress address;
			try
			{
				if ( !IPAddress.TryParse( _host, out address ) )
				{
					address = Array.Find( Dns.GetHostAddresses( _host ), a => a.AddressFamily == AddressFamily.InterNetwork );
				}
				if ( address == null || _port <= 0 || _port > 65535 )
				{
					return false;
				}
				m_server = new Connection { m_socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp ), m_player = new NetworkPlayer( 0 ) };
				m_server.m_socket.Blocking = false;
				m_server.m_socket.NoDelay = true;
				m_server.m_socket.Connect( new IPEndPoint( address, _port ) );
			}
			catch ( SocketException e )
			{
				if ( e.SocketErrorCode != SocketError.WouldBlock && e.SocketErrorCode != SocketError.InProgress )
				{
					Shutdown();
					return false;
				}
			}
			return true;
		}

		public void Send( NetworkPlayer _to, NetworkMessage _message )
		{
			Connection c = _to.m_index == 0 && m_server != null ? m_server : m_clients.Find( x => x.m_player == _to );
			if ( c != null )
			{
				Write( c, c_message, w => WriteMessage( w, _message ) );
			}
		}

		public void CloseConnection( NetworkPlayer _player )
		{
			Connection c = m_clients.Find( x => x.m_player == _player );
			if ( c != null )
			{
				m_clients.Remove( c );
				Close( c );
			}
		}

		public void Shutdown()
		{
			foreach ( Connection c in m_clients )
			{
				Close( c );
			}
			m_clients.Clear();
			if ( m_server != null )
			{
				Close( m_server );
				m_server = null;
			}
			if ( m_listener != null )
			{
				m_listener.Close();
				m_listener = null;
			}
			m_welcomed = false;
			m_nextPlayer = 0;
			m_clock.Pace( false );
		}

		public void Poll()
		{
			// While listening or connected, time follows the wall clock from the session's start
			m_clock.Pace( m_listener != null || m_server != null );
			while ( m_listener != null && m_listener.Poll( 0, SelectMode.SelectRead ) )
			{
				Accept();
			}
			foreach ( Connection c in m_clients.ToArray() )
			{
				if ( m_clients.Contains( c ) && ( !Flush( c ) || !Read( c ) ) )
				{
					m_clients.Remove( c );
					Close( c );
					Network.PlayerDisconnected( c.m_player );
				}
			}
			// A connection in progress is ready once writable, refused or lost once in error.
			Connection server = m_server;
			if ( server != null && ( server.m_socket.Poll( 0, SelectMode.SelectError ) || ( server.m_socket.Connected || server.m_socket.Poll( 0, SelectMode.SelectWrite ) ) && ( !Flush( server ) || !Read( server ) ) ) && server == m_server )
			{
				bool welcomed = m_welcomed;
				Shutdown();
				if ( welcomed )
				{
					Network.ConnectionLost();
				}
				else
				{
					// In this stub every failure gives the single code ConnectionFailed, even when
					// the server is full and has only closed the accepted socket; Unity's
					// NetworkConnectionError also has codes such as TooManyConnectedPlayers.
					Network.ConnectionFailed( m_host, m_port, NetworkConnectionError.ConnectionFailed );
				}
			}
		}

		void Accept()
		{
			Socket socket;
			try
			{
				socket = m_listener.Accept();
			}
			catch ( SocketException )
			{
				return;
			}
			if ( m_clients.Count >= m_maxConnections )
			{
				socket.Close();
				return;
			}
			socket.Blocking = false;
			socket.NoDelay = true;
			Connection c = new Connection { m_socket = socket, m_player = new NetworkPlayer( ++m_nextPlayer ) };
			m_clients.Add( c );
			IPEndPoint remote = (IPEndPoint)socket.RemoteEndPoint;
			Write( c, c_welcome, w =>
			{
				w.Write( c.m_player.m_index );
				w.Write( remote.Address.ToString() );
				w.Write( remote.Port );
			} );
			Network.PlayerConnected( c.m_player, remote.Address.ToString(), remote.Port );
		}

		static void Close( Connection _c )
		{
			Flush( _c );
			_c.m_socket.Close();
		}

		static void Write( Connection _c, byte _type, Action<BinaryWriter> _body )
		{
			MemoryStream payload = new MemoryStream();
			BinaryWriter w = new BinaryWriter( payload );
			w.Write( _type );
			_body( w );
			w.Flush();
			_c.m_out.Write( BitConverter.GetBytes( (int)payload.Length ), 0, 4 );
			payload.WriteTo( _c.m_out );
			Flush( _c );
		}

		// Sends what the socket takes now and keeps the rest; false once the connection is broken.
		static bool Flush( Connection _c )
		{
			if ( _c.m_out.Length == 0 || !_c.m_socket.Connected )
			{
				return true;
			}
			SocketError error;
			int sent = _c.m_socket.Send( _c.m_out.GetBuffer(), 0, (int)_c.m_out.Length, SocketFlags.None, out error );
			if ( error == SocketError.WouldBlock )
			{
				return true;
			}
			if ( error != SocketError.Success )
			{
				return false;
			}
			byte[] rest = new byte[_c.m_out.Length - sent];
			Array.Copy( _c.m_out.GetBuffer(), sent, rest, 0, rest.Length );
			_c.m_out.SetLength( 0 );
			_c.m_out.Write( rest, 0, rest.Length );
			return true;
		}

		// Takes in what has arrived and handles each whole frame; false once the connection is closed.
		bool Read( Connection _c )
		{
			while ( true )
			{
				if ( _c.m_inCount == _c.m_in.Length )
				{
					Array.Resize( ref _c.m_in, _c.m_in.Length * 2 );
				}
				SocketError error;
				int received = _c.m_socket.Receive( _c.m_in, _c.m_inCount, _c.m_in.Length - _c.m_inCount, SocketFlags.None, out error );
				if ( error == SocketError.WouldBlock )
				{
					break;
				}
				if ( error != SocketError.Success || received == 0 )
				{
					return false;
				}
				_c.m_inCount += received;
			}
			int start = 0;
			while ( _c.m_inCount - start >= 4 )
			{
				int length = BitConverter.ToInt32( _c.m_in, start );
				if ( _c.m_inCount - start - 4 < length )
				{
					break;
				}
				BinaryReader r = new BinaryReader( new MemoryStream( _c.m_in, start + 4, length ) );
				start += 4 + length;
				if ( r.ReadByte() == c_welcome )
				{
					int index = r.ReadInt32();
					string ip = r.ReadString();
					int port = r.ReadInt32();
					m_welcomed = true;
					Network.ConnectedToServer( index, ip, port );
				}
				else
				{
					Network.Received( ReadMessage( r ) );
				}
				// What the frame ran may have closed this connection (a disconnect)
				if ( _c != m_server && !m_clients.Contains( _c ) || _c == m_server && m_server == null )
				{
					return true;
				}
			}
			Array.Copy( _c.m_in, start, _c.m_in, 0, _c.m_inCount - start );
			_c.m_inCount -= start;
			return true;
		}

		static void WriteMessage( BinaryWriter _w, NetworkMessage _m )
		{
			_w.Write( (byte)_m.m_kind );
			_w.Write( _m.m_sender.m_index );
			_w.Write( _m.m_timestamp );
			WriteValue( _w, _m.m_viewID );
			_w.Write( _m.m_group );
			WriteValue( _w, _m.m_name );
			WriteValue( _w, _m.m_args );
			_w.Write( (int)_m.m_mode );
			WriteValue( _w, _m.m_target.HasValue ? (object)_m.m_target.Value : null );
			WriteValue( _w, _m.m_prefab );
			WriteValue( _w, _m.m_position );
			WriteValue( _w, _m.m_rotation );
			WriteValue( _w, _m.m_viewIDs == null ? null : Array.ConvertAll( _m.m_viewIDs, id => (object)id ) );
			WriteValue( _w, _m.m_state == null ? null : _m.m_state.ToArray() );
			WriteValue( _w, _m.m_player );
		}

		static NetworkMessage ReadMessage( BinaryReader _r )
		{
			NetworkMessage m = new NetworkMessage();
			m.m_kind = (NetworkMessageKind)_r.ReadByte();
			m.m_sender = new NetworkPlayer( _r.ReadInt32() );
			m.m_timestamp = _r.ReadDouble();
			m.m_viewID = (NetworkViewID)ReadValue( _r );
			m.m_group = _r.ReadInt32();
			m.m_name = (string)ReadValue( _r );
			m.m_args = (object[])ReadValue( _r );
			m.m_mode = (RPCMode)_r.ReadInt32();
			m.m_target = (NetworkPlayer?)ReadValue( _r );
			m.m_prefab = (string)ReadValue( _r );
			m.m_position = (Vector3)ReadValue( _r );
			m.m_rotation = (Quaternion)ReadValue( _r );
			object[] ids = (object[])ReadValue( _r );
			m.m_viewIDs = ids == null ? null : Array.ConvertAll( ids, id => (NetworkViewID)id );
			object[] state = (object[])ReadValue( _r );
			m.m_state = state == null ? null : new List<object>( state );
			m.m_player = (NetworkPlayer)ReadValue( _r );
			return m;
		}

		// RPC arguments and state values: a type tag, then the value.
		static void WriteValue( BinaryWriter _w, object _v )
		{
			if ( _v == null ) { _w.Write( (byte)0 ); }
			else if ( _v is bool ) { _w.Write( (byte)1 ); _w.Write( (bool)_v ); }
			else if ( _v is char ) { _w.Write( (byte)2 ); _w.Write( (ushort)(char)_v ); }
			else if ( _v is short ) { _w.Write( (byte)3 ); _w.Write( (short)_v ); }
			else if ( _v is int ) { _w.Write( (byte)4 ); _w.Write( (int)_v ); }
			else if ( _v is float ) { _w.Write( (byte)5 ); _w.Write( (float)_v ); }
			else if ( _v is string ) { _w.Write( (byte)6 ); _w.Write( (string)_v ); }
			else if ( _v is Vector3 ) { Vector3 v = (Vector3)_v; _w.Write( (byte)7 ); _w.Write( v.x ); _w.Write( v.y ); _w.Write( v.z ); }
			else if ( _v is Quaternion ) { Quaternion q = (Quaternion)_v; _w.Write( (byte)8 ); _w.Write( q.x ); _w.Write( q.y ); _w.Write( q.z ); _w.Write( q.w ); }
			else if ( _v is NetworkViewID ) { NetworkViewID id = (NetworkViewID)_v; _w.Write( (byte)9 ); _w.Write( id.m_id ); _w.Write( id.m_owner ); }
			else if ( _v is NetworkPlayer ) { _w.Write( (byte)10 ); _w.Write( ( (NetworkPlayer)_v ).m_index ); }
			else if ( _v is object[] )
			{
				object[] a = (object[])_v;
				_w.Write( (byte)11 );
				_w.Write( a.Length );
				foreach ( object o in a )
				{
					WriteValue( _w, o );
				}
			}
			else
			{
				Debug.LogError( "The network can't send a value of type " + _v.GetType() );
				_w.Write( (byte)0 );
			}
		}

		static object ReadValue( BinaryReader _r )
		{
			switch ( _r.ReadByte() )
			{
				case 1: return _r.ReadBoolean();
				case 2: return (char)_r.ReadUInt16();
				case 3: return _r.ReadInt16();
				case 4: return _r.ReadInt32();
				case 5: return _r.ReadSingle();
				case 6: return _r.ReadString();
				case 7: return new Vector3( _r.ReadSingle(), _r.ReadSingle(), _r.ReadSingle() );
				case 8: return new Quaternion( _r.ReadSingle(), _r.ReadSingle(), _r.ReadSingle(), _r.ReadSingle() );
				case 9: return new NetworkViewID( _r.ReadInt32(), _r.ReadInt32() );
				case 10: return new NetworkPlayer( _r.ReadInt32() );
				case 11:
					object[] a = new object[_r.ReadInt32()];
					for ( int i = 0; i < a.Length; ++i )
					{
						a[i] = ReadValue( _r );
					}
					return a;
				default: return null;
			}
		}
	}
}
