using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// A match is between the player who opens it (the first seat) and the next player to look for one
// once their turn has come: another player signed in on the device, or an opponent played through
// TurnBasedHost as another program would; the races are those of the example's turn-based
// campaign, all on the stage's track (example/Stage.Track.cs).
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
	public void TheNextPlayerTakesTheSecondSeatRacesTheFirstsGhostAndTheReplayCarriesBoth()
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
		GameObject raceControl = GameObject.FindWithTag( "RaceControl" );
		TurnBasedMatchManager manager = raceControl.GetComponent<TurnBasedMatchManager>();
		Assert.Equal( "Your turn!", Shown( "Title" ) );
		Assert.Equal( "Your turn", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );
		Assert.Equal( "Race 3 of 3", Shown( "AsyncMatchView/TrackList/Race3/RaceNumber" ) );

		// The first turn races nobody's ghost and records the player's own, which goes with it
		RaceCampaign campaign = Campaign;
		ITBRace first = manager.CurrentMatchData.GetRace( 0 );
		RaceEvent turn = TurnBasedUtils.CreateTurn( first, campaign );
		Assert.Equal( new object[] { 1 << first.LocalPlayer.ColourIndex, 0, true, true, 2 }, new object[] { turn.m_humanMask, turn.m_aiMask, turn.RecordPlayerGhost, turn.SameStartPosition, turn.m_numLaps } );
		List<Vector3> path = new List<Vector3>();
		Action samplePath = () =>
		{
			foreach ( PhysicsVehicle car in UnityEngine.Object.FindObjectsOfType<PhysicsVehicle>() )
			{
				path.Add( car.Position );
			}
		};
		RaceTurn( "AsyncMatchView/TrackList/Race1", samplePath );
		Assert.False( manager.IsCurrentPlayersTurn() );
		Assert.Equal( "Waiting for your opponent", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );
		ITBPlayerResults firstRun = manager.CurrentMatchData.GetRace( 0 ).GetRaceResults( 0 );
		Assert.InRange( firstRun.RaceTime, 10.0f, 90.0f );

		// Another player signs in on the device: the view goes back to the title, and looking for a
		// match they take its second seat, whose turn it is
		PlatformHost.SignOut();
		Run( 2.0f );
		Assert.Equal( new[] { "TitleScreen" }, EngineHost.LoadedScenes );
		PlatformHost.PlayerID = "G:0000000002";
		PlatformHost.PlayerAlias = "Rival";
		PlatformHost.SignIn();
		Press( "FreePlay" );
		Press( "TurnBased" );
		Run( 4.0f );
		Assert.Equal( "Your turn!", Shown( "Title" ) );

		// Their turn races the first player's ghost, which finishes in its recorded time
		Dictionary<string, float> finished = new Dictionary<string, float>();
		raceControl.GetComponent<RaceManager>().OnAddRaceResult += ( _position, _name, _playerIndex, _colourIndex, _lapsBehind, _raceTime, _bestLap, _points ) => finished[_name] = _raceTime;
		bool ghostRaced = false;
		RaceTurn( "AsyncMatchView/TrackList/Race1", () =>
		{
			samplePath();
			ghostRaced |= UnityEngine.Object.FindObjectOfType<GhostVehicle>() != null;
		} );
		Assert.True( ghostRaced );
		Assert.InRange( finished["Player"], firstRun.RaceTime - 0.05f, firstRun.RaceTime + 0.05f );

		// The race complete, the second player runs the next one: the turn stays theirs
		Assert.True( manager.IsCurrentPlayersTurn() );
		Assert.Equal( "Your turn!", Shown( "Title" ) );
		Assert.Equal( "Completed: watch the replay", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );
		Assert.Equal( "Your turn", Shown( "AsyncMatchView/TrackList/Race2/RaceStatus" ) );
		// (each player's colours: their own is the one chosen in their settings)
		first = manager.CurrentMatchData.GetRace( 0 );
		ITBPlayerResults[] runs = { first.GetRaceResults( 0 ), first.GetRaceResults( 1 ) };
		if ( runs[0].Player.PlayerIndex != c_local )
		{
			Array.Reverse( runs );
		}
		ITBPlayerResults secondRun = runs[1];
		int firstColour = runs[0].Player.ColourIndex;
		int secondColour = secondRun.Player.ColourIndex;
		Assert.NotEqual( firstColour, secondColour );
		Assert.Equal( "Player", Shown( "AsyncMatchView/Standings/StandingName" + ( firstColour + 1 ) ) );
		// One race of three done: the leader's bar grows to a third
		Run( 2.0f );
		Assert.Equal( 1.0f / 3.0f, Mathf.Max( Bar( firstColour ), Bar( secondColour ) ), 3 );

		// Nobody has run the next race: it has no ghost yet
		RaceEvent next = TurnBasedUtils.CreateTurn( manager.CurrentMatchData.GetRace( 1 ), campaign );
		Assert.Equal( new object[] { 1 << secondColour, 0, 3 }, new object[] { next.m_humanMask, next.m_aiMask, next.m_numLaps } );

		// The replay of the first race: both ghosts, numbered by their seats
		RaceEvent replay = TurnBasedUtils.CreateReplay( first, campaign );
		Assert.Equal( new object[] { 0, ( 1 << firstColour ) | ( 1 << secondColour ), false }, new object[] { replay.m_humanMask, replay.m_aiMask, replay.RecordPlayerGhost } );
		Assert.Equal( firstRun.GhostData, replay.m_playerData[firstColour].m_ghostData );
		Assert.Equal( secondRun.GhostData, replay.m_playerData[secondColour].m_ghostData );
		Assert.Equal( new[] { "Player", "Rival" }, new[] { replay.m_playerData[firstColour].m_name, replay.m_playerData[secondColour].m_name } );
		Assert.Equal( new[] { c_local, c_opponent }, new[] { replay.m_playerData[firstColour].m_playerIndex, replay.m_playerData[secondColour].m_playerIndex } );

		// Watched, the ghosts drive the recorded paths, and the turn stays the player's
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

		// The turn raced, its result and ghost go to the opponent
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
		Assert.Equal( "Waiting for players", Shown( "Title" ) );

		// The opponent's program files their run and ends the match: the view is told
		TurnBasedTournament match = new TurnBasedTournament( new[] { "Player", "Rival" }, c_opponent, c_opponent, TurnBasedMatchState.InProgress );
		Assert.True( match.FromBytes( TurnBasedHost.MatchData ) );
		Assert.Equal( -1, match.AddResults( c_opponent, local.RaceTime + 1.0f, local.BestLap, local.GhostData ) );
		Assert.True( TurnBasedHost.TakeTurn( match.ToBytes(), true ) );
		Run( 1.0f );
		Assert.Equal( "Match finished", Shown( "Title" ) );

		Press( "Back" );
		Run( 4.0f );
		Assert.Equal( new[] { "TitleScreen" }, EngineHost.LoadedScenes );
	}
}
