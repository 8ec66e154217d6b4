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

	// The stage's track with the race's objects and the race control (RaceManager with its touch
	// input and dynamic camera), as GameManager leaves them for PrepareRace; with _uiController a
	// GUI controller too; _extras are added to the scene
	protected static RaceManager LoadRaceScene( bool _uiController, Action _extras )
	{
		RaceManager raceManager = null;
		EngineHost.RegisterScene( "RaceTestTrack", () =>
		{
			GameObject raceControl = new GameObject( "RaceControl" );
			raceControl.tag = "RaceControl";
			raceManager = raceControl.AddComponent<RaceManager>();
			raceManager.m_touchInputManager = raceControl.AddComponent<TouchInputManager>();
			raceManager.DynamicCamera = (GameObject)Resources.Load( Example.Stage.c_dynamicCameraPrefab );
			Example.Stage.BuildTrack();
			Example.Stage.AddRaceObjects();
			if ( _uiController )
			{
				new GameObject( "InRaceController" ).tag = "UIController";
			}
			if ( _extras != null )
			{
				_extras();
			}
		} );
		EngineHost.LoadScene( "RaceTestTrack" );
		Frames( 2 );
		return raceManager;
	}

	// Taps the UI control on the active object of that name, as a finger would, and runs a frame
	protected static void Press( string _name )
	{
		GameObject go = GameObject.Find( _name );
		Assert.True( go != null, "no active " + _name );
		Assert.True( UIHost.Press( go ), _name + " is not an enabled control" );
		Frames( 1 );
	}

	// The text of the label on the active object of that name, null when there is none
	protected static string Shown( string _name )
	{
		GameObject go = GameObject.Find( _name );
		return go != null ? go.GetComponent<SpriteText>().Text : null;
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
