// The game's flow on the example's stage: from the title through a race to its saved result and,
// after a restart, back on the race selection screen; the saves that SaveManager keeps across the
// campaigns (what reads back, what unlocks); the test race a track scene starts by itself.
using System;
using UnityEngine;
using Xunit;
using Example;

public class FlowTests : GameTest
{
	public FlowTests()
	{
		Stage.Register();
	}

	// The first race of the first tour's details, reached from the first scene
	static void ShowFirstRaceDetails()
	{
		EngineHost.LoadScene( Stage.c_firstScene );
		Run( 2.0f );
		Press( "Campaign" );
		Run( 3.0f );
		Press( "TourPlate1" );
		Run( 3.0f );
		Press( "RacePlate1Info" );
		Run( 2.0f );
	}

	static RaceCampaign SinglePlayer
	{
		get { return Stage.Campaign( Stage.c_singlePlayerCampaign ); }
	}

	// A save manager over the stage's saved campaigns, as the race control holds one
	static SaveManager NewSaveManager()
	{
		GameObject prefab = EngineHost.NewPrefab( "Tests/SaveManager" );
		prefab.AddComponent<SaveManager>().m_campaigns = Array.ConvertAll( Stage.s_savedCampaigns, Stage.Campaign );
		return ( (GameObject)UnityEngine.Object.Instantiate( prefab ) ).GetComponent<SaveManager>();
	}

	// A race finished as RaceManager records it, then saved as GameManager saves after a race
	static RaceCampaignSave.UnlockFlags Record( SaveManager _saves, RaceCampaign _campaign, int _tour, int _race, int _position, float _time, float _lap )
	{
		RaceCampaignSave save = _saves.GetSave( _campaign );
		RaceTour tour = _campaign.m_tours[_tour];
		save.GetSaveData( tour, tour.m_races[_race] ).UpdateSave( new RaceCampaignSave.VehicleRaceSummary { FinishPosition = _position, TotalTime = _time, BestLap = _lap } );
		return save.UpdateSaveData();
	}

	[Fact]
	public void RaceFromTheTitleIsSavedAndShowsItsBestTimeAfterARestart()
	{
		EngineHost.LoadScene( Stage.c_firstScene );
		Run( 2.0f );
		Press( "Campaign" );
		Run( 3.0f );
		Press( "TourPlate1" );
		Run( 3.0f );
		Press( "RacePlate1" );
		Run( 5.0f );
		Press( "RaceHelp" );
		// A grapple round the first corner
		Run( 7.1f );
		EngineHost.TouchBegin( 400, 300 );
		Run( 0.8f );
		EngineHost.TouchEnd();
		Run( 30.0f );
		string totalTime = Shown( "TotalTime" );
		Assert.NotNull( totalTime );
		Press( "Continue" );
		Run( 3.0f );
		Assert.Contains( "Player", Array.ConvertAll( new[] { 1, 2, 3, 4 }, _row => Shown( "ResultRow" + _row + "Player" ) ) );
		Press( "Continue" );
		Run( 5.0f );
		Assert.Equal( new[] { "RaceSelection" }, EngineHost.LoadedScenes );
		Press( "RacePlate1Info" );
		Run( 2.0f );
		string bestTime = Shown( "RaceTime" );
		Assert.EndsWith( totalTime, bestTime );

		// A new run of the program on the same save folder
		EngineHost.Shutdown();
		EngineHost.Reset();
		EngineHost.PersistentDataPath = m_dataPath;
		Stage.Register();
		ShowFirstRaceDetails();

		Assert.Equal( "Best time", Shown( "RaceTimeLabel" ) );
		Assert.Equal( bestTime, Shown( "RaceTime" ) );
	}

	[Fact]
	public void PointsAcrossTheCampaignsUnlockATourAtItsThresholdAndTheLastRaceWaitsForTheOthers()
	{
		SaveManager saves = NewSaveManager();
		RaceCampaign bonus = Stage.Campaign( Stage.c_bonusCampaign );
		RaceTour rookie = SinglePlayer.m_tours[0];
		RaceTour pro = SinglePlayer.m_tours[1];
		RaceCampaignSave save = saves.GetSave( SinglePlayer );
		Assert.Equal( 6, pro.m_pointsToUnlock );

		// 3 points for a win, 2 for a time trial's silver time: the last race opens, the tour not
		Assert.Equal( (RaceCampaignSave.UnlockFlags)0, Record( saves, SinglePlayer, 0, 0, 1, 60.0f, 29.0f ) );
		Assert.Equal( RaceCampaign.EventUnlockType.LockLast, save.GetSaveData( rookie, rookie.m_races[2] ).LockReason );
		Assert.Equal( RaceCampaignSave.UnlockFlags.Race, Record( saves, SinglePlayer, 0, 1, 1, 31.0f, 15.0f ) );
		Assert.False( save.GetSaveData( rookie, rookie.m_races[2] ).Locked );
		Assert.Equal( 5, save.TotalPointsScored );
		Assert.True( save.GetSaveData( pro ).Locked );

		// A third place in the bonus campaign makes the sixth point
		Record( saves, bonus, 0, 0, 3, 70.0f, 30.0f );
		Assert.Equal( 6, save.TotalPointsScored );
		Assert.False( save.GetSaveData( pro ).Locked );
		Assert.Same( pro, save.GetHighestUnlockedTour() );
	}

	[Fact]
	public void CloudCopyOfASaveMergesIntoAFreshSave()
	{
		Settings.CloudSync = true;
		SaveManager saves = NewSaveManager();
		saves.GetSave( SinglePlayer ).CloudSync();
		Record( saves, SinglePlayer, 0, 0, 2, 64.0f, 31.0f );

		// Another device: no local progress, the same cloud account
		PlayerPrefs.DeleteAll();
		Settings.CloudSync = true;
		RaceCampaignSave fresh = NewSaveManager().GetSave( SinglePlayer );
		RaceCampaignSave.RaceEventSaveData race = fresh.GetSaveData( SinglePlayer.m_tours[0], SinglePlayer.m_tours[0].m_races[0] );
		Assert.Equal( 0, fresh.PointsScored );
		fresh.CloudSync();
		race = fresh.GetSaveData( SinglePlayer.m_tours[0], SinglePlayer.m_tours[0].m_races[0] );
		Assert.Equal( 2, race.BestPosition );
		Assert.Equal( 64.0f, race.BestTotalTime );
		Assert.Equal( 2, fresh.PointsScored );
	}

	[Fact]
	public void TrackSceneRacesItsTestEventThenGoesToTheTitle()
	{
		EngineHost.LoadScene( Stage.c_raceControlTestScene );
		Run( 3.0f );
		RaceManager raceManager = GameObject.FindWithTag( "RaceControl" ).GetComponent<RaceManager>();
		Assert.Same( SinglePlayer.m_tours[0].m_races[0], raceManager.CurrentRace );
		Assert.Equal( new[] { "Track01", "InRaceGUI" }, EngineHost.LoadedScenes );

		Run( 40.0f );
		Press( "Continue" );
		Run( 3.0f );
		Press( "Continue" );
		Run( 5.0f );
		Assert.Equal( new[] { "TitleScreen" }, EngineHost.LoadedScenes );
		Assert.True( UIHost.Press( GameObject.Find( "Campaign" ) ) );
	}
}
