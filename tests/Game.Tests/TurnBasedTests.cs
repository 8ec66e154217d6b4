using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// A match is between the local player (the first seat) and the opponent played through
// TurnBasedHost: by the stage (example/Stage.TurnBased.cs, each of their turns repeats the player's
// run of the same race, its time and its ghost) when the stage is registered; the races are those of the
// example's turn-based campaign, all on the stage's track (example/Stage.Track.cs).
public class TurnBasedTests : GameTest
{
	const int c_local = 0;
	const int c_opponent = 1;

	static RaceCampaign Campaign
	{
		get { return (RaceCampaign)Resources.Load( Example.Stage.c_turnBasedCampaign, typeof( RaceCampaign ) ); }
	}

	static TurnBasedMatchManager NewRaceControl()
	{
		GameObject raceControl = new GameObject( "RaceControl" );
		raceControl.tag = "RaceControl";
		UnityEngine.Object.DontDestroyOnLoad( raceControl );
		raceControl.AddComponent<RaceManager>();
		Example.Stage.AddTurnBased( raceControl );
		return raceControl.GetComponent<TurnBasedMatchManager>();
	}

	// The player's turn on that race of the match view (or the replay the button starts), their car
	// driven by the AI (the debug menu's "AI Control Humans"), stepped through its results back to
	// the view; _sample is called each frame of the race
	static void RaceTurn( string _button, Action _sample )
	{
		Press( _button );
		Run( 3.0f );
		for ( int frame = 0; EngineHost.LoadedScenes[0] != "AsyncMatchView"; ++frame )
		{
			Assert.True( frame < 30 * 150, "not back at the match view" );
			GameObject next = GameObject.Find( "Continue" );
			if ( frame % 30 == 0 && next != null )
			{
				UIHost.Press( next );
			}
			_sample();
			Frames( 1 );
		}
		Run( 1.0f );
	}

	// The distance from the point to the path through the points
	static float DistanceToPath( List<Vector3> _path, Vector3 _point )
	{
		float closest = float.MaxValue;
		for ( int i = 0; i + 1 < _path.Count; ++i )
		{
			Vector3 along = _path[i + 1] - _path[i];
			float t = Mathf.Clamp01( Vector3.Dot( _point - _path[i], along ) / Mathf.Max( along.sqrMagnitude, 1e-6f ) );
			closest = Mathf.Min( closest, ( _path[i] + along * t - _point ).magnitude );
		}
		return closest;
	}

	static TurnBasedMatchManager StartMatch()
	{
		PlatformHost.SignIn();
		TurnBasedMatchManager manager = NewRaceControl();
		manager.FindMatch();
		Frames( 1 );
		Assert.True( manager.StartMatch( new List<RaceEvent>( Campaign.m_tours[0].m_races ) ) );
		Frames( 1 );
		EngineHost.RegisterScene( "AsyncMatchView", Example.Stage.BuildAsyncMatchView );
		EngineHost.LoadScene( "AsyncMatchView" );
		Frames( 2 );
		return manager;
	}

	[Fact]
	public void TurnsPassBetweenThePlayersAndTheReplayCarriesBothGhosts()
	{
		Example.Stage.Register();
		PersistentState.Get().m_aiControlHumans = true;
		// Signed out, no match is found and the title takes input again
		PlatformHost.GameCenterAccount = false;
		EngineHost.LoadScene( "TitleScreen" );
		Run( 1.0f );
		Press( "FreePlay" );
		Press( "TurnBased" );
		Run( 1.0f );
		Assert.Equal( new[] { "TitleScreen" }, EngineHost.LoadedScenes );
		PlatformHost.SignIn();
		Press( "TurnBased" );
		Run( 4.0f );

		// The races chosen for the new match
		Assert.Equal( new[] { "AsyncMatchSelection" }, EngineHost.LoadedScenes );
		Press( "Freeplay1" );
		Press( "Freeplay2" );
		Press( "Freeplay3" );
		Press( "Next" );
		Run( 4.0f );
		TurnBasedMatchManager manager = GameObject.FindWithTag( "RaceControl" ).GetComponent<TurnBasedMatchManager>();
		Assert.Equal( "Your turn!", Shown( "Title" ) );
		Assert.Equal( "Your turn", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );
		Assert.Equal( "Race 3 of 3", Shown( "AsyncMatchView/TrackList/Race3/RaceNumber" ) );

		// The first turn races nobody's ghost and records the player's own, which goes with it
		RaceCampaign campaign = Campaign;
		ITBRace first = manager.CurrentMatchData.GetRace( 0 );
		int localColour = first.LocalPlayer.ColourIndex;
		RaceEvent turn = TurnBasedUtils.CreateTurn( first, campaign );
		Assert.Equal( new object[] { 1 << localColour, 0, true, true, 2 }, new object[] { turn.m_humanMask, turn.m_aiMask, turn.RecordPlayerGhost, turn.SameStartPosition, turn.m_numLaps } );
		List<Vector3> path = new List<Vector3>();
		RaceTurn( "AsyncMatchView/TrackList/Race1", () =>
		{
			foreach ( PhysicsVehicle car in UnityEngine.Object.FindObjectsOfType<PhysicsVehicle>() )
			{
				path.Add( car.Position );
			}
		} );

		// The opponent ran that race as the player did and opened the next: the turn is back
		Assert.True( manager.IsCurrentPlayersTurn() );
		Assert.Equal( "Your turn!", Shown( "Title" ) );
		Assert.Equal( "Completed: watch the replay", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );
		Assert.Equal( "Your turn", Shown( "AsyncMatchView/TrackList/Race2/RaceStatus" ) );
		first = manager.CurrentMatchData.GetRace( 0 );
		ITBPlayerResults localRun = first.GetRaceResults( 0 );
		ITBPlayerResults opponentsRun = first.GetRaceResults( 1 );
		byte[] ghost = localRun.GhostData;
		Assert.Equal( 0, ghost.Length % 4 );
		Assert.InRange( localRun.RaceTime, 10.0f, 90.0f );
		Assert.Equal( new object[] { "Rival", localRun.RaceTime, ghost }, new object[] { opponentsRun.Player.Name, opponentsRun.RaceTime, opponentsRun.GhostData } );
		int opponentColour = opponentsRun.Player.ColourIndex;
		Assert.NotEqual( localColour, opponentColour );
		Assert.Equal( "Rival", Shown( "AsyncMatchView/Standings/StandingName" + ( opponentColour + 1 ) ) );
		// One race of three done: the leader's bar grows to a third
		Run( 2.0f );
		Assert.Equal( 1.0f / 3.0f, Mathf.Max( Bar( localColour ), Bar( opponentColour ) ), 3 );

		// The opponent runs a race after the player: the next turn has no ghost yet
		RaceEvent next = TurnBasedUtils.CreateTurn( manager.CurrentMatchData.GetRace( 1 ), campaign );
		Assert.Equal( new object[] { 1 << localColour, 0, 3 }, new object[] { next.m_humanMask, next.m_aiMask, next.m_numLaps } );

		// The replay of the first race: both ghosts, numbered by their seats
		RaceEvent replay = TurnBasedUtils.CreateReplay( first, campaign );
		Assert.Equal( new object[] { 0, ( 1 << localColour ) | ( 1 << opponentColour ), false }, new object[] { replay.m_humanMask, replay.m_aiMask, replay.RecordPlayerGhost } );
		Assert.Equal( ghost, replay.m_playerData[localColour].m_ghostData );
		Assert.Equal( ghost, replay.m_playerData[opponentColour].m_ghostData );
		Assert.Equal( "Rival", replay.m_playerData[opponentColour].m_name );
		Assert.Equal( new[] { c_local, c_opponent }, new[] { replay.m_playerData[localColour].m_playerIndex, replay.m_playerData[opponentColour].m_playerIndex } );

		// Watched, the ghosts drive the player's recorded path, and the turn stays the player's
		List<Vector3> shown = new List<Vector3>();
		RaceTurn( "WatchReplay", () =>
		{
			GhostVehicle car = UnityEngine.Object.FindObjectOfType<GhostVehicle>();
			if ( car != null && shown.Count < 300 )
			{
				shown.Add( car.Position );
			}
		} );
		Assert.True( ( shown[299] - shown[0] ).magnitude > 20.0f );
		Assert.All( shown, _point => Assert.True( DistanceToPath( path, _point ) < 0.3f, "ghost at " + _point ) );
		Assert.True( manager.IsCurrentPlayersTurn() );
		Assert.Equal( "Your turn", Shown( "AsyncMatchView/TrackList/Race2/RaceStatus" ) );
	}

	static float Bar( int _colour )
	{
		return GameObject.Find( "AsyncMatchView/Standings/StandingBar" + ( _colour + 1 ) ).GetComponent<UISlider>().Value;
	}

	[Fact]
	public void ResigningEndsTheMatchForThePlayerWhoCanThenDeleteIt()
	{
		TurnBasedMatchManager manager = StartMatch();
		PackedSprite resignDelete = GameObject.Find( "ResignDeletePlate" ).GetComponent<PackedSprite>();
		Assert.Equal( "Resign", resignDelete.GetCurAnim().name );

		Assert.True( UIHost.Press( GameObject.Find( "ResignDelete" ) ) );
		Frames( 1 );
		// Cancelled, nothing happens
		Assert.True( PlatformHost.AnswerDialog( false ) );
		Frames( 1 );
		Assert.True( manager.CurrentMatchData.IsLocalPlayerInMatch );

		Assert.True( UIHost.Press( GameObject.Find( "ResignDelete" ) ) );
		Frames( 1 );
		Assert.True( PlatformHost.AnswerDialog( true ) );
		Frames( 1 );

		ITBTournament match = manager.CurrentMatchData;
		Assert.False( match.IsLocalPlayerInMatch );
		Assert.Equal( TurnBasedMatchState.Ended, match.MatchState );
		Assert.False( manager.IsCurrentPlayersTurn() );
		Assert.False( TurnBasedHost.IsOtherPlayersTurn );
		Assert.Equal( TurnBasedRaceState.InActive, match.GetRace( 0 ).RaceState );
		Assert.Equal( "Match finished", Shown( "Title" ) );
		Assert.Equal( "Not started", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );
		Assert.Equal( "Delete", resignDelete.GetCurAnim().name );
		Assert.False( manager.QuitLocalPlayer() );

		// Deleted, the match is gone: the next search starts a new one
		Assert.True( UIHost.Press( GameObject.Find( "ResignDelete" ) ) );
		Frames( 1 );
		Assert.True( PlatformHost.AnswerDialog( true ) );
		Assert.Null( manager.CurrentMatchData );

		// Opened with no match, the screen lists nothing and its standings stay empty
		EngineHost.ThrowOnException = true;
		EngineHost.LoadScene( "AsyncMatchView" );
		Frames( 1 );
		Assert.Equal( 0, GameObject.Find( "TrackList" ).GetComponent<UIScrollList>().Count );
		Assert.Equal( "", Shown( "AsyncMatchView/Standings/StandingName1" ) );

		manager.FindMatch();
		Frames( 1 );
		Assert.Equal( 0, manager.CurrentMatchData.NumRaces );
		Assert.True( manager.IsCurrentPlayersTurn() );
	}

	[Fact]
	public void TheDebugOptionsAsyncTestMatchIsRacedAndBackGoesToTheTitle()
	{
		Example.Stage.Register();
		EngineHost.ThrowOnException = true;
		EngineHost.LoadScene( Example.Stage.c_firstScene );
		Run( 2.0f );
		Press( "Options" );
		Run( 3.0f );
		Press( "DebugOptions" );
		Run( 3.0f );
		Press( "AsyncTest" );
		Run( 5.0f );
		Press( "Freeplay1" );
		Press( "Next" );
		Run( 4.0f );
		Assert.Equal( "Your turn", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );

		// The turn raced, its result and ghost go to the opponent, who ends the match
		Press( "Race1" );
		Run( 5.0f );
		Press( "RaceHelp" );
		Run( 40.0f );
		Press( "Continue" );
		Run( 3.0f );
		Press( "Continue" );
		Run( 5.0f );
		ITBPlayerResults local = GameObject.FindWithTag( "RaceControl" ).GetComponent<TurnBasedMatchManager>().CurrentMatchData.GetRace( 0 ).GetRaceResults( c_local );
		Assert.True( local.RaceTime > 0.0f && local.GhostData.Length > 0 );
		Assert.Equal( "Match finished", Shown( "Title" ) );

		Press( "Back" );
		Run( 4.0f );
		Assert.Equal( new[] { "TitleScreen" }, EngineHost.LoadedScenes );
	}
}
