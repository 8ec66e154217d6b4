// The screens, driven from the title as the player's taps would (UIHost, the example's `press` and
// `set`), on the example's stage and campaigns. The race control is the stage's prefab when the
// flow part provides one (Prefabs/RaceControl), else a plain one made here.
using System;
using System.Reflection;
using UnityEngine;
using Xunit;
using Example;

public class ScreensTests : GameTest
{
	public ScreensTests()
	{
		Stage.Register();
		if ( Resources.Load( Stage.c_raceControlPrefab ) == null )
		{
			NewRaceControlPrefab();
		}
	}

	// GameManager with its loading screen, RaceManager, SaveManager holding the saved campaigns,
	// and the services; and the blank scene it passes through
	static void NewRaceControlPrefab()
	{
		if ( !EngineHost.HasScene( "BlankScene" ) )
		{
			EngineHost.RegisterScene( "BlankScene", () => { } );
		}
		GameObject loadScreen = EngineHost.NewPrefab( "Prefabs/TestLoadScreen" );
		LoadscreenManager loading = loadScreen.AddComponent<LoadscreenManager>();
		using ( EngineHost.CreatingAssets() )
		{
			loading.m_backgroundRenderer = PrefabPart( "Background", loadScreen ).AddComponent<MeshRenderer>();
			loading.m_foregroundRenderer = PrefabPart( "Foreground", loadScreen ).AddComponent<MeshRenderer>();
			GameObject busyIcon = PrefabPart( "BusyIcon", loadScreen );
			busyIcon.AddComponent<MeshRenderer>();
			loading.m_busyIcon = busyIcon.AddComponent<BusyIcon>();
			loading.m_inputDisabler = PrefabPart( "InputDisabler", loadScreen );
		}
		foreach ( Renderer renderer in new Renderer[] { loading.m_backgroundRenderer, loading.m_foregroundRenderer, loading.m_busyIcon.renderer } )
		{
			renderer.sharedMaterial = new Material( Shader.Find( "Unlit" ) );
		}
		loading.m_otherRenderers = new MeshRenderer[0];
		loadScreen.AddComponent<PersistBetweenScenes>();

		GameObject raceControl = EngineHost.NewPrefab( Stage.c_raceControlPrefab );
		raceControl.tag = "RaceControl";
		raceControl.AddComponent<PersistBetweenScenes>();
		raceControl.AddComponent<TimeEx>();
		raceControl.AddComponent<SaveManager>().m_campaigns = Array.ConvertAll( Stage.c_savedCampaigns, Stage.Campaign );
		RaceManager raceManager = raceControl.AddComponent<RaceManager>();
		raceManager.m_touchInputManager = raceControl.AddComponent<TouchInputManager>();
		Stage.AddSocialServices( raceControl );
		Stage.AddTurnBased( raceControl );
		GameManager gameManager = raceControl.AddComponent<GameManager>();
		gameManager.m_loadScreenPrefab = loadScreen;
	}

	static GameObject PrefabPart( string _name, GameObject _prefab )
	{
		GameObject part = new GameObject( _name );
		part.transform.parent = _prefab.transform;
		return part;
	}

	static void StartAtTitle()
	{
		EngineHost.LoadScene( "TitleScreen" );
		Run( 1.0f );
	}

	static void Press( string _name )
	{
		GameObject go = GameObject.Find( _name );
		Assert.True( go != null, "no active " + _name );
		Assert.True( UIHost.Press( go ), _name + " is not an enabled control" );
		Frames( 1 );
	}

	static string Shown( string _name )
	{
		GameObject go = GameObject.Find( _name );
		return go != null ? go.GetComponent<SpriteText>().Text : null;
	}

	static RaceTour SinglePlayerTour( int _index )
	{
		return Stage.Campaign( Stage.c_singlePlayerCampaign ).m_tours[_index];
	}

	static GameObject RaceControl
	{
		get { return GameObject.FindWithTag( "RaceControl" ); }
	}

	// Raises one of RaceManager's events as the race would
	static void Raise( string _event, params object[] _args )
	{
		FieldInfo field = typeof( RaceManager ).GetField( _event, BindingFlags.Instance | BindingFlags.NonPublic );
		( (Delegate)field.GetValue( RaceControl.GetComponent<RaceManager>() ) ).DynamicInvoke( _args );
	}

	[Fact]
	public void SoundVolumeSetInOptionsIsSavedAndHeard()
	{
		StartAtTitle();
		Press( "Options" );
		Run( 3.0f );
		Assert.True( UIHost.Set( GameObject.Find( "SoundVolume" ), "0.35" ) );
		Frames( 1 );

		Assert.Equal( 0.35f, AudioListener.volume, 3 );
		Assert.Equal( 0.35f, PlayerPrefs.GetFloat( "SoundVolume" ), 3 );
	}

	[Fact]
	public void InRaceMusicOffQuietsTheRaceButNotTheFanfare()
	{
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
		Assert.Equal( 0.0f, music.volume );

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
		save.GetSaveData( tour, tour.m_races[0] ).UpdateSave( new RaceCampaignSave.VehicleRaceSummary { FinishPosition = 1, TotalTime = 60.0f, BestLap = 30.0f } );
		save.UpdateSaveData();
		string saved = PlayerPrefs.GetString( "Save_SinglePlayer.rcsv" );
		Press( "Options" );
		Run( 3.0f );

		Press( "ResetGame" );
		Assert.Equal( Localisation.Strings.GetString( "ID_ConfirmReset" ), Shown( "ConfirmDialogText" ) );
		Assert.False( UIHost.Press( GameObject.Find( "Back" ) ) );
		Press( "ConfirmNo" );
		Run( 0.5f );
		Assert.Equal( saved, PlayerPrefs.GetString( "Save_SinglePlayer.rcsv" ) );
		Assert.True( save.GetSaveData( tour, tour.m_races[0] ).Played );

		Press( "ResetGame" );
		Press( "ConfirmYes" );
		Run( 0.5f );
		Assert.False( save.GetSaveData( tour, tour.m_races[0] ).Played );
		Assert.NotEqual( saved, PlayerPrefs.GetString( "Save_SinglePlayer.rcsv" ) );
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
		save.CloudSync();
		save.GetSaveData( tour, tour.m_races[0] ).UpdateSave( new RaceCampaignSave.VehicleRaceSummary { FinishPosition = 1, TotalTime = 60.0f, BestLap = 30.0f } );
		save.UpdateSaveData();

		// A new run of the program: reset on the options, then the cloud sync of the race selection
		EngineHost.Shutdown();
		EngineHost.Reset();
		EngineHost.PersistentDataPath = m_dataPath;
		Stage.Register();
		StartAtTitle();
		Press( "Options" );
		Run( 3.0f );
		Press( "ResetGame" );
		Press( "ConfirmYes" );
		Run( 0.5f );
		save = RaceControl.GetComponent<SaveManager>().GetSave( campaign );
		save.CloudSync();
		Assert.False( save.GetSaveData( tour, tour.m_races[0] ).Played );
	}

	[Fact]
	public void LockedRaceOffersThePurchaseInsteadOfRacing()
	{
		StartAtTitle();
		Press( "Campaign" );
		Run( 3.0f );
		Press( "TourPlate1" );
		Run( 3.0f );

		// The tour's last race opens once the others are placed
		Press( "RacePlate3" );
		Run( 2.0f );
		Assert.Contains( "unlock", Shown( "RaceLockedText" ) );
		Assert.True( GameObject.Find( "RaceLockedPurchase" ).GetComponent<UIButton>().controlIsEnabled );
		Assert.Equal( new[] { "RaceSelection" }, EngineHost.LoadedScenes );
		Assert.Null( RaceControl.GetComponent<RaceManager>().CurrentRace );

		Press( "RaceLocked" );
		Run( 1.0f );
		Press( "RacePlate1" );
		Run( 3.0f );
		Assert.Equal( SinglePlayerTour( 0 ).m_races[0], RaceControl.GetComponent<RaceManager>().CurrentRace );
	}

	[Fact]
	public void RestoringFromTheOptionsUnlocksWhatTheAccountOwns()
	{
		StartAtTitle();
		PlatformHost.MarkBought( ( (ProductInfo)Resources.Load( Stage.c_accessAllAreasProduct, typeof( ProductInfo ) ) ).ID );
		Press( "Options" );
		Run( 3.0f );
		Press( "RestoreIAP" );
		Run( 1.0f );

		RaceTour tour = SinglePlayerTour( 0 );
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
		Press( "SeatTL" );
		Press( "SeatTL" );
		Press( "AIDifficulty" );
		Press( "Next" );
		Run( 3.0f );
		Assert.False( UIHost.Press( GameObject.Find( "Next" ) ) );
		Press( "Freeplay2" );
		Press( "Freeplay1" );
		Press( "Freeplay1" );
		Press( "Freeplay3" );
		Press( "Next" );
		Run( 3.0f );

		RaceManager raceManager = RaceControl.GetComponent<RaceManager>();
		RaceEvent race = raceManager.CurrentRace;
		Assert.Equal( "Freeplay2", race.name );
		Assert.Equal( 1 + 2, race.m_humanMask );
		Assert.Equal( 8, race.m_aiMask );
		Assert.Equal( AIDifficulty.Hard, race.m_aiDifficulty );
		Assert.Equal( 2, raceManager.NumHumans );
		Assert.Equal( 1, raceManager.NumAIs );
		Assert.Equal( 1, raceManager.RaceNumber );
		Assert.Equal( 2, raceManager.NumRaces );
	}

	// Until races run on the stage, RaceManager's results events stand for the race's end
	[Fact]
	public void ResultsShowTheMedalsWonAndTheFinishingOrder()
	{
		UnityEngine.Object.Instantiate( Resources.Load( Stage.c_raceControlPrefab ) );
		EngineHost.LoadScene( "InRaceGUI" );
		Frames( 3 );

		RaceStats stats = new RaceStats( SinglePlayerTour( 0 ).m_races[0] );
		stats.m_award = RaceCampaignSave.AwardType.Silver;
		stats.m_finishPosition = 2;
		Raise( "OnFinalisedRaceStats", stats );
		Raise( "OnClearResults", 4 );
		Raise( "OnAddRaceResult", 1, "Ann", 1, 1, -1, 83.5f, 40.25f, 3 );
		Raise( "OnAddRaceResult", 2, "Bob", 0, 0, 0, 1.25f, 40.5f, 2 );
		// The medals page skipped
		Raise( "OnDisplayResults", RaceManager.DisplayResults.Times );
		Frames( 1 );

		Assert.True( GameObject.Find( "MedalSilver" ).renderer.enabled );
		Assert.True( GameObject.Find( "MedalBronze" ).renderer.enabled );
		Assert.Null( GameObject.Find( "MedalGold" ) );
		Assert.Equal( "Ann", Shown( "ResultRow1Player" ) );
		Assert.Equal( "1:23.500", Shown( "ResultRow1RaceTime" ) );
		Assert.Equal( "Bob", Shown( "ResultRow2Player" ) );
		Assert.Equal( "+1.250", Shown( "ResultRow2RaceTime" ) );
		Assert.Null( GameObject.Find( "ResultRow3Player" ) );

		Raise( "OnDisplayResults", RaceManager.DisplayResults.Hide );
		Frames( 1 );
		Assert.Null( GameObject.Find( "ResultRow1Player" ) );
	}

	[Fact]
	public void ARacerFinishingWhileTheTimesAreUpJoinsTheTable()
	{
		UnityEngine.Object.Instantiate( Resources.Load( Stage.c_raceControlPrefab ) );
		EngineHost.LoadScene( "InRaceGUI" );
		Frames( 3 );
		Raise( "OnClearResults", 3 );
		Raise( "OnAddRaceResult", 1, "Ann", 1, 1, -1, 83.5f, 40.25f, 3 );
		Raise( "OnDisplayResults", RaceManager.DisplayResults.Times );
		Frames( 1 );
		Assert.Null( GameObject.Find( "ResultRow2Player" ) );

		Raise( "OnAddRaceResult", 2, "Bob", 0, 0, 0, 1.25f, 40.5f, 2 );
		Frames( 1 );
		Assert.Equal( "Bob", Shown( "ResultRow2Player" ) );
	}

	[Fact]
	public void SharingTheResultHandsTheEndOfRaceBackWhenCaptured()
	{
		UnityEngine.Object.Instantiate( Resources.Load( Stage.c_raceControlPrefab ) );
		EngineHost.LoadScene( "InRaceGUI" );
		Frames( 3 );
		RaceManager raceManager = RaceControl.GetComponent<RaceManager>();
		RaceStats stats = new RaceStats( SinglePlayerTour( 0 ).m_races[0] );
		stats.m_award = RaceCampaignSave.AwardType.Gold;
		stats.m_finishPosition = 1;
		Raise( "OnFinalisedRaceStats", stats );
		// The share button comes in with the times, after the medals are stamped
		Raise( "OnDisplayResults", RaceManager.DisplayResults.Medals );
		Run( 4.0f );

		Press( "Share" );
		Run( 2.0f );
		Assert.False( raceManager.SuppressEndRaceInput );
		Assert.Equal( 1.0f, Time.timeScale );
		Assert.True( GameObject.Find( "Twitter" ).GetComponent<UIButton>().controlIsEnabled );
	}

	[Fact]
	public void PauseMenuHoldsTheRaceUntilResumed()
	{
		UnityEngine.Object.Instantiate( Resources.Load( Stage.c_raceControlPrefab ) );
		EngineHost.LoadScene( "InRaceGUI" );
		Frames( 3 );
		Raise( "OnAllowPause", true );

		Press( "Pause" );
		Assert.Equal( 0.0f, Time.timeScale );
		Press( "Resume" );
		Run( 0.5f );
		Assert.Equal( 1.0f, Time.timeScale );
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
		Assert.Equal( new[] { "CreditsScreen" }, EngineHost.LoadedScenes );

		// A second tap while the first is on its way does nothing more
		int optionsLoads = 0;
		Action<string> count = _scene => optionsLoads += ( _scene == "OptionsScreen" ) ? 1 : 0;
		EngineHost.OnSceneLoaded += count;
		try
		{
			GameObject back = GameObject.Find( "Back" );
			Assert.True( UIHost.Press( back ) );
			UIHost.Press( back );
			Run( 3.0f );
		}
		finally
		{
			EngineHost.OnSceneLoaded -= count;
		}
		Assert.Equal( new[] { "OptionsScreen" }, EngineHost.LoadedScenes );
		Assert.Equal( 1, optionsLoads );
	}

	[Fact]
	public void ResultsLeaderboardOpensOnceTheRacesTimeIsPosted()
	{
		UnityEngine.Object.Instantiate( Resources.Load( Stage.c_raceControlPrefab ) );
		EngineHost.LoadScene( "InRaceGUI" );
		Frames( 3 );
		RaceManager raceManager = RaceControl.GetComponent<RaceManager>();
		LeaderboardInfo board = ScriptableObject.CreateInstance<LeaderboardInfo>();
		board.m_id = "race.tour1race1";
		RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
		race.m_leaderboard = board;
		typeof( RaceManager ).GetField( "m_currentRace", BindingFlags.Instance | BindingFlags.NonPublic ).SetValue( raceManager, race );
		Func<bool> shown = () => EngineHost.Log.Exists( _line => _line.StartsWith( "[GameCenter] leaderboard race.tour1race1 shown" ) );

		// The race's time queued for its board, as the race posts it, then the results
		RaceControl.GetComponent<SocialManager>().UpdateScore( board, 8350, false );
		Raise( "OnRaceCompleteEvent", raceManager, EventArgs.Empty );
		Raise( "OnDisplayResults", RaceManager.DisplayResults.Medals );
		Run( 4.0f );

		// Tapped, the time is sent first; the board opens once it is in
		Press( "ResultsLeaderboard" );
		Assert.False( shown() );
		Frames( 2 );
		Assert.True( shown() );
	}

	[Fact]
	public void PurchaseOfferHoldsTheBubbleUntilTheStoreAnswers()
	{
		StartAtTitle();
		Press( "Campaign" );
		Run( 3.0f );
		Press( "TourPlate1" );
		Run( 3.0f );
		Press( "RacePlate3" );
		Run( 2.0f );
		UIButton purchase = GameObject.Find( "RaceLockedPurchase" ).GetComponent<UIButton>();

		// Asked, the store is waited on: the offer can't be taken again, the device shows it's busy
		Press( purchase.name );
		Assert.False( purchase.controlIsEnabled );
		Assert.Contains( "[Platform] activity indicator shown", EngineHost.Log );
		Assert.NotNull( GameObject.Find( "RaceLocked" ) );

		// This store takes no payment: the bubble closes and the race stays locked
		Run( 1.0f );
		Assert.Contains( "[Platform] activity indicator hidden", EngineHost.Log );
		Assert.Null( GameObject.Find( "RaceLocked" ) );
		Press( "RacePlate3" );
		Run( 2.0f );
		Assert.NotNull( GameObject.Find( "RaceLocked" ) );
		Assert.Null( RaceControl.GetComponent<RaceManager>().CurrentRace );
	}

	[Fact]
	public void TourSummaryBubbleOpensOnHelpAndClosesOnATap()
	{
		StartAtTitle();
		Press( "Campaign" );
		Run( 3.0f );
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
		int played = Settings.PlayedCount;
		try
		{
			Settings.PlayedCount = 0;
			StartAtTitle();
			Assert.Equal( Localisation.Strings.GetString( "ID_Welcome1" ), Shown( "WelcomeSpeechText" ) );
			Press( "WelcomeSpeech" );
			Run( 0.5f );
			Assert.Equal( Localisation.Strings.GetString( "ID_Welcome2" ), Shown( "WelcomeSpeechText" ) );
			Press( "WelcomeSpeech" );
			Run( 0.5f );
			Assert.Null( GameObject.Find( "WelcomeSpeech" ) );

			// Back at the title later in the run, it is not shown again
			Press( "Options" );
			Run( 3.0f );
			Press( "Back" );
			Run( 3.0f );
			Assert.Equal( new[] { "TitleScreen" }, EngineHost.LoadedScenes );
			Assert.Null( GameObject.Find( "WelcomeSpeech" ) );
		}
		finally
		{
			Settings.PlayedCount = played;
		}
	}
}
