// The screens, driven from the title as the player's taps would (UIHost, the example's `press` and
// `set`), on the example's stage and campaigns; the in-race screens on a race of the stage.
using System;
using System.Reflection;
using UnityEngine;
using Xunit;
using Example;

public class ScreensTests : GameTest
{
	/// <summary>
	/// xUnit builds a new instance for each test, so the stage is registered again before every
	/// test runs, on top of what the GameTest base sets up.
	/// </summary>
	public ScreensTests()
	{
		Stage.Register();
	}

	static void StartAtTitle()
	{
		// The second of frames after the load lets the title's objects start before a test presses
		// anything on it.
		EngineHost.LoadScene( "TitleScreen" );
		Run( 1.0f );
	}

	static RaceTour SinglePlayerTour( int _index )
	{
		// The index goes straight into the array, so an index past the campaign's tours throws
		// rather than returning null.
		return Stage.Campaign( Stage.c_singlePlayerCampaign ).m_tours[_index];
	}

	static GameObject RaceControl
	{
		// Looked up by tag on every use rather than kept, so after EngineHost.Reset starts a new
		// run the new object is the one found; it is null while no object has the tag.
		get { return GameObject.FindWithTag( "RaceControl" ); }
	}

	// Runs frames until the condition holds, at most _seconds
	static void RunUntil( Func<bool> _condition, float _seconds )
	{
		// The condition is checked before each frame, so a condition that already holds costs no
		// frames; with a frame time of 1/30 s, a 90 second limit allows at most 2700 frames.
		for ( float t = 0.0f; t < _seconds && !_condition(); t += EngineHost.FrameTime )
		{
			Frames( 1 );
		}
		// Checked once more so that running out of time fails the test instead of returning
		// quietly.
		Assert.True( _condition() );
	}

	/// <summary>
	/// Filled by the race manager's events that StartRace subscribes to; a new test instance starts
	/// with both cleared, so nothing carries over from another test.
	/// </summary>
	RaceStats m_stats;
	bool m_complete;

	// The tour's first race chosen as the race selection does, the player's car driven by the AI
	// (the debug menu's "AI Control Humans"), with the leaderboard given; run until it is launched
	RaceManager StartRace( LeaderboardInfo _board )
	{
		// Set before the race is chosen, so the player's car is driven from the start and the race
		// can end without input.
		PersistentState.Get().m_aiControlHumans = true;
		GameObject raceControl = (GameObject)UnityEngine.Object.Instantiate( Resources.Load( Stage.c_raceControlPrefab ) );
		// One frame lets the new race control's components start before RaceSelected is called on
		// them.
		Frames( 1 );
		// A copy of the tour's race, so giving it a leaderboard leaves the campaign's own asset
		// unchanged.
		RaceEvent race = (RaceEvent)UnityEngine.Object.Instantiate( SinglePlayerTour( 0 ).m_races[0] );
		race.m_leaderboard = _board;
		RaceManager raceManager = raceControl.GetComponent<RaceManager>();
		// Both handlers go on before the race is selected, so no event is missed.
		raceManager.OnRaceCompleteEvent += ( _sender, _args ) => m_complete = true;
		raceManager.OnFinalisedRaceStats += _stats => m_stats = _stats;
		raceControl.GetComponent<GameManager>().RaceSelected( race, true );
		Run( 5.0f );
		return raceManager;
	}

	// A race run to its end, its medals stamped and the results' options shown
	RaceManager RaceToTheResults( LeaderboardInfo _board )
	{
		RaceManager raceManager = StartRace( _board );
		// Ninety seconds bounds the whole race; the five that follow cover the results coming up.
		RunUntil( () => m_complete, 90.0f );
		Run( 5.0f );
		return raceManager;
	}

	[Fact]
	public void SoundVolumeSetInOptionsIsSavedAndHeard()
	{
		StartAtTitle();
		Press( "Options" );
		Run( 3.0f );
		// Set returns whether the control took the value; the volume is then checked both where it
		// is heard and where it is saved, to three decimal places.
		Assert.True( UIHost.Set( GameObject.Find( "SoundVolume" ), "0.35" ) );
		Frames( 1 );

		Assert.Equal( 0.35f, AudioListener.volume, 3 );
		Assert.Equal( 0.35f, PlayerPrefs.GetFloat( "SoundVolume" ), 3 );
	}

	[Fact]
	public void InRaceMusicOffQuietsTheRaceButNotTheFanfare()
	{
		// Set before the title loads, so the music player reads it from the start.
		Settings.InRaceMusic = false;
		StartAtTitle();
		AudioSource music = GameObject.Find( "__MusicPlayer" ).audio;
		Assert.True( music.volume > 0.0f );
		Press( "Campaign" );
		Run( 3.0f );
		Press( "TourPlate1" );
		Run( 3.0f );
		Press( "RacePlate1" );
		Run( 5.0f );
		// Five seconds after the race plate, the race is under way and the music player is silent.
		Assert.Equal( 0.0f, music.volume );

		// The race is ended by hand instead of run, and two frames are enough for the fanfare clip
		// to start at a volume above zero.
		RaceControl.GetComponent<RaceManager>().RaceComplete();
		Frames( 2 );
		Assert.Equal( "Fanfare", music.clip.name );
		Assert.True( music.volume > 0.0f );
	}

	[Fact]
	public void ResetAsksFirstAndEmptiesTheSavesOnYesOnly()
	{
		StartAtTitle();
		RaceCampaign campaign = Stage.Campaign( Stage.c_singlePlayerCampaign );
		RaceCampaignSave save = RaceControl.GetComponent<SaveManager>().GetSave( campaign );
		RaceTour tour = campaign.m_tours[0];
		// A first-place result marks the tour's first race as played; UpdateSaveData then writes
		// the save under the key read just below.
		save.GetSaveData( tour, tour.m_races[0] ).UpdateSave( new RaceCampaignSave.VehicleRaceSummary { FinishPosition = 1, TotalTime = 60.0f, BestLap = 30.0f } );
		save.UpdateSaveData();
		string saved = PlayerPrefs.GetString( "Save_SinglePlayer.rcsv" );
		Press( "Options" );
		Run( 3.0f );

		Press( "ResetGame" );
		// The dialog is up as soon as the button is tapped, with no frames run.
		Assert.Equal( Localisation.Strings.GetString( "ID_ConfirmReset" ), Shown( "ConfirmDialogText" ) );
		// While the dialog is up, Back is refused, and UIHost.Press reports false.
		Assert.False( UIHost.Press( GameObject.Find( "Back" ) ) );
		Press( "ConfirmNo" );
		Run( 0.5f );
		// No must leave the saved text exactly as it was and the race still played.
		Assert.Equal( saved, PlayerPrefs.GetString( "Save_SinglePlayer.rcsv" ) );
		Assert.True( save.GetSaveData( tour, tour.m_races[0] ).Played );

		Press( "ResetGame" );
		Press( "ConfirmYes" );
		Run( 0.5f );
		Assert.False( save.GetSaveData( tour, tour.m_races[0] ).Played );
		Assert.NotEqual( saved, PlayerPrefs.GetString( "Save_SinglePlayer.rcsv" ) );
		// With the dialog gone, Back is accepted again.
		Assert.True( UIHost.Press( GameObject.Find( "Back" ) ) );
	}

	[Fact]
	public void ResetLeavesNoCloudCopyToMergeBackAfterARestart()
	{
		Settings.CloudSync = true;
		StartAtTitle();
		RaceCampaign campaign = Stage.Campaign( Stage.c_singlePlayerCampaign );
		RaceTour tour = campaign.m_tours[0];
		RaceCampaignSave save = RaceControl.GetComponent<SaveManager>().GetSave( campaign );
		// Synced before the result is recorded, so the cloud copy comes to hold the played race.
		save.CloudSync();
		save.GetSaveData( tour, tour.m_races[0] ).UpdateSave( new RaceCampaignSave.VehicleRaceSummary { FinishPosition = 1, TotalTime = 60.0f, BestLap = 30.0f } );
		save.UpdateSaveData();

		// A new run of the program: reset on the options, then the cloud sync of the race selection
		EngineHost.Shutdown();
		// The engine is reset but the data path kept, so the saves of the first run are still
		// there; the stage is registered again as the constructor did for the first run.
		EngineHost.Reset();
		EngineHost.PersistentDataPath = m_dataPath;
		Stage.Register();
		StartAtTitle();
		Press( "Options" );
		Run( 3.0f );
		Press( "ResetGame" );
		Press( "ConfirmYes" );
		Run( 0.5f );
		// Fetched again from the new run's race control, then synced after the reset; the played
		// flag must not come back from the cloud copy.
		save = RaceControl.GetComponent<SaveManager>().GetSave( campaign );
		save.CloudSync();
		Assert.False( save.GetSaveData( tour, tour.m_races[0] ).Played );
	}

	[Fact]
	public void RestoringFromTheOptionsUnlocksWhatTheAccountOwns()
	{
		StartAtTitle();
		// The product's ID is read from its asset and marked bought on the platform before Restore
		// is tapped.
		PlatformHost.MarkBought( ( (ProductInfo)Resources.Load( Stage.c_accessAllAreasProduct, typeof( ProductInfo ) ) ).ID );
		Press( "Options" );
		Run( 3.0f );
		Press( "RestoreIAP" );
		Run( 1.0f );

		RaceTour tour = SinglePlayerTour( 0 );
		// The tour's third race is its locked one; after the restore it must be open.
		Assert.False( RaceControl.GetComponent<SaveManager>().GetSave( Stage.Campaign( Stage.c_singlePlayerCampaign ) ).GetSaveData( tour, tour.m_races[2] ).Locked );
	}

	[Fact]
	public void FreeplayRunsTheChosenRacesWithTheChosenSeats()
	{
		StartAtTitle();
		Press( "FreePlay" );
		Press( "LocalFreeplay" );
		Run( 3.0f );

		// BL stays human, BR AI -> human, TL AI -> human -> inactive, TR stays AI
		Press( "SeatBR" );
		// Two taps take the top-left seat from AI to human and then to inactive.
		Press( "SeatTL" );
		Press( "SeatTL" );
		// One tap moves the AI difficulty up to the Hard asserted below.
		Press( "AIDifficulty" );
		Press( "Next" );
		Run( 3.0f );
		// With no race chosen yet, Next is refused.
		Assert.False( UIHost.Press( GameObject.Find( "Next" ) ) );
		Press( "Freeplay2" );
		// The second tap on Freeplay1 takes it back out, leaving Freeplay2 then Freeplay3 in tap
		// order: the first race is Freeplay2, and there are two races.
		Press( "Freeplay1" );
		Press( "Freeplay1" );
		Press( "Freeplay3" );
		Press( "Next" );
		Run( 3.0f );

		RaceManager raceManager = RaceControl.GetComponent<RaceManager>();
		RaceEvent race = raceManager.CurrentRace;
		Assert.Equal( "Freeplay2", race.name );
		// The masks fix the seat bits: bottom left 1 and bottom right 2 are the humans, top right
		// 8 is the AI, and 4, the inactive top left, is in neither.
		Assert.Equal( 1 + 2, race.m_humanMask );
		Assert.Equal( 8, race.m_aiMask );
		Assert.Equal( AIDifficulty.Hard, race.m_aiDifficulty );
		Assert.Equal( 2, raceManager.NumHumans );
		Assert.Equal( 1, raceManager.NumAIs );
		Assert.Equal( 1, raceManager.RaceNumber );
		Assert.Equal( 2, raceManager.NumRaces );
	}

	// The medals the race's award earned are shown, the others not
	void AssertMedalsWonShown()
	{
		// In bronze, silver, gold order, so medal i is shown exactly when i is below the award; an
		// award of 2 shows bronze and silver but not gold.
		string[] medals = { "MedalBronze", "MedalSilver", "MedalGold" };
		for ( int i = 0; i < medals.Length; ++i )
		{
			GameObject medal = GameObject.Find( medals[i] );
			// A medal that cannot be found counts as not shown.
			Assert.Equal( i < (int)m_stats.m_award, medal != null && medal.renderer.enabled );
		}
	}

	[Fact]
	public void ResultsShowTheMedalsWonAndTheFinishingOrder()
	{
		// With no leaderboard given, the race runs as in the campaign.
		RaceToTheResults( null );
		Press( "Continue" );
		Run( 1.0f );

		AssertMedalsWonShown();
		// The player's row is the one numbered by their finishing position.
		Assert.Equal( "Player", Shown( "ResultRow" + m_stats.m_finishPosition + "Player" ) );
		// The winner's time is written out in full, as in 1:05.123, while the fourth row shows a
		// gap that starts with a plus.
		Assert.Matches( "^[0-9]:[0-9][0-9]\\.[0-9]{3}$", Shown( "ResultRow1RaceTime" ) );
		Assert.StartsWith( "+", Shown( "ResultRow4RaceTime" ) );

		// A second Continue takes the table away within two frames.
		Press( "Continue" );
		Frames( 2 );
		Assert.Null( GameObject.Find( "ResultRow1Player" ) );
	}

	[Fact]
	public void ARacerFinishingWhileTheTimesAreUpJoinsTheTable()
	{
		StartRace( null );
		RunUntil( () => m_complete, 90.0f );
		// Continue is tapped as soon as it appears rather than after the five seconds
		// RaceToTheResults waits.
		RunUntil( () => GameObject.Find( "Continue" ) != null, 10.0f );
		Press( "Continue" );
		Frames( 2 );
		// The fourth racer is still on the track, so their row is not there yet.
		Assert.Null( GameObject.Find( "ResultRow4Player" ) );
		// On before the fanfare stamped them, the medals won are shown all the same
		Assert.True( m_stats.m_award > 0 );
		AssertMedalsWonShown();

		// Ten seconds on, the last racer has finished and their row has joined the table.
		Run( 10.0f );
		Assert.NotNull( GameObject.Find( "ResultRow4Player" ) );
	}

	// Share captures the results and hands the end of the race back; Twitter posts the capture
	// with the result, signing in first
	[Fact]
	public void SharedResultIsPostedToTwitterWithTheScreenshotAfterASignIn()
	{
		RaceManager raceManager = RaceToTheResults( null );

		Press( "Share" );
		Run( 2.0f );
		// After sharing, the end-of-race input is handed back and time runs at normal speed.
		Assert.False( raceManager.SuppressEndRaceInput );
		Assert.Equal( 1.0f, Time.timeScale );
		// The prefix is 25 characters long, so what is left is the screenshot's path; with no such
		// log line, Find returns null and the call fails the test.
		string screenshot = EngineHost.Log.Find( _line => _line.StartsWith( "Share: Screenshot taken: " ) ).Substring( 25 );

		// Signed out, and the sign-in fails: the button can be tapped again
		PlatformHost.TwitterAccount = false;
		Press( "Twitter" );
		Frames( 2 );
		// The failed sign-in leaves the button enabled, so it can be tapped again.
		Assert.True( GameObject.Find( "Twitter" ).GetComponent<UIButton>().controlIsEnabled );

		PlatformHost.TwitterAccount = true;
		Press( "Twitter" );
		Frames( 2 );
		// The whole post is matched exactly: race name, finishing position and best-race time
		// format, followed by the screenshot's path.
		Assert.Contains( "[Twitter] posted \"" + m_stats.Race.DisplayName + ": finished in position " + m_stats.m_finishPosition + " with a time of " + UIUtils.FormatBestRaceTime( m_stats.m_raceTime ) + "\" with " + screenshot, EngineHost.Log );
		// Once the post is made, the button is gone.
		Assert.Null( GameObject.Find( "Twitter" ) );
	}

	[Fact]
	public void PauseMenuHoldsTheRaceUntilResumed()
	{
		StartRace( null );

		Press( "Pause" );
		// The pause takes hold on the tap itself, with no frames run.
		Assert.Equal( 0.0f, Time.timeScale );
		Press( "Resume" );
		Run( 0.5f );
		Assert.Equal( 1.0f, Time.timeScale );
		// Resumed, the pause menu goes and the in-race pause button is back.
		Assert.Null( GameObject.Find( "Resume" ) );
		Assert.NotNull( GameObject.Find( "Pause" ) );
	}

	[Fact]
	public void CreditsOpenFromOptionsAndBackReturnsToThemOnce()
	{
		StartAtTitle();
		Press( "Options" );
		Run( 3.0f );
		Press( "Credits" );
		Run( 3.0f );
		// Only the credits scene is loaded; the options screen is gone.
		Assert.Equal( new[] { "CreditsScreen" }, EngineHost.LoadedScenes );

		// A second tap while the first is on its way does nothing more
		int optionsLoads = 0;
		// Counts only loads of the options screen; the handler is on a static event, so it is
		// removed in finally even when an assertion fails.
		Action<string> count = _scene => optionsLoads += ( _scene == "OptionsScreen" ) ? 1 : 0;
		EngineHost.OnSceneLoaded += count;
		try
		{
			GameObject back = GameObject.Find( "Back" );
			// The first tap must be accepted; the second is made while the load is under way, and
			// what it returns is not checked.
			Assert.True( UIHost.Press( back ) );
			UIHost.Press( back );
			Run( 3.0f );
		}
		finally
		{
			EngineHost.OnSceneLoaded -= count;
		}
		Assert.Equal( new[] { "OptionsScreen" }, EngineHost.LoadedScenes );
		// A single load proves the second tap started nothing.
		Assert.Equal( 1, optionsLoads );
	}

	[Fact]
	public void ResultsLeaderboardOpensOnceTheRacesTimeIsPosted()
	{
		// A board made in memory, whose ID is the one the log line is matched against.
		LeaderboardInfo board = ScriptableObject.CreateInstance<LeaderboardInfo>();
		board.m_id = "race.tour1race1";
		Func<bool> shown = () => EngineHost.Log.Exists( _line => _line.StartsWith( "[GameCenter] leaderboard race.tour1race1 shown" ) );
		RaceToTheResults( board );

		// Tapped, the race's time is sent first; the board opens once it is in
		Press( "ResultsLeaderboard" );
		// On the frame of the tap the board is not open yet, only once the time has been sent,
		// which takes two frames.
		Assert.False( shown() );
		Frames( 2 );
		Assert.True( shown() );
	}

	// The first tour's races, chosen from the title
	static void OpenTheFirstTour()
	{
		StartAtTitle();
		Press( "Campaign" );
		Run( 3.0f );
		Press( "TourPlate1" );
		Run( 3.0f );
	}

	// The first tour's last race, locked until the others are placed, chosen from the title
	void OpenTheFirstToursLockedRace()
	{
		OpenTheFirstTour();
		// Tapping the locked plate opens the RaceLocked bubble rather than a race.
		Press( "RacePlate3" );
		Run( 2.0f );
	}

	[Fact]
	public void PurchaseOfferHoldsTheBubbleUntilTheStoreAnswers()
	{
		OpenTheFirstToursLockedRace();
		UIButton purchase = GameObject.Find( "RaceLockedPurchase" ).GetComponent<UIButton>();

		// Asked, the store is waited on: the offer can't be taken again, the device shows it's busy
		Press( purchase.name );
		// The offer button is disabled at once, with no frames run.
		Assert.False( purchase.controlIsEnabled );
		Assert.Contains( "[Platform] activity indicator shown", EngineHost.Log );
		Assert.NotNull( GameObject.Find( "RaceLocked" ) );

		// This store takes no payment: the bubble closes and the race stays locked
		Run( 1.5f );
		// After the store's answer the indicator is hidden and the input blocker removed, along
		// with the bubble.
		Assert.Contains( "[Platform] activity indicator hidden", EngineHost.Log );
		Assert.Null( GameObject.Find( "RaceLocked" ) );
		Assert.Null( GameObject.Find( "InputDisabler" ) );
		Press( "RacePlate3" );
		Run( 2.0f );
		Assert.NotNull( GameObject.Find( "RaceLocked" ) );
		// Tapping the plate again only brings the bubble back; no race has been chosen.
		Assert.Null( RaceControl.GetComponent<RaceManager>().CurrentRace );
	}

	[Fact]
	public void TourSummaryBubbleOpensOnHelpAndClosesOnATap()
	{
		StartAtTitle();
		Press( "Campaign" );
		Run( 3.0f );
		// On arrival the summary bubble is not open; it opens only on Help.
		Assert.Null( GameObject.Find( "SummarySpeech" ) );

		Press( "Help" );
		Run( 0.5f );
		Assert.Equal( "Tap to close", Shown( "SummarySpeechPrompt" ) );

		Press( "SummarySpeech" );
		Run( 0.5f );
		Assert.Null( GameObject.Find( "SummarySpeech" ) );
	}

	[Fact]
	public void WelcomeBubbleGreetsANewPlayerOnceARun()
	{
		// A new run of the program, its first since it was installed
		typeof( PipeGUI_InstructorWelcome ).GetField( "s_openedThisPlaythrough", BindingFlags.Static | BindingFlags.NonPublic ).SetValue( null, false );
		// Kept so the finally block can put the played count back for other tests.
		int played = Settings.PlayedCount;
		// Each message in turn, one tap each, then the bubble goes
		void TapThroughTheWelcome()
		{
			// Checks the two welcome messages in order, with one tap each, and then that the
			// bubble has gone.
			Assert.Equal( Localisation.Strings.GetString( "ID_Welcome1" ), Shown( "WelcomeSpeechText" ) );
			Press( "WelcomeSpeech" );
			Run( 0.5f );
			Assert.Equal( Localisation.Strings.GetString( "ID_Welcome2" ), Shown( "WelcomeSpeechText" ) );
			Press( "WelcomeSpeech" );
			Run( 0.5f );
			Assert.Null( GameObject.Find( "WelcomeSpeech" ) );
		}
		try
		{
			// A played count of zero makes the player new, so the welcome opens at the title.
			Settings.PlayedCount = 0;
			StartAtTitle();
			TapThroughTheWelcome();

			// Back at the title later in the run, it is not shown again
			Press( "Options" );
			// A trip to the options and back returns to the title scene alone, and the welcome,
			// already opened in this run, stays shut.
			Run( 3.0f );
			Press( "Back" );
			Run( 3.0f );
			Assert.Equal( new[] { "TitleScreen" }, EngineHost.LoadedScenes );
			Assert.Null( GameObject.Find( "WelcomeSpeech" ) );

			// The same messages spoken line by line: each in turn, one tap each
			PipeGUI_InstructorWelcome welcome = GameObject.Find( "Welcome" ).GetComponent<PipeGUI_InstructorWelcome>();
			// The same messages are started by hand through the line-by-line display; one frame
			// lets the coroutine show the first message.
			welcome.StartCoroutine( welcome.m_speech.DisplayAndWaitBreakLines( welcome.m_messages, "Tap" ) );
			Frames( 1 );
			TapThroughTheWelcome();
		}
		finally
		{
			Settings.PlayedCount = played;
		}
	}

	[Fact]
	public void BonusCampaignShowsItsTourAndTheDemoRacesItsTutorialStraightAway()
	{
		StartAtTitle();
		Press( "Bonus" );
		Run( 3.0f );
		// The description begins with the bonus tour's number and name.
		Assert.StartsWith( "2-1: Bonus tour", Shown( "TourDescription" ) );
		Press( "TourPlate1" );
		Run( 3.0f );
		Assert.Equal( "PIPELINE LOOP", Shown( "RacePlate1Name" ) );
		// The bonus tour has a single race, so there is no second plate.
		Assert.Null( GameObject.Find( "RacePlate2" ) );
		Press( "Back" );
		Run( 3.0f );

		Press( "DemoTour" );
		Run( 6.0f );
		// The demo tour loads its track and its tutorial screen together, and its race is the demo
		// campaign's first.
		Assert.Equal( new[] { "Track01", "InRaceGUI_Tutorial3" }, EngineHost.LoadedScenes );
		Assert.Equal( Stage.Campaign( Stage.c_demoCampaign ).m_tours[0].m_races[0], RaceControl.GetComponent<RaceManager>().CurrentRace );
	}

	[Fact]
	public void DynamicCameraTurnedOffInTheDebugOptionsIsLeftOutOfTheRace()
	{
		// Kept so the setting is put back for other tests whatever happens.
		bool dynamicCamera = Settings.DynamicCamera;
		try
		{
			Settings.DynamicCamera = true;
			StartAtTitle();
			Press( "Options" );
			Run( 3.0f );
			Press( "DebugOptions" );
			Run( 1.0f );
			// One tap turns the camera off, since it was set on just above.
			Press( "DynamicCamera" );
			Press( "Back" );
			Run( 3.0f );
			Press( "DemoTour" );
			Run( 6.0f );
			Assert.Equal( "Track01", EngineHost.LoadedScenes[0] );
			// In the demo race, no dynamic camera component exists.
			Assert.Null( UnityEngine.Object.FindObjectOfType<DynamicCamera>() );
		}
		finally
		{
			Settings.DynamicCamera = dynamicCamera;
		}
	}

	// The debug menu, reached from the title through the options
	static void OpenTheDebugMenu()
	{
		// The debug menu is drawn with immediate-mode GUI, so the tests click its buttons by their
		// labels through EngineHost.ClickGUI.
		StartAtTitle();
		Press( "Options" );
		Run( 3.0f );
		Press( "DebugOptions" );
		Run( 1.0f );
		Press( "DebugMenu" );
		Run( 1.0f );
	}

	[Fact]
	public void DebugMenuLaunchesATrackWhoseFinishLineSpawnsTheMenusRacers()
	{
		OpenTheDebugMenu();
		// No human player: the three AIs alone
		EngineHost.ClickGUI( "-" );
		// One frame lets the menu take the change before the track is chosen.
		Frames( 1 );
		EngineHost.ClickGUI( "Track MAH 1" );
		Run( 3.0f );

		Assert.Equal( new[] { "Track_MAH_1" }, EngineHost.LoadedScenes );
		Vehicle[] cars = UnityEngine.Object.FindObjectsOfType<Vehicle>();
		// The three AI racers, and only they, are spawned from the finish line.
		Assert.Equal( 3, cars.Length );
		Vector3 from = cars[0].transform.position;
		Run( 2.0f );
		// More than five units travelled in two seconds shows that the first car is racing and not
		// just placed.
		Assert.True( ( cars[0].transform.position - from ).magnitude > 5.0f );
		Assert.All( cars, _car => Assert.NotNull( _car.GetComponent<VehicleAIController>() ) );
	}

	[Fact]
	public void DebugMenusFourPlayersEachGrappleFromTheirOwnQuarterOfTheScreen()
	{
		// On an 800 by 600 screen each quarter is 400 by 300, so its centre lies 200 or 600 across
		// and 150 or 450 up.
		EngineHost.SetScreen( 800, 600 );
		OpenTheDebugMenu();
		// Four humans, no AI
		for ( int i = 0; i < 3; ++i )
		{
			// Each tap adds a human, with one frame for the menu to take it.
			EngineHost.ClickGUI( "+" );
			Frames( 1 );
		}
		EngineHost.ClickGUI( "Track MAH 1" );
		Run( 3.0f );

		PhysicsVehicle[] cars = new PhysicsVehicle[4];
		foreach ( PhysicsVehicle car in UnityEngine.Object.FindObjectsOfType<PhysicsVehicle>() )
		{
			// The cars go into the array by player index, so indexes outside 0 to 3 would throw
			// here.
			cars[car.PlayerIndex] = car;
		}
		// Bottom left, top left, bottom right, top right
		Vector2[] quarters = { new Vector2( 200, 150 ), new Vector2( 200, 450 ), new Vector2( 600, 150 ), new Vector2( 600, 450 ) };
		// Touch y is measured up from the bottom, so 150 is the bottom row; the asserts tie player
		// indexes 0 to 3 to bottom left, top left, bottom right and top right.
		for ( int i = 0; i < quarters.Length; ++i )
		{
			EngineHost.TouchBegin( quarters[i].x, quarters[i].y );
			Frames( 2 );
			Assert.Equal( new[] { i == 0, i == 1, i == 2, i == 3 }, Array.ConvertAll( cars, _car => _car.IsPressing ) );
			// The touch is ended and two frames run, so the next quarter's touch starts with no
			// car pressing.
			EngineHost.TouchEnd();
			Frames( 2 );
		}
	}

	[Fact]
	public void RaceSelectionSetToAnotherCampaignShowsOnlyItsTours()
	{
		// Set again, to another campaign, the list holds that campaign's pages alone
		OpenTheFirstTour();
		// The switch is made while the first tour's single-player pages are in the list.
		RaceCampaign bonus = Stage.Campaign( Stage.c_bonusCampaign );
		RaceCampaignSave save = RaceControl.GetComponent<SaveManager>().GetSave( bonus );
		PipeGUI_RaceSelectionUIController controller = GameObject.Find( "RaceSelection" ).GetComponent<PipeGUI_RaceSelectionUIController>();
		controller.SetCampaign( bonus, save, bonus.m_tours[0], save.GetSaveData( bonus.m_tours[0] ) );
		Frames( 2 );
		// Only the bonus campaign's tours are left in the list, with none of the earlier pages.
		Assert.Equal( bonus.m_tours.Length, controller.m_scrollList.Count );
		// The tour's name is shown in capitals.
		Assert.Equal( bonus.m_tours[0].DisplayName.ToUpper(), Shown( "TourName" ) );
	}

	[Fact]
	public void RacePlatesTakeInputAgainAfterAFanfareOverAnEmptyPlateSlot()
	{
		// The page's last plate slot left empty, as Refresh allows: the fanfare still hands the
		// plates back their taps
		OpenTheFirstTour();
		UIScrollList list = GameObject.Find( "TourList" ).GetComponent<UIScrollList>();
		// The page the list rests on holds the tour's plates.
		PipeGUI_RacePlateSelection page = ( (Component)list.SnappedItem ).GetComponent<PipeGUI_RacePlateSelection>();
		page.m_plates[page.m_plates.Length - 1] = null;
		RaceCampaignSave save = RaceControl.GetComponent<SaveManager>().GetSave( Stage.Campaign( Stage.c_singlePlayerCampaign ) );
		// The fanfare plays with its other two arguments null, over the slot left empty.
		page.PlayFanfare( save.GetSaveData( SinglePlayerTour( 0 ) ), null, null );
		Run( 2.0f );
		Press( "RacePlate1Info" );
		Run( 2.0f );
		// The info tap works after the fanfare, so the plates take input again.
		Assert.NotNull( GameObject.Find( "RaceInfo" ) );
	}

	[Fact]
	public void BuyingAccessToAllAreasOpensTheLockedRace()
	{
		// Marked bought before the screen opens, so this store grants the purchase.
		PlatformHost.MarkBought( "accessallareas" );
		OpenTheFirstToursLockedRace();
		Press( "RaceLockedPurchase" );
		Run( 4.0f );

		Press( "RacePlate3" );
		Run( 3.0f );
		// Four seconds after the purchase, the third race is open and starts when its plate is
		// tapped.
		Assert.Equal( SinglePlayerTour( 0 ).m_races[2], RaceControl.GetComponent<RaceManager>().CurrentRace );
	}

	[Fact]
	public void BusyIconSpinsWhileTheToursScreenPlaysItsFanfare()
	{
		StartAtTitle();
		GameObject icon = GameObject.Find( "PersistentGUI" ).GetComponent<PersistentGUI>().m_busyIcon.gameObject;
		// At the title the busy icon is hidden.
		Assert.False( icon.active );
		Press( "Campaign" );
		// Polled until the tour selection scene has loaded, so the icon is checked during its
		// fanfare.
		RunUntil( () => EngineHost.LoadedScenes[0] == "TourSelection", 5.0f );
		Frames( 2 );
		Assert.True( icon.active );
		Quaternion turned = icon.transform.rotation;
		Frames( 2 );
		// Over two frames the icon's facing turns by more than one degree, so it is spinning.
		Assert.True( Vector3.Angle( turned * Vector3.forward, icon.transform.forward ) > 1.0f );
		Run( 1.0f );
		// A second later the fanfare is over and the icon is hidden.
		Assert.False( icon.active );
	}

	[Fact]
	public void ARaceIsRestartedReplayedLeftForItsTourAndQuitToTheTitle()
	{
		// The AI drives the player's car, so the race ends on its own before Replay is offered.
		PersistentState.Get().m_aiControlHumans = true;
		StartAtTitle();
		RaceManager raceManager = RaceControl.GetComponent<RaceManager>();
		int launches = 0;
		// The race control found at the title stays for the whole test, so these handlers count
		// every launch, from the plate, Restart, Replay and the plate again.
		raceManager.OnRaceLaunchEvent += ( _sender, _args ) => ++launches;
		raceManager.OnRaceCompleteEvent += ( _sender, _args ) => m_complete = true;
		Press( "Campaign" );
		Run( 3.0f );
		Press( "TourPlate1" );
		Run( 3.0f );
		Press( "RacePlate1" );
		RunUntil( () => launches == 1, 15.0f );

		Run( 2.0f );
		Press( "Restart" );
		// Each step waits for its launch count: Restart relaunches a race still under way, and
		// Replay runs only after the race is complete.
		RunUntil( () => launches == 2, 15.0f );
		RunUntil( () => m_complete, 90.0f );
		Run( 5.0f );
		Press( "Replay" );
		RunUntil( () => launches == 3, 15.0f );

		Run( 2.0f );
		Press( "Pause" );
		Press( "LeaveRace" );
		Run( 4.0f );
		// Leaving the race returns to the race selection only, not to the title.
		Assert.Equal( new[] { "RaceSelection" }, EngineHost.LoadedScenes );

		Press( "RacePlate1" );
		RunUntil( () => launches == 4, 15.0f );
		Run( 2.0f );
		Press( "Pause" );
		Press( "MainMenu" );
		Run( 4.0f );
		// MainMenu from the pause menu goes all the way back to the title.
		Assert.Equal( new[] { "TitleScreen" }, EngineHost.LoadedScenes );
	}
}
