// Races on the stage's small closed track (example/Stage.Track.cs) with the race part's objects
// (example/Stage.Race.cs): RaceManager prepares, counts down and launches the cars that the
// factory makes; they drive, grapple and lap; the objectives and the hazards act on them.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Example;

public class RaceTests : GameTest
{
	const string c_raceScene = "RaceTestTrack";

	RaceManager m_raceManager;
	bool m_raceComplete;

	public RaceTests()
	{
		Stage.Register();
	}

	// The track with the race's objects, a GUI controller and the race control (RaceManager with
	// its touch input and dynamic camera), as GameManager leaves them for PrepareRace; _extras are
	// added to the scene
	void LoadRace( Action _extras = null )
	{
		EngineHost.RegisterScene( c_raceScene, () =>
		{
			GameObject raceControl = new GameObject( "RaceControl" );
			raceControl.tag = "RaceControl";
			m_raceManager = raceControl.AddComponent<RaceManager>();
			m_raceManager.m_touchInputManager = raceControl.AddComponent<TouchInputManager>();
			m_raceManager.DynamicCamera = (GameObject)Resources.Load( Stage.c_dynamicCameraPrefab );
			Stage.BuildTrack();
			Stage.AddRaceObjects();
			new GameObject( "InRaceController" ).tag = "UIController";
			if ( _extras != null )
			{
				_extras();
			}
		} );
		EngineHost.LoadScene( c_raceScene );
		Frames( 2 );
	}

	static RaceEvent NewRace( RaceEvent.ObjectiveType _objective, int _numLaps, int _humanMask, int _aiMask, params string[] _raceControlPrefabs )
	{
		RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
		race.m_objective = _objective;
		race.m_numLaps = _numLaps;
		race.m_humanMask = _humanMask;
		race.m_aiMask = _aiMask;
		race.m_aiDifficulty = AIDifficulty.Hard;
		race.m_allAIsTheSame = true;
		race.m_noAIMistakes = true;
		race.m_raceControlPrefabs = Array.ConvertAll( _raceControlPrefabs, _path => (GameObject)Resources.Load( _path ) );
		return race;
	}

	// Prepares the race and, a frame later, starts it (a quick start), as GameManager does
	void StartRace( RaceEvent _race )
	{
		m_raceManager.BroadcastMessage( "Event_ConfigureForHumanPlayers", _race.m_humanMask );
		m_raceManager.OnRaceCompleteEvent += ( _sender, _args ) => m_raceComplete = true;
		m_raceManager.PrepareRace( _race, null, true );
		Frames( 1 );
		m_raceManager.RaceEvent_StartRace( true );
	}

	PhysicsVehicle Car( int _playerIndex )
	{
		return (PhysicsVehicle)m_raceManager.GetVehicle( _playerIndex );
	}

	// Runs frames until the condition holds, at most _seconds; whether it came to hold
	static bool RunUntil( Func<bool> _condition, float _seconds )
	{
		for ( float t = 0.0f; t < _seconds; t += EngineHost.FrameTime )
		{
			if ( _condition() )
			{
				return true;
			}
			EngineHost.Step();
		}
		return _condition();
	}

	[Fact]
	public void AICarsLapTheTrackAndTheRaceCompletesInFinishingOrder()
	{
		LoadRace();
		RaceEvent race = NewRace( RaceEvent.ObjectiveType.RacePosition, 2, 0, 3 );
		race.m_allAIsTheSame = false;
		race.m_aiDifficulty = AIDifficulty.Optimal;
		List<string> results = new List<string>();
		m_raceManager.OnAddRaceResult += ( _position, _name, _playerIndex, _colourIndex, _lapsBehind, _raceTime, _bestLap, _points ) => results.Add( _position + ":" + _playerIndex );
		StartRace( race );
		int[] laps = new int[2];
		float lapTimes = 0.0f;
		for ( int i = 0; i < 2; ++i )
		{
			int index = i;
			Car( i ).OnLapEvent += ( _vehicle, _lapTime ) => ++laps[index];
		}
		Car( 0 ).OnLapEvent += ( _vehicle, _lapTime ) => lapTimes += _lapTime;
		Assert.Equal( AIDifficulty.Optimal, m_raceManager.GetVehicle( 0 ).GetComponent<VehicleAIController>().m_difficulty );
		Assert.Equal( AIDifficulty.Hard, m_raceManager.GetVehicle( 1 ).GetComponent<VehicleAIController>().m_difficulty );

		Assert.True( RunUntil( () => m_raceComplete, 90.0f ), "race not complete; laps " + laps[0] + ", " + laps[1] );
		Assert.Equal( new[] { 2, 2 }, laps );
		Assert.Equal( new[] { "1:0", "2:1" }, results.ToArray() );
		Assert.Equal( 0, m_raceManager.GetVehicleRacePosition( 0 ) );
		Assert.Equal( 1, m_raceManager.GetVehicleRacePosition( 1 ) );
		Assert.Equal( lapTimes, m_raceManager.GetVehicleTimeSinceStart( 0 ), 3 );
	}

	[Fact]
	public void HeldTouchSwingsTheCarRoundTheGrapplePointAndReleasedItFliesOnStraight()
	{
		EngineHost.SetScreen( 800, 600 );
		LoadRace();
		StartRace( NewRace( RaceEvent.ObjectiveType.RacePosition, 1, 1, 0 ) );
		PhysicsVehicle car = Car( 0 );
		List<string> grapples = new List<string>();
		car.OnGrappleEvent += _point => grapples.Add( "catch " + _point.name );
		car.OnGrappleReleaseEvent += _point => grapples.Add( "release " + _point.name );

		// Down the south straight eastward, held once the corner's grapple point is abeam
		Assert.True( RunUntil( () => car.Position.x > 28.0f, 10.0f ) );
		Assert.True( car.Forward.x > 0.99f );
		EngineHost.TouchBegin( 400, 300 );
		Assert.True( RunUntil( () => car.Forward.z > 0.95f, 2.0f ), "held, the car faces " + car.Forward );
		Assert.Equal( "GrapplePoint02", car.GrapplePoint.name );
		Assert.True( car.GrappleForce > 0.0f );

		EngineHost.TouchEnd();
		Frames( 2 );
		Assert.Null( car.GrapplePoint );
		Vector3 heading = car.Forward;
		Vector3 from = car.Position;
		Frames( 6 );
		Assert.Equal( 1.0f, Vector3.Dot( car.Forward, heading ), 3 );
		Assert.Equal( 1.0f, Vector3.Dot( ( car.Position - from ).normalized, heading ), 2 );
		Assert.Equal( new[] { "catch GrapplePoint02", "release GrapplePoint02" }, grapples.ToArray() );
	}

	[Fact]
	public void UnheldCarSlidesRoundTheCornerOnTheWallAndLosesSpeed()
	{
		LoadRace();
		StartRace( NewRace( RaceEvent.ObjectiveType.RacePosition, 1, 1, 0 ) );
		PhysicsVehicle car = Car( 0 );

		Assert.True( RunUntil( () => car.Position.x > 28.0f, 10.0f ) );
		float speed = car.Velocity.magnitude;
		Assert.True( RunUntil( () => car.Forward.z > 0.95f, 3.0f ) );

		Assert.Null( car.GrapplePoint );
		Assert.Equal( Stage.c_trackHalfWidth - 1.0f, Vector3.Dot( car.Position - car.TrackPoint, car.TrackNormal ), 2 );
		Assert.True( car.Velocity.magnitude < speed * 0.6f, "speed " + car.Velocity.magnitude + " from " + speed );
	}

	[Fact]
	public void PickupRaceEndsWhenTheLastPickupIsCollected()
	{
		LoadRace();
		StartRace( NewRace( RaceEvent.ObjectiveType.Pickups, 5, 0, 1, Stage.c_pickupsPrefab ) );
		int laps = 0;
		Car( 0 ).OnLapEvent += ( _vehicle, _lapTime ) => ++laps;

		Assert.True( RunUntil( () => m_raceComplete, 40.0f ) );
		Assert.Empty( UnityEngine.Object.FindObjectsOfType( typeof( Pickup ) ) );
		Assert.True( laps < 2 );
	}

	[Fact]
	public void OvertakeRaceEndsWhenTheRequiredCarsArePassed()
	{
		LoadRace();
		RaceEvent race = NewRace( RaceEvent.ObjectiveType.Overtake, 5, 0, 1, Stage.c_overtakePrefab );
		race.m_overtakesRequired = 2;
		StartRace( race );
		PhysicsVehicle[] others = Array.ConvertAll( UnityEngine.Object.FindObjectsOfType( typeof( OvertakeVehicle ) ), _ovt => ( (Component)_ovt ).GetComponent<PhysicsVehicle>() );
		Assert.Equal( 2, others.Length );

		Assert.True( RunUntil( () => m_raceComplete, 80.0f ) );
		foreach ( PhysicsVehicle other in others )
		{
			Assert.True( other.NonCompetitive );
			Assert.True( TrackUtils.MinDistance( other.Location, Car( 0 ).Location ) > 0.0f );
		}
	}

	[Fact]
	public void SurvivalRaceEndsWhenThePursuerHasCaughtTheLastCar()
	{
		LoadRace();
		StartRace( NewRace( RaceEvent.ObjectiveType.Survival, 5, 0, 1, Stage.c_survivalPrefab ) );
		GameObject dead = null;
		Car( 0 ).OnDeathEvent += _go => dead = _go;

		Assert.True( RunUntil( () => m_raceComplete, 60.0f ) );
		Assert.True( Car( 0 ).IsDead );
		Assert.Same( Car( 0 ).gameObject, dead );
		Run( 2.0f );
		Assert.Equal( 0.0f, Car( 0 ).Velocity.magnitude );
	}

	[Fact]
	public void HazardsBoostSkidSlowAndKillTheCarThatMeetsThem()
	{
		LoadRace( () =>
		{
			GameObject pit = new GameObject( "DeathTrigger" );
			pit.transform.position = new Vector3( -40.0f, 1.0f, -15.0f );
			BoxCollider box = pit.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3( 10.0f, 2.0f, 4.0f );
			pit.AddComponent<DeathTrigger>();
		} );
		StartRace( NewRace( RaceEvent.ObjectiveType.RacePosition, 3, 0, 1, Stage.c_hazardsPrefab ) );
		PhysicsVehicle car = Car( 0 );
		int boosts = 0;
		List<OilSlick> slicks = new List<OilSlick>();
		car.OnBoostEvent += () => ++boosts;
		car.OnOilSlickEvent += slicks.Add;

		// The power box just past the line: above the car's top speed
		Assert.True( RunUntil( () => car.Position.x > 8.0f, 10.0f ) );
		float speed = car.Velocity.magnitude;
		Assert.True( RunUntil( () => car.Position.x > 20.0f, 2.0f ) );
		Assert.Equal( 1, boosts );
		Assert.True( car.Velocity.magnitude > speed + 5.0f, "speed " + car.Velocity.magnitude + " from " + speed );

		// The oil slick on the north straight: a skid for its time
		Assert.True( RunUntil( () => car.Position.z > 20.0f && car.Position.x < -3.0f, 15.0f ) );
		Assert.Single( slicks );
		Assert.InRange( car.OilSlickTime, 0.1f, slicks[0].m_time );

		// The obstacle after it: much slower the moment it hits
		Assert.True( RunUntil( () => car.Position.x < -16.0f, 2.0f ) );
		speed = car.Velocity.magnitude;
		Assert.True( RunUntil( () => car.Position.x < -22.0f, 2.0f ) );
		Assert.True( car.Velocity.magnitude < speed * 0.6f, "speed " + car.Velocity.magnitude + " from " + speed );

		// The death trigger round the next corner: dead, and it rolls to a stop
		Assert.True( RunUntil( () => car.IsDead, 10.0f ) );
		Run( 2.0f );
		Assert.Equal( 0.0f, car.Velocity.magnitude );
		Assert.Null( car.GrapplePoint );
	}
}
