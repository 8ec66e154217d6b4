using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// A match is between the local player (the first seat) and the opponent the host plays through
// TurnBasedHost; the races are those of the example's turn-based campaign, all on the stage's
// track (example/Stage.Track.cs).
public class TurnBasedTests : GameTest
{
	const int c_local = 0;
	const int c_opponent = 1;

	static readonly byte[] s_localGhost = { 1, 2, 3, 4, 5, 6, 7, 8 };
	static readonly byte[] s_opponentGhost1 = { 9, 10, 11, 12 };
	static readonly byte[] s_opponentGhost2 = { 13, 14, 15, 16 };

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

	// The opponent's view of the match the host holds
	static TurnBasedTournament OpponentsMatch()
	{
		TurnBasedTournament match = new TurnBasedTournament( new[] { PlatformHost.PlayerAlias, TurnBasedHost.OtherPlayerAlias }, c_opponent, c_opponent, TurnBasedMatchState.InProgress );
		Assert.True( match.FromBytes( TurnBasedHost.MatchData ) );
		return match;
	}

	// Stands for the end of a raced turn until races run on the stage: RaceManager hands the run's
	// save data and recorded ghost to OnGhostRecorded
	static void FinishTurn( TurnBasedMatchManager _manager, RaceEvent _turn, float _raceTime, float _bestLap, byte[] _ghost )
	{
		RaceCampaignSave.RaceEventSaveData saveData = new RaceCampaignSave.RaceEventSaveData();
		saveData.InitSaveData( null, _turn );
		saveData.UpdateSave( new RaceCampaignSave.VehicleRaceSummary { FinishPosition = 1, TotalTime = _raceTime, BestLap = _bestLap } );
		FieldInfo ghostRecorded = typeof( RaceManager ).GetField( "OnGhostRecorded", BindingFlags.Instance | BindingFlags.NonPublic );
		Action<Vehicle, RaceCampaignSave.RaceEventSaveData, byte[]> raise = (Action<Vehicle, RaceCampaignSave.RaceEventSaveData, byte[]>)ghostRecorded.GetValue( _manager.GetComponent<RaceManager>() );
		raise( null, saveData, _ghost );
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

	static string Shown( string _name )
	{
		return GameObject.Find( _name ).GetComponent<SpriteText>().Text;
	}

	[Fact]
	public void MatchDataComesBackWholeThroughTheSerialisers()
	{
		TurnBasedTournament sent = new TurnBasedTournament( new[] { "Player", "Rival" }, c_local, c_local, TurnBasedMatchState.InProgress );
		sent.AddRace( "Freeplay1", 2, false, RaceLayout.Variant.Standard );
		sent.AddRace( "Freeplay3", 4, true, RaceLayout.Variant.Night );
		Assert.Equal( c_opponent, sent.AddResults( c_local, 61.5f, 29.25f, s_localGhost ) );
		Assert.Equal( c_opponent, sent.AddResults( c_opponent, 60.0f, 28.5f, s_opponentGhost1 ) );
		Assert.Equal( c_local, sent.AddResults( c_opponent, 95.0f, 23.0f, null ) );

		TurnBasedTournament received = new TurnBasedTournament( new[] { "Player", "Rival" }, c_opponent, c_local, TurnBasedMatchState.InProgress );
		Assert.True( received.FromBytes( sent.ToBytes() ) );

		Assert.Equal( 2, received.NumRaces );
		ITBRace first = received.GetRace( 0 );
		ITBRace second = received.GetRace( 1 );
		Assert.Equal( new object[] { "Freeplay1", 2, false, RaceLayout.Variant.Standard }, new object[] { first.RaceEventName, first.NumLaps, first.Reversed, first.Variant } );
		Assert.Equal( new object[] { "Freeplay3", 4, true, RaceLayout.Variant.Night }, new object[] { second.RaceEventName, second.NumLaps, second.Reversed, second.Variant } );
		Assert.Equal( TurnBasedRaceState.CompleteWithGhost, first.RaceState );
		Assert.Equal( 2, first.NumRaceResults );
		ITBPlayerResults local = first.GetRaceResults( 0 );
		ITBPlayerResults opponent = first.GetRaceResults( 1 );
		Assert.Equal( new object[] { "Player", 2, 61.5f, 29.25f }, new object[] { local.Player.Name, local.Position, local.RaceTime, local.BestLap } );
		Assert.Equal( new object[] { "Rival", 1, 60.0f, 28.5f }, new object[] { opponent.Player.Name, opponent.Position, opponent.RaceTime, opponent.BestLap } );
		Assert.Equal( s_localGhost, local.GhostData );
		Assert.Equal( s_opponentGhost1, opponent.GhostData );
		Assert.Null( second.GetRaceResults( 0 ).GhostData );

		// Data that is not a match's reads as none
		Assert.False( received.FromBytes( new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } ) );
		Assert.Equal( 0, received.NumRaces );
	}

	[Fact]
	public void TurnsPassBetweenThePlayersAndEachRaceCarriesTheOthersGhost()
	{
		// Signed out, no match is found and the title takes input again
		PlatformHost.GameCenterAccount = false;
		TurnBasedMatchManager manager = NewRaceControl();
		bool found = false;
		bool failed = false;
		manager.OnGotoMatchEvent += () => found = true;
		manager.OnGotoMatchFailedEvent += () => failed = true;
		manager.FindMatch();
		Frames( 1 );
		Assert.True( failed );

		PlatformHost.SignIn();
		manager.FindMatch();
		Frames( 1 );
		Assert.True( found );
		Assert.Equal( 0, manager.CurrentMatchData.NumRaces );
		Assert.True( manager.IsCurrentPlayersTurn() );

		// The races chosen for the new match
		RaceCampaign campaign = Campaign;
		Assert.True( manager.StartMatch( new List<RaceEvent>( campaign.m_tours[0].m_races ) ) );
		Frames( 1 );
		EngineHost.RegisterScene( "AsyncMatchView", Example.Stage.BuildAsyncMatchView );
		EngineHost.LoadScene( "AsyncMatchView" );
		Frames( 2 );
		Assert.Equal( "Your turn!", Shown( "Title" ) );
		Assert.Equal( "Your turn", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );
		Assert.Equal( "Race 3 of 3", Shown( "AsyncMatchView/TrackList/Race3/RaceNumber" ) );

		// The first turn races nobody's ghost and records the player's own, which goes with it
		ITBRace first = manager.CurrentMatchData.GetRace( 0 );
		int localColour = first.LocalPlayer.ColourIndex;
		RaceEvent turn = TurnBasedUtils.CreateTurn( first, campaign );
		Assert.Equal( new object[] { 1 << localColour, 0, true, true, 2 }, new object[] { turn.m_humanMask, turn.m_aiMask, turn.RecordPlayerGhost, turn.SameStartPosition, turn.m_numLaps } );
		FinishTurn( manager, turn, 62.0f, 30.0f, s_localGhost );
		Frames( 1 );
		Assert.False( manager.IsCurrentPlayersTurn() );
		Assert.True( TurnBasedHost.IsOtherPlayersTurn );
		Assert.Equal( "Waiting for players", Shown( "Title" ) );
		Assert.Equal( "Waiting for your opponent", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );

		// The opponent runs that race, then opens the next and hands the turn back
		TurnBasedTournament opponents = OpponentsMatch();
		Assert.Equal( s_localGhost, opponents.GetRace( 0 ).GetRaceResults( 0 ).GhostData );
		Assert.Equal( c_opponent, opponents.AddResults( c_opponent, 60.0f, 29.0f, s_opponentGhost1 ) );
		Assert.Equal( c_local, opponents.AddResults( c_opponent, 91.0f, 29.5f, s_opponentGhost2 ) );
		bool updated = false;
		manager.OnMatchDataUpdatedEvent += () => updated = true;
		Assert.True( TurnBasedHost.TakeTurn( opponents.ToBytes(), false ) );
		Frames( 1 );

		Assert.True( updated );
		Assert.True( manager.IsCurrentPlayersTurn() );
		Assert.Equal( "Your turn!", Shown( "Title" ) );
		Assert.Equal( "Completed: watch the replay", Shown( "AsyncMatchView/TrackList/Race1/RaceStatus" ) );
		Assert.Equal( "Your turn", Shown( "AsyncMatchView/TrackList/Race2/RaceStatus" ) );
		first = manager.CurrentMatchData.GetRace( 0 );
		ITBPlayerResults opponentsRun = first.GetRaceResults( 1 );
		Assert.Equal( new object[] { "Rival", 1, 60.0f }, new object[] { opponentsRun.Player.Name, opponentsRun.Position, opponentsRun.RaceTime } );
		Assert.Equal( 2, first.GetRaceResults( 0 ).Position );
		int opponentColour = opponentsRun.Player.ColourIndex;
		Assert.NotEqual( localColour, opponentColour );
		Assert.Equal( "Rival", Shown( "AsyncMatchView/Standings/StandingName" + ( opponentColour + 1 ) ) );

		// The next turn races the opponent's ghost of that race
		RaceEvent next = TurnBasedUtils.CreateTurn( manager.CurrentMatchData.GetRace( 1 ), campaign );
		Assert.Equal( new object[] { 1 << localColour, 1 << opponentColour, 3 }, new object[] { next.m_humanMask, next.m_aiMask, next.m_numLaps } );
		Assert.Equal( s_opponentGhost2, next.m_playerData[opponentColour].m_ghostData );
		Assert.Equal( "Rival", next.m_playerData[opponentColour].m_name );
		Assert.Null( next.m_playerData[localColour].m_ghostData );

		// The replay of the first race: both ghosts, numbered by their seats
		RaceEvent replay = TurnBasedUtils.CreateReplay( first, campaign );
		Assert.Equal( new object[] { 0, ( 1 << localColour ) | ( 1 << opponentColour ), false }, new object[] { replay.m_humanMask, replay.m_aiMask, replay.RecordPlayerGhost } );
		Assert.Equal( s_localGhost, replay.m_playerData[localColour].m_ghostData );
		Assert.Equal( new[] { c_local, c_opponent }, new[] { replay.m_playerData[localColour].m_playerIndex, replay.m_playerData[opponentColour].m_playerIndex } );

		// Completing the opponent's race, the player goes on to open the last one; finishing the
		// last race ends the match
		FinishTurn( manager, next, 90.0f, 28.0f, s_localGhost );
		Frames( 1 );
		Assert.True( manager.IsCurrentPlayersTurn() );
		Assert.Equal( "Your turn", Shown( "AsyncMatchView/TrackList/Race3/RaceStatus" ) );
		FinishTurn( manager, TurnBasedUtils.CreateTurn( manager.CurrentMatchData.GetRace( 2 ), campaign ), 120.0f, 29.0f, s_localGhost );
		Frames( 1 );
		opponents = OpponentsMatch();
		Assert.Equal( -1, opponents.AddResults( c_opponent, 118.0f, 28.0f, s_opponentGhost1 ) );
		Assert.True( TurnBasedHost.TakeTurn( opponents.ToBytes(), true ) );
		Frames( 1 );
		Assert.Equal( TurnBasedMatchState.Ended, manager.CurrentMatchData.MatchState );
		Assert.Equal( "Match finished", Shown( "Title" ) );
	}

	[Fact]
	public void StandingsBarsGrowToEachPlayersShareOfTheLeadersPoints()
	{
		TurnBasedMatchManager manager = StartMatch();
		FinishTurn( manager, TurnBasedUtils.CreateTurn( manager.CurrentMatchData.GetRace( 0 ), Campaign ), 62.0f, 30.0f, s_localGhost );
		Frames( 1 );
		TurnBasedTournament opponents = OpponentsMatch();
		opponents.AddResults( c_opponent, 60.0f, 29.0f, s_opponentGhost1 );
		opponents.AddResults( c_opponent, 91.0f, 29.5f, s_opponentGhost2 );
		Assert.True( TurnBasedHost.TakeTurn( opponents.ToBytes(), false ) );
		Frames( 1 );
		Run( 3.0f );

		// One race of three done: the winner's bar fills a third
		ITBRace first = manager.CurrentMatchData.GetRace( 0 );
		Assert.Equal( 1.0f / 3.0f, Bar( first.GetRaceResults( 1 ).Player.ColourIndex ), 3 );
		Assert.Equal( RaceCampaign.GetPointsForPosition( 2 ) / ( 3.0f * RaceCampaign.GetPointsForPosition( 1 ) ), Bar( first.GetRaceResults( 0 ).Player.ColourIndex ), 3 );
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

	// A car driven along the track's south straight (Spline01), turning slowly, that crosses the
	// line once on the way
	class DrivenCar : Vehicle
	{
		public readonly List<Vector3> m_path = new List<Vector3>();
		public readonly List<Quaternion> m_turn = new List<Quaternion>();

		void Start()
		{
			m_currentTrackSpline = TrackSpline.FindClosestToPoint( transform.position );
		}

		void FixedUpdate()
		{
			m_path.Add( rigidbody.position );
			m_turn.Add( rigidbody.rotation );
			if ( m_path.Count == 40 )
			{
				SendLapEvent( this, 12.5f );
			}
		}

		public override Vector3 GetWheelHitPosition( VehicleTypes.Wheel _wheel ) { return m_position; }
		public override bool IsWheelGrounded( VehicleTypes.Wheel _wheel ) { return true; }
		public override bool IsLocalHuman { get { return true; } }
		public override bool ScaleAudioVolume { get { return false; } }
		public override float OilSlickTime { get { return 0.0f; } }
		public override float ProximityWeight { get { return 0.0f; } }
		public override Vector3 GrappleFrontPos { get { return m_position; } }
		public override Vector3 Velocity { get { return rigidbody.velocity; } }
	}

	[Fact]
	public void AGhostRecordedOnTheStageTrackPlaysBackAlongItsPath()
	{
		EngineHost.RegisterScene( Example.Stage.c_trackScene, () =>
		{
			Example.Stage.BuildTrack();
			GameObject.Find( "FinishLine" ).GetComponent<FinishLine>().m_spawnVehicles = false;
		} );
		EngineHost.LoadScene( Example.Stage.c_trackScene );
		Frames( 1 );

		GameObject carGO = new GameObject( "Car" );
		carGO.transform.position = new Vector3( -25.0f, 0.5f, -30.0f );
		Rigidbody body = carGO.AddComponent<Rigidbody>();
		body.useGravity = false;
		body.velocity = new Vector3( 10.0f, 0.0f, 0.5f );
		body.angularVelocity = new Vector3( 0.0f, 0.3f, 0.0f );
		DrivenCar car = carGO.AddComponent<DrivenCar>();
		GhostRecorder recorder = carGO.AddComponent<GhostRecorder>();
		Frames( 1 );
		recorder.BeginRecord();
		car.m_path.Clear();
		car.m_turn.Clear();
		Run( 2.0f );
		recorder.EndRecord();
		byte[] ghostData = recorder.ToByteArray();
		List<Vector3> path = new List<Vector3>( car.m_path );
		List<Quaternion> turn = new List<Quaternion>( car.m_turn );
		UnityEngine.Object.Destroy( carGO );
		Assert.Equal( 0, ghostData.Length % 4 );

		GameObject ghostGO = new GameObject( "Ghost" );
		ghostGO.transform.position = path[0];
		GhostVehicle ghost = ghostGO.AddComponent<GhostVehicle>();
		ghost.IsLocalPlayer = true;
		GhostPlayer player = ghostGO.AddComponent<GhostPlayer>();
		List<float> laps = new List<float>();
		ghost.OnLapEvent += ( _vehicle, _lapTime ) => laps.Add( _lapTime );
		Frames( 1 );
		player.Play( ghostData );
		List<Vector3> shown = new List<Vector3>();
		List<Vector3> shownHeading = new List<Vector3>();
		// Samples the ghost after the player's step, each physics step
		ghostGO.AddComponent<Sampler>().m_sample = () => { shown.Add( ghost.Position ); shownHeading.Add( ghost.Forward ); };
		Run( 2.5f );

		// Step for step along the recorded path
		Assert.True( shown.Count > path.Count );
		for ( int i = 0; i < path.Count - 1; ++i )
		{
			Assert.True( Vector3.Distance( path[i], shown[i] ) < 0.1f, "step " + i + ": " + path[i] + " shown at " + shown[i] );
			Assert.True( Vector3.Angle( turn[i] * Vector3.forward, shownHeading[i] ) < 3.0f, "step " + i + ": heading off by " + Vector3.Angle( turn[i] * Vector3.forward, shownHeading[i] ) );
		}
		Assert.Equal( new[] { 12.5f }, laps );
		Assert.Same( TrackSpline.FindClosestToPoint( path[0] ), ghost.CurrentTrackSpline );

		// Every grapple point, spline, hub and lap waypoint of the track packs into the ghost's
		// per-frame fields and comes back unchanged
		GhostSerialisation.Bitfields bitfields = new GhostSerialisation.Bitfields();
		for ( int grapple = -1; grapple < GrapplePoint.All.Length; ++grapple )
		{
			for ( int track = -TrackHub.All.Length; track <= TrackSpline.All.Length; ++track )
			{
				for ( int waypoint = -1; waypoint < 2 * TrackSpline.All.Length; ++waypoint )
				{
					bitfields.grapplePointIndex = grapple;
					bitfields.trackSplineIndex = track;
					bitfields.waypoint = waypoint;
					bitfields.onLapEvent = true;
					Assert.Equal( new object[] { grapple, track, waypoint, true, false }, new object[] { bitfields.grapplePointIndex, bitfields.trackSplineIndex, bitfields.waypoint, bitfields.onLapEvent, bitfields.onBoostEvent } );
				}
			}
		}
	}

	class Sampler : MonoBehaviour
	{
		public Action m_sample;

		void FixedUpdate()
		{
			m_sample();
		}
	}
}
