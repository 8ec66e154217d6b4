using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine;
using Xunit;

// Local-network racing over loopback on the stage's network track (example/Stage.Network.cs):
// this test's engine hosts through the debug GUI's "Start Server", and a second program joins
// through "Connect": a second copy of the engine, the game and the stage (their assemblies loaded
// again, so with static state of their own, reached by name), stepped in turn with the host.
public class NetworkTests : GameTest
{
	sealed class Peer : AssemblyLoadContext, IDisposable
	{
		static readonly string[] s_own = { "Stubs", "Game", "Example" };
		readonly Type m_host;
		readonly Type m_object;
		readonly Assembly m_game;

		public Peer( string _dataPath ) : base( "peer", true )
		{
			Assembly stubs = LoadFromAssemblyName( new AssemblyName( "Stubs" ) );
			m_host = stubs.GetType( "UnityEngine.EngineHost" );
			m_object = stubs.GetType( "UnityEngine.Object" );
			m_game = LoadFromAssemblyName( new AssemblyName( "Game" ) );
			m_host.GetField( "PersistentDataPath" ).SetValue( null, _dataPath );
			Type stage = LoadFromAssemblyName( new AssemblyName( "Example" ) ).GetType( "Example.Stage" );
			stage.GetMethod( "Register" ).Invoke( null, null );
			m_host.GetMethod( "LoadScene" ).Invoke( null, new object[] { Example.Stage.c_networkScene } );
			Step();
		}

		protected override Assembly Load( AssemblyName _name )
		{
			return Array.IndexOf( s_own, _name.Name ) >= 0 ? LoadFromAssemblyPath( Path.Combine( AppContext.BaseDirectory, _name.Name + ".dll" ) ) : null;
		}

		public void Step()
		{
			m_host.GetMethod( "Step", Type.EmptyTypes ).Invoke( null, null );
		}

		public void Click( string _label )
		{
			m_host.GetMethod( "ClickGUI", new[] { typeof( string ) } ).Invoke( null, new object[] { _label } );
		}

		public dynamic[] Find( string _className )
		{
			return ( (Array)m_object.GetMethod( "FindObjectsOfType", new[] { typeof( Type ) } ).Invoke( null, new object[] { m_game.GetType( _className ) } ) ).Cast<dynamic>().ToArray();
		}

		public IEnumerable<string> Log
		{
			get { return (IEnumerable<string>)m_host.GetField( "Log" ).GetValue( null ); }
		}

		public void Dispose()
		{
			m_host.GetMethod( "Reset" ).Invoke( null, null );
			Unload();
		}
	}

	Peer m_client;

	public override void Dispose()
	{
		if ( m_client != null )
		{
			m_client.Dispose();
		}
		base.Dispose();
	}

	static T[] Find<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType( typeof( T ) ).Cast<T>().ToArray();
	}

	static Vector3 Position( dynamic _positioned )
	{
		return new Vector3( (float)_positioned.position.x, (float)_positioned.position.y, (float)_positioned.position.z );
	}

	// The host starts its server, then the second program starts at the same track and joins
	void HostAndJoin()
	{
		Example.Stage.Register();
		EngineHost.LoadScene( Example.Stage.c_networkScene );
		EngineHost.ClickGUI( "Start Server" );
		Frames( 2 );
		m_client = new Peer( Path.Combine( m_dataPath, "client" ) );
		m_client.Click( "Connect" );
		Until( () => Find<GhostVehicle>().Length == 1 && m_client.Find( "LocalNetworkGhost" ).Length == 1 );
	}

	void Both( int _frames )
	{
		for ( int i = 0; i < _frames; ++i )
		{
			EngineHost.Step();
			m_client.Step();
		}
	}

	void Until( Func<bool> _condition )
	{
		for ( int i = 0; i < 150 && !_condition(); ++i )
		{
			Both( 1 );
		}
		Assert.True( _condition(), "host:\n" + string.Join( "\n", EngineHost.Log.TakeLast( 20 ) ) + "\nclient:\n" + string.Join( "\n", m_client.Log.TakeLast( 20 ) ) );
	}

	// The ghost stands where its owner's car was a few frames before
	static float DistanceToRecent( List<Vector3> _trail, Vector3 _ghost )
	{
		return _trail.Skip( _trail.Count - 20 ).Min( p => Vector3.Distance( p, _ghost ) );
	}

	[Fact]
	public void EachPeerShowsTheOthersCarAsAGhostFollowingIt()
	{
		HostAndJoin();
		dynamic clientCar = m_client.Find( "LocalNetworkGhost" )[0];
		Rigidbody hostCar = Find<LocalNetworkGhost>()[0].rigidbody;
		GhostVehicle ghostOnHost = Find<GhostVehicle>()[0];
		dynamic ghostOnClient = m_client.Find( "GhostVehicle" )[0];
		Assert.Equal( 1, ghostOnHost.PlayerIndex );
		Assert.Equal( 0, (int)ghostOnClient.PlayerIndex );

		List<Vector3> clientTrail = new List<Vector3>();
		List<Vector3> hostTrail = new List<Vector3>();
		Both( 10 );
		Vector3 ghostStart = ghostOnHost.transform.position;
		for ( int i = 0; i < 60; ++i )
		{
			Both( 1 );
			clientTrail.Add( Position( clientCar.rigidbody ) );
			hostTrail.Add( hostCar.position );
		}

		Assert.True( Vector3.Distance( ghostStart, ghostOnHost.transform.position ) > 5.0f );
		Assert.InRange( DistanceToRecent( clientTrail, ghostOnHost.transform.position ), 0.0f, 1.0f );
		Assert.InRange( DistanceToRecent( hostTrail, Position( ghostOnClient.transform ) ), 0.0f, 1.0f );
	}

	[Fact]
	public void AfterTheClientStallsTheHostsGhostFollowsItsCarAgain()
	{
		HostAndJoin();
		dynamic clientCar = m_client.Find( "LocalNetworkGhost" )[0];
		GhostVehicle ghostOnHost = Find<GhostVehicle>()[0];
		Both( 10 );
		// 1.5 s in which the host runs on and hears nothing
		Frames( 45 );

		List<Vector3> clientTrail = new List<Vector3>();
		for ( int i = 0; i < 60; ++i )
		{
			Both( 1 );
			clientTrail.Add( Position( clientCar.rigidbody ) );
		}
		Assert.InRange( DistanceToRecent( clientTrail, ghostOnHost.transform.position ), 0.0f, 1.0f );
	}

	[Fact]
	public void AClientThatLeavesIsRemovedAndTheNextToJoinGetsItsSlot()
	{
		HostAndJoin();

		m_client.Click( "Disconnect" );
		Until( () => Find<GhostVehicle>().Length == 0 );

		// The client reloads its track, then joins again as a new player
		Both( 5 );
		m_client.Click( "Connect" );
		Until( () => Find<GhostVehicle>().Length == 1 );
		GhostVehicle ghost = Find<GhostVehicle>()[0];
		Assert.Equal( "2", ghost.networkView.owner.ToString() );
		Assert.Equal( 1, ghost.PlayerIndex );
	}
}
