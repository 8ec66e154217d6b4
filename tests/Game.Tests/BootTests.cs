using System;
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	// The program's start: the stage, its first scene, a few seconds
	static void Boot()
	{
		Example.Stage.Register();
		EngineHost.LoadScene( Example.Stage.c_firstScene );
		Run( 2.0f );
	}

	[Fact]
	public void BootScenePlaysIntoTheTitle()
	{
		Boot();
		Assert.Equal( new[] { "TitleScreen" }, EngineHost.LoadedScenes );
		Assert.NotNull( GameObject.FindWithTag( "RaceControl" ).GetComponent<GameManager>() );
		Assert.True( GameObject.Find( "Campaign" ).GetComponent<UIButton>().controlIsEnabled );
	}

	[Fact]
	public void PlaysAreCountedFromZeroForEachNewVersion()
	{
		string lastVersion = Settings.LastVersion;
		int played = Settings.PlayedCount;
		try
		{
			Settings.LastVersion = "0.9";
			Settings.PlayedCount = 7;
			Boot();
			// The engine's unpause as the object starts is no play more
			EngineHost.SendApplicationPause( false );
			Assert.Equal( Singletonhood.AppSettings.Version, Settings.LastVersion );
			Assert.Equal( 0, Settings.PlayedCount );

			// Back from the background, a play more
			EngineHost.SendApplicationPause( true );
			EngineHost.SendApplicationPause( false );
			Assert.Equal( 1, Settings.PlayedCount );
		}
		finally
		{
			Settings.LastVersion = lastVersion;
			Settings.PlayedCount = played;
		}
	}

	[Fact]
	public void TheDevicesQualitySettingsApplyAtTheStart()
	{
		Boot();
		// The race control's entry for a device of unknown generation: 30 frames a second
		Assert.Equal( 30, Application.targetFrameRate );
	}

	[Fact]
	public void FrameCaptureSavesEachFrameAtItsFixedRateWhileRecording()
	{
		VideoCapture capture = new GameObject( "Capture" ).AddComponent<VideoCapture>();
		capture.m_name = "Trailer";
		capture.m_framerate = 25;
		Frames( 1 );
		Assert.True( System.IO.Directory.Exists( System.IO.Path.Combine( m_dataPath, "Trailer" ) ) );

		EngineHost.PressKey( KeyCode.Backspace );
		Frames( 3 );
		Assert.Equal( 0.04f, Time.deltaTime, 5 );
		Assert.Contains( "[Application.CaptureScreenshot] " + m_dataPath + "/Trailer/Frame000001.png", EngineHost.Log );

		EngineHost.PressKey( KeyCode.Backspace );
		Frames( 1 );
		Predicate<string> saved = _line => _line.StartsWith( "[Application.CaptureScreenshot]" );
		int count = EngineHost.Log.FindAll( saved ).Count;
		Frames( 2 );
		Assert.Equal( count, EngineHost.Log.FindAll( saved ).Count );
		Assert.Equal( EngineHost.FrameTime, Time.deltaTime, 5 );
	}

	[Fact]
	public void PauseRequestsHoldTimeAndSoundUntilEveryLevelIsReleased()
	{
		float soundVolume = Settings.SoundVolume;
		new GameObject( "RaceControl" ).AddComponent<TimeEx>();
		Frames( 1 );
		Assert.True( TimeEx.IsAvailable );
		try
		{
			Settings.SoundVolume = 0.6f;

			// The share screen holds the gameplay; clocks of either level run on real time
			TimeEx.RequestPause( PauseLevel.Gameplay );
			Frames( 2 );
			Assert.Equal( 0.0f, Time.timeScale );
			Assert.Equal( 0.0f, AudioListener.volume );
			Assert.Equal( EngineHost.FrameTime, TimeEx.DeltaTime( PauseLevel.Game ), 4 );

			// A slow motion asked for meanwhile waits for the pause to end
			TimeEx.TimeScale = 0.5f;
			Assert.Equal( 0.0f, Time.timeScale );

			// The pause menu opens over it, then the share screen closes: still held, and only the
			// game level's clock runs
			TimeEx.RequestPause( PauseLevel.Game );
			TimeEx.RequestUnPause( PauseLevel.Gameplay );
			Frames( 1 );
			Assert.Equal( 0.0f, Time.timeScale );
			Assert.Equal( EngineHost.FrameTime, TimeEx.DeltaTime( PauseLevel.Game ), 4 );
			Assert.Equal( 0.0f, TimeEx.DeltaTime( PauseLevel.Gameplay ) );

			TimeEx.RequestUnPause( PauseLevel.Game );
			Assert.Equal( 0.5f, Time.timeScale );
			Assert.Equal( 0.6f, AudioListener.volume );
			Frames( 1 );
			Assert.Equal( 0.5f * EngineHost.FrameTime, TimeEx.DeltaTime( PauseLevel.Game ), 4 );
		}
		finally
		{
			TimeEx.TimeScale = 1.0f;
			Settings.SoundVolume = soundVolume;
		}
	}
}
