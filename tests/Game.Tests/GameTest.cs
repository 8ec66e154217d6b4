// Base of the tests: each test starts from an empty engine with its own save folder, and can
// build the example's stage and run frames.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

public abstract class GameTest : IDisposable
{
	protected readonly string m_dataPath;

	protected GameTest()
	{
		EngineHost.Reset();
		m_dataPath = Path.Combine( Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString( "N" ) );
		EngineHost.PersistentDataPath = m_dataPath;
		// As on a new run of the program, the settings are read again from the (empty) save
		typeof( Settings ).GetField( "m_loaded", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, false );
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
		if ( Directory.Exists( m_dataPath ) )
		{
			Directory.Delete( m_dataPath, true );
		}
	}

	protected static void Run( float _seconds )
	{
		EngineHost.Run( _seconds );
	}

	protected static void Frames( int _count )
	{
		for ( int i = 0; i < _count; ++i )
		{
			EngineHost.Step();
		}
	}
}
