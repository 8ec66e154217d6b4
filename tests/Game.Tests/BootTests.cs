using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void BootScenePlaysIntoTheTitle()
	{
		Example.Stage.Register();
		bool titleBuilt = false;
		EngineHost.RegisterScene( "TitleScreen", () => titleBuilt = true );
		EngineHost.LoadScene( Example.Stage.c_firstScene );
		Frames( 3 );
		Assert.True( titleBuilt );
		Assert.Equal( "TitleScreen", Application.loadedLevelName );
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
