// Races on the stage's small closed track (example/Stage.Track.cs) with the race part's objects
// (example/Stage.Race.cs): RaceManager prepares, counts down and launches the cars that the
// factory makes; they drive, grapple and lap; the objectives and the hazards act on them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Example;

/// <summary>
/// Each fact gets its own instance, so the stage is registered before every test. LoadRace, or the
/// reverse-race test itself, sets m_raceManager, and every helper that reads it depends on that.
/// StartRace latches m_raceComplete, which the tests then poll through RunUntil.
/// </summary>
public class RaceTests : GameTest
{

	/// <summary>
	/// Read by StartRace, Car and most asserts, so it must be set before any of them runs.
	/// </summary>
	RaceManager m_raceManager;
	/// <summary>
	/// Only ever set to true, by the handler StartRace adds; nothing resets it within a test.
	/// </summary>
	bool m_raceComplete;

	public RaceTests()
	{
		Stage.Register();
	}

	// The track with the race's objects, a GUI controller and the race control (RaceManager with
	// its touch input and dynamic camera), as GameManager leaves them for PrepareRace; _extras are
	// added to the scene. With _inRaceGUI the GUI controller is the in-race GUI's, its scene loaded
	// over the track as GameManager loads it.
	void LoadRace( Action _extras = null, bool _inRaceGUI = false )
	{
		// The RaceManager returned with the scene is kept for StartRace and Car.
		m_raceManager = LoadRaceScene( !_inRaceGUI, _extras );
		if ( _inRaceGUI )
		{
			// Added on top of the track rather than replacing it, so the race objects stay loaded.
			Application.LoadLevelAdditive( "InRaceGUI" );
			Frames( 2 );
		}
	}

	/// <summary>
	/// The masks are per-seat bit masks: bit n marks player index n. For example, human 1 with AI 2
	/// makes Car(0) human and Car(1) AI, and AI 3 makes both AI. The defaults below hold unless a
	/// test overrides the fields after the call.
	/// </summary>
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
		// Each name is a Resources path. With no names the array is empty, so the race gets no
		// extra race-control objects.
		race.m_raceControlPrefabs = Array.ConvertAll( _raceControlPrefabs, _path => (GameObject)Resources.Load( _path ) );
		return race;
	}

	// Prepares the race and, a frame later, starts it (by default a quick start), as GameManager
	// does
	void StartRace( RaceEvent _race, bool _quickStart = true, RaceCampaignSave.RaceEventSaveData _saveData = null )
	{
		// The human mask reaches the race control's components before PrepareRace, the same order
		// GameManager uses.
		m_raceManager.BroadcastMessage( "Event_ConfigureForHumanPlayers", _race.m_humanMask );
		// A new handler is added on each call, and it only ever sets the flag.
		m_raceManager.OnRaceCompleteEvent += ( _sender, _args ) => m_raceComplete = true;
		m_raceManager.PrepareRace( _race, _saveData, _quickStart );
		// One frame passes between preparing and starting, so the start finds the prepared race.
		Frames( 1 );
		m_raceManager.RaceEvent_StartRace( _quickStart );
	}

	PhysicsVehicle Car( int _playerIndex )
	{
		// The cast throws if the vehicle at that seat is not a PhysicsVehicle.
		return (PhysicsVehicle)m_raceManager.GetVehicle( _playerIndex );
	}

	// Runs frames until the condition holds, at most _seconds; whether it came to hold
	static bool RunUntil( Func<bool> _condition, float _seconds )
	{
		// Time advances in EngineHost.FrameTime steps, so roughly _seconds / FrameTime frames run.
		// The condition is checked before each step, so it can return true without stepping at
		// all.
		for ( float t = 0.0f; t < _seconds; t += EngineHost.FrameTime )
		{
			if ( _condition() )
			{
				return true;
			}
			EngineHost.Step();
		}
		// Checked once more after the last step, so a condition met on the final frame still
		// counts.
		return _condition();
	}

	[Fact]
	public void AICarsLapTheTrackAndTheRaceCompletesInFinishingOrder()
	{
		LoadRace();
		// No human seats, and AI mask 3 puts AI in seats 0 and 1.
		RaceEvent race = NewRace( RaceEvent.ObjectiveType.RacePosition, 2, 0, 3 );
		// With the AIs not all the same, the difficulty set here reaches only car 0; car 1 stays
		// Hard, as the asserts below show.
		race.m_allAIsTheSame = false;
		race.m_aiDifficulty = AIDifficulty.Optimal;
		List<string> results = new List<string>();
		// Results are recorded as "position:player". Positions here start at 1, while
		// GetVehicleRacePosition starts at 0, so the winner is "1:0" and position 0.
		m_raceManager.OnAddRaceResult += ( _position, _name, _playerIndex, _colourIndex, _lapsBehind, _raceTime, _bestLap, _points ) => results.Add( _position + ":" + _playerIndex );
		StartRace( race );
		int[] laps = new int[2];
		float lapTimes = 0.0f;
		for ( int i = 0; i < 2; ++i )
		{
			// The for loop's i is one shared variable; without this copy, every handler would see
			// i after the loop ends (2) and index past the end of laps.
			int index = i;
			Car( i ).OnLapEvent += ( _vehicle, _lapTime ) => ++laps[index];
		}
		// Car 0's lap times are summed so the total can be compared with its race time at the end.
		Car( 0 ).OnLapEvent += ( _vehicle, _lapTime ) => lapTimes += _lapTime;
		Assert.Equal( AIDifficulty.Optimal, m_raceManager.GetVehicle( 0 ).GetComponent<VehicleAIController>().m_difficulty );
		Assert.Equal( AIDifficulty.Hard, m_raceManager.GetVehicle( 1 ).GetComponent<VehicleAIController>().m_difficulty );

		// If the race does not finish in 90 s, the failure message shows how many laps each car
		// did.
		Assert.True( RunUntil( () => m_raceComplete, 90.0f ), "race not complete; laps " + laps[0] + ", " + laps[1] );
		Assert.Equal( new[] { 2, 2 }, laps );
		// The Optimal car finishes ahead of the Hard one.
		Assert.Equal( new[] { "1:0", "2:1" }, results.ToArray() );
		Assert.Equal( 0, m_raceManager.GetVehicleRacePosition( 0 ) );
		Assert.Equal( 1, m_raceManager.GetVehicleRacePosition( 1 ) );
		// The race time equals the sum of the car's two lap times, to 3 decimals.
		Assert.Equal( lapTimes, m_raceManager.GetVehicleTimeSinceStart( 0 ), 3 );
	}

	[Fact]
	public void HeldTouchSwingsTheCarRoundTheGrapplePointAndReleasedItFliesOnStraight()
	{
		// A 800 x 600 screen makes (400, 300) its middle, the point touched below.
		EngineHost.SetScreen( 800, 600 );
		LoadRace();
		StartRace( NewRace( RaceEvent.ObjectiveType.RacePosition, 1, 1, 0 ) );
		PhysicsVehicle car = Car( 0 );
		List<string> grapples = new List<string>();
		car.OnGrappleEvent += _point => grapples.Add( "catch " + _point.name );
		car.OnGrappleReleaseEvent += _point => grapples.Add( "release " + _point.name );

		// Down the south straight eastward, held once the corner's grapple point is abeam
		Assert.True( RunUntil( () => car.Position.x > 28.0f, 10.0f ) );
		// The car points almost straight along +x, down the straight.
		Assert.True( car.Forward.x > 0.99f );
		EngineHost.TouchBegin( 400, 300 );
		// Held, the car swings through about a quarter turn until it faces +z, within 2 s.
		Assert.True( RunUntil( () => car.Forward.z > 0.95f, 2.0f ), "held, the car faces " + car.Forward );
		Assert.Equal( "GrapplePoint02", car.GrapplePoint.name );
		Assert.True( car.GrappleForce > 0.0f );

		EngineHost.TouchEnd();
		// Two frames after the release, the car no longer holds any point.
		Frames( 2 );
		Assert.Null( car.GrapplePoint );
		Vector3 heading = car.Forward;
		Vector3 from = car.Position;
		Frames( 6 );
		// A dot product of 1 between the unit forwards means the heading did not turn over the six
		// frames.
		Assert.Equal( 1.0f, Vector3.Dot( car.Forward, heading ), 3 );
		// The direction of travel over those frames matches the heading, so the car moved straight
		// along it.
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
		// The speed is measured at the same point where the held test touches.
		float speed = car.Velocity.magnitude;
		Assert.True( RunUntil( () => car.Forward.z > 0.95f, 3.0f ) );

		Assert.Null( car.GrapplePoint );
		// The offset from the track's centre line along its normal is half the track width less
		// one unit, so the car sits against the wall side of the corner.
		Assert.Equal( Stage.c_trackHalfWidth - 1.0f, Vector3.Dot( car.Position - car.TrackPoint, car.TrackNormal ), 2 );
		Assert.True( car.Velocity.magnitude < speed * 0.6f, "speed " + car.Velocity.magnitude + " from " + speed );
	}

	[Fact]
	public void PickupRaceEndsWhenTheLastPickupIsCollected()
	{
		LoadRace();
		// Five laps with one AI car (mask 1) and the pickups added; the race should end well
		// before the laps run out.
		StartRace( NewRace( RaceEvent.ObjectiveType.Pickups, 5, 0, 1, Stage.c_pickupsPrefab ) );
		int laps = 0;
		Car( 0 ).OnLapEvent += ( _vehicle, _lapTime ) => ++laps;

		Assert.True( RunUntil( () => m_raceComplete, 40.0f ) );
		Assert.Empty( UnityEngine.Object.FindObjectsOfType( typeof( Pickup ) ) );
		// Fewer than two laps shows the pickups ended the race, not the lap count.
		Assert.True( laps < 2 );
	}

	[Fact]
	public void OvertakeRaceEndsWhenTheRequiredCarsArePassed()
	{
		LoadRace();
		RaceEvent race = NewRace( RaceEvent.ObjectiveType.Overtake, 5, 0, 1, Stage.c_overtakePrefab );
		race.m_overtakesRequired = 2;
		StartRace( race );
		// FindObjectsOfType(Type) returns Objects, so each is cast to Component to reach the
		// PhysicsVehicle on the same object.
		PhysicsVehicle[] others = Array.ConvertAll( UnityEngine.Object.FindObjectsOfType( typeof( OvertakeVehicle ) ), _ovt => ( (Component)_ovt ).GetComponent<PhysicsVehicle>() );
		Assert.Equal( 2, others.Length );

		Assert.True( RunUntil( () => m_raceComplete, 80.0f ) );
		foreach ( PhysicsVehicle other in others )
		{
			Assert.True( other.NonCompetitive );
			// As in the AI-easing test, a positive MinDistance(a, b) goes with b ahead of a, so
			// the player is ahead of each car it had to pass.
			Assert.True( TrackUtils.MinDistance( other.Location, Car( 0 ).Location ) > 0.0f );
		}
	}

	[Fact]
	public void SurvivalRaceEndsWhenThePursuerHasCaughtTheLastCar()
	{
		LoadRace();
		StartRace( NewRace( RaceEvent.ObjectiveType.Survival, 5, 0, 1, Stage.c_survivalPrefab ) );
		GameObject dead = null;
		// Records which object the death event reports, to compare with the car's own.
		Car( 0 ).OnDeathEvent += _go => dead = _go;

		Assert.True( RunUntil( () => m_raceComplete, 60.0f ) );
		Assert.True( Car( 0 ).IsDead );
		Assert.Same( Car( 0 ).gameObject, dead );
		Run( 2.0f );
		// Two seconds after dying, the car has fully stopped.
		Assert.Equal( 0.0f, Car( 0 ).Velocity.magnitude );
	}

	[Fact]
	public void PursuerOnATrackWithoutRaceControlSetsOffByItself()
	{
		// The scene has the track, the race objects and the pursuer, but no RaceManager and no
		// race setup.
		EngineHost.RegisterScene( "PursuerTrack", () =>
		{
			Stage.BuildTrack();
			Stage.AddRaceObjects();
			UnityEngine.Object.Instantiate( Resources.Load( Stage.c_survivalPrefab ) );
		} );
		EngineHost.LoadScene( "PursuerTrack" );
		EngineHost.ThrowOnException = true;
		Frames( 2 );
		FleePursuer pursuer = UnityEngine.Object.FindObjectOfType<FleePursuer>();
		Vector3 from = pursuer.Position;
		Run( 2.0f );
		// More than 5 units in 2 s shows the pursuer moved with no race started.
		Assert.True( ( pursuer.Position - from ).magnitude > 5.0f );
	}

	[Fact]
	public void HazardsBoostSkidSlowAndKillTheCarThatMeetsThem()
	{
		LoadRace( () =>
		{
			// A trigger box 10 x 2 x 4 at x -40, z -15, on the car's path after the obstacle.
			GameObject pit = new GameObject( "DeathTrigger" );
			pit.transform.position = new Vector3( -40.0f, 1.0f, -15.0f );
			BoxCollider box = pit.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3( 10.0f, 2.0f, 4.0f );
			pit.AddComponent<DeathTrigger>();
		} );
		// One AI car (mask 1) over three laps, with the hazards added.
		StartRace( NewRace( RaceEvent.ObjectiveType.RacePosition, 3, 0, 1, Stage.c_hazardsPrefab ) );
		PhysicsVehicle car = Car( 0 );
		int boosts = 0;
		List<OilSlick> slicks = new List<OilSlick>();
		car.OnBoostEvent += () => ++boosts;
		// The method group adds each slick the car reports.
		car.OnOilSlickEvent += slicks.Add;

		// The power box just past the line: above the car's top speed
		Assert.True( RunUntil( () => car.Position.x > 8.0f, 10.0f ) );
		// The speed is taken just past the box; by x 20 it must be 5 faster, with exactly one
		// boost counted.
		float speed = car.Velocity.magnitude;
		Assert.True( RunUntil( () => car.Position.x > 20.0f, 2.0f ) );
		Assert.Equal( 1, boosts );
		Assert.True( car.Velocity.magnitude > speed + 5.0f, "speed " + car.Velocity.magnitude + " from " + speed );

		// The oil slick on the north straight: a skid for its time
		Assert.True( RunUntil( () => car.Position.z > 20.0f && car.Position.x < -3.0f, 15.0f ) );
		Assert.Single( slicks );
		// The skid is still running: its time left lies between 0.1 and the slick's full time.
		Assert.InRange( car.OilSlickTime, 0.1f, slicks[0].m_time );

		// The obstacle after it: much slower the moment it hits
		Assert.True( RunUntil( () => car.Position.x < -16.0f, 2.0f ) );
		// The speed just before the obstacle; by x -22 it must have lost over 40%.
		speed = car.Velocity.magnitude;
		Assert.True( RunUntil( () => car.Position.x < -22.0f, 2.0f ) );
		Assert.True( car.Velocity.magnitude < speed * 0.6f, "speed " + car.Velocity.magnitude + " from " + speed );

		// The death trigger round the next corner: dead, and it rolls to a stop
		Assert.True( RunUntil( () => car.IsDead, 10.0f ) );
		Run( 2.0f );
		Assert.Equal( 0.0f, car.Velocity.magnitude );
		// A dead car holds no grapple point.
		Assert.Null( car.GrapplePoint );
	}

	// What the popups over the racers show, by the colour of their text, seen over _seconds
	static List<string> PopupsSeen( float _seconds )
	{
		List<string> seen = new List<string>();
		RunUntil( () =>
		{
			foreach ( PositionPopup popup in UnityEngine.Object.FindObjectsOfType<PositionPopup>() )
			{
				SpriteText text = popup.GetComponent<SpriteText>();
				string shown = text.Color + " " + text.Text;
				if ( !seen.Contains( shown ) )
				{
					seen.Add( shown );
				}
			}
			return false;
		}, _seconds );
		return seen;
	}

	[Fact]
	public void LapAndPlacePopUpOverTheHumansCarAsItCompletesALap()
	{
		LoadRace();
		// Three laps: the human in seat 0 (mask 1) and one AI in seat 1 (mask 2).
		RaceEvent race = NewRace( RaceEvent.ObjectiveType.RacePosition, 3, 1, 2 );
		StartRace( race );
		PhysicsVehicle human = Car( 0 );
		PhysicsVehicle ai = Car( 1 );
		bool humanLapped = false;
		bool aiLapped = false;
		human.OnLapEvent += ( _vehicle, _lapTime ) => humanLapped = true;
		ai.OnLapEvent += ( _vehicle, _lapTime ) => aiLapped = true;

		Assert.True( RunUntil( () => aiLapped, 60.0f ) );
		List<string> seen = PopupsSeen( 0.5f );
		// The AI's popup shows its place but no lap count.
		Assert.DoesNotContain( seen, _shown => _shown.Contains( "Lap" ) );
		// Place keys start at 1, so race position 0 reads "ID_Position1"; for example, position 2
		// gives "ID_Position3", which SaveTests shows as "3rd".
		Assert.Contains( ai.Colour + " " + Localisation.Strings.GetString( "ID_Position" + ( m_raceManager.GetVehicleRacePosition( 1 ) + 1 ) ), seen );

		Assert.True( RunUntil( () => humanLapped, 60.0f ) );
		seen = PopupsSeen( 0.5f );
		// After the first of three laps the human's popup shows "Lap 2/3".
		Assert.Contains( human.Colour + " Lap 2/3", seen );
		Assert.Contains( human.Colour + " " + Localisation.Strings.GetString( "ID_Position" + ( m_raceManager.GetVehicleRacePosition( 0 ) + 1 ) ), seen );
	}

	[Fact]
	public void FullStartCountsDownRedAmberGreenAndOnlyThenTheCarsGo()
	{
		LoadRace();
		bool launched = false;
		m_raceManager.OnRaceLaunchEvent += ( _sender, _args ) => launched = true;
		// False asks for the full start with its countdown instead of the quick start.
		StartRace( NewRace( RaceEvent.ObjectiveType.RacePosition, 1, 0, 1 ), false );
		Tickerboard board = GameObject.FindGameObjectWithTag( "MainCamera" ).GetComponentInChildren<Tickerboard>();
		Vector3 grid = Car( 0 ).Position;

		// The lights in turn, as they change and when
		List<string> lights = new List<string>();
		float time = 0.0f;
		Assert.True( RunUntil( () =>
		{
			time += EngineHost.FrameTime;
			if ( board.m_panel.IsShowing )
			{
				string light = board.m_trafficLights.GetCurAnim().name;
				// Entries are "name seconds", so StartsWith detects a change of light. Each light
				// is recorded once, with the time it first showed, rounded to whole seconds.
				if ( lights.Count == 0 || !lights[lights.Count - 1].StartsWith( light ) )
				{
					lights.Add( light + " " + Mathf.RoundToInt( time ) );
				}
			}
			// Checked on every frame before the launch: the car may not drift more than 0.01 from
			// its grid spot.
			Assert.True( launched || ( Car( 0 ).Position - grid ).magnitude < 0.01f, "moved before the start" );
			return launched;
		}, 10.0f ) );
		// Red at about 2 s, Amber at about 4 s and Green at about 5 s, in that order with no
		// repeats.
		Assert.Equal( new[] { "Red 2", "Amber 4", "Green 5" }, lights );

		Run( 1.0f );
		Assert.True( ( Car( 0 ).Position - grid ).magnitude > 2.0f );
		Run( 1.5f );
		// By 2.5 s after the launch the board has gone.
		Assert.False( board.m_panel.IsShowing );
	}

	[Fact]
	public void TutorialPointsOutWhereToGrappleAtEachCorner()
	{
		LoadRace();
		StartRace( NewRace( RaceEvent.ObjectiveType.Tutorial, 3, 1, 0, Stage.c_tutorialPrefab ) );
		PhysicsVehicle car = Car( 0 );
		// Only the first indicator is watched; it stands for the corner's indicators.
		PackedSprite indicator = UnityEngine.Object.FindObjectOfType<RaceTutorial>().m_grappleIndicators[0];
		string hint = Localisation.Strings.GetString( "ID_TutorialTouchToGrapple" );
		// True while any popup shows the touch-to-grapple hint.
		Func<bool> hinting = () => Array.Exists( UnityEngine.Object.FindObjectsOfType<PositionPopup>(), _popup => _popup.GetComponent<SpriteText>().Text == hint );

		// Into the first corner's start zone: the hint and the indicators
		Assert.True( RunUntil( () => car.Position.x > 22.0f, 10.0f ) );
		// Two frames give the zone's effects time to appear before they are checked.
		Frames( 2 );
		Assert.False( indicator.IsHidden() );
		Assert.True( hinting() );

		// Out of the corner: the indicators go off
		Assert.True( RunUntil( () => car.Position.z > 2.0f, 10.0f ) );
		Assert.True( indicator.IsHidden() );
		// The hint is allowed up to 5 s to clear after the indicators go off.
		Assert.True( RunUntil( () => !hinting(), 5.0f ) );

		// And on again into the next corner
		Assert.True( RunUntil( () => car.Position.x < -22.0f, 20.0f ) );
		Frames( 2 );
		Assert.False( indicator.IsHidden() );
		Assert.True( hinting() );
	}

	[Fact]
	public void TimeTrialRunsTheRaceClockFromTheLaunchToTheFinish()
	{
		// True loads the in-race GUI scene, which holds the race clock.
		LoadRace( null, true );
		// The clock is off in the GUI scene until a race's objective turns it on
		RaceTimer timer = GameObject.Find( "PipeGUI_Timer" ).GetComponent<RaceTimer>();
		timer.enabled = false;
		RaceEvent race = NewRace( RaceEvent.ObjectiveType.TimeTrial, 1, 0, 1, Stage.c_timeTrialPrefab );
		race.m_aiDifficulty = AIDifficulty.Optimal;
		StartRace( race );

		// Five seconds after a quick start, the clock must match the car's race time to one
		// decimal.
		Run( 5.0f );
		float time = timer.GetCurrentTime();
		Assert.Equal( m_raceManager.GetVehicleTimeSinceStart( 0 ), time, 1 );
		Assert.InRange( time, 1.0f, 5.0f );
		// The seconds display shows the whole seconds, cut down rather than rounded; 3.7 s reads
		// "3".
		Assert.Equal( ( (int)time ).ToString(), GameObject.Find( "TimerSeconds" ).GetComponent<SpriteText>().Text );
		Assert.True( GameObject.Find( "TimerSeconds" ).renderer.enabled );

		// Stopped as the race completes, a few frames after the line
		Assert.True( RunUntil( () => m_raceComplete, 60.0f ) );
		time = timer.GetCurrentTime();
		// The clock may run up to 0.15 s past the car's finishing time before it stops.
		Assert.InRange( time, m_raceManager.GetVehicleTimeSinceStart( 0 ), m_raceManager.GetVehicleTimeSinceStart( 0 ) + 0.15f );
		Run( 1.0f );
		// One second later, the clock still shows the same time.
		Assert.Equal( time, timer.GetCurrentTime() );
		Assert.False( GameObject.Find( "TimerSeconds" ).renderer.enabled );
	}

	[Fact]
	public void AIEasesOffWhenFarAheadOfTheHuman()
	{
		LoadRace();
		StartRace( NewRace( RaceEvent.ObjectiveType.RacePosition, 3, 1, 2 ) );
		PhysicsVehicle human = Car( 0 );
		PhysicsVehicle ai = Car( 1 );
		// The AI's speed scale at Hard difficulty, before any easing.
		const float hardSpeed = 0.94f;

		Run( 3.0f );
		// Early in the race the two cars are within 25 units of each other along the track, in
		// either order.
		Assert.True( Math.Abs( TrackUtils.MinDistance( human.Location, ai.Location ) ) < 25.0f );
		Assert.Equal( hardSpeed, ai.SpeedScale, 3 );

		// The human, not grappling, drops behind
		Assert.True( RunUntil( () => TrackUtils.MinDistance( human.Location, ai.Location ) > 55.0f, 60.0f ) );
		Run( 1.0f );
		// With the human over 55 behind, the scale becomes 0.94 × (1 − 2 × 0.08) = 0.94 × 0.84 =
		// 0.7896, checked to 3 decimals.
		Assert.Equal( hardSpeed * ( 1.0f - 2.0f * 0.08f ), ai.SpeedScale, 3 );
	}

	[Fact]
	public void EachHumanGrapplesFromTheirOwnSideWithCornerButtonsInTheirColour()
	{
		EngineHost.SetScreen( 800, 600 );
		LoadRace( null, true );
		// A free-play tournament's first race: each racer in the colour of their seat
		m_raceManager.TournamentScores = new GameManager.TournamentScores[2];
		// Human mask 3 makes seats 0 and 1 both human, with no AI.
		StartRace( NewRace( RaceEvent.ObjectiveType.RacePosition, 1, 3, 0 ) );
		Frames( 2 );

		// Only the GUI's sprites whose names start with "GrappleButton"; four are expected, two
		// per player.
		PackedSprite[] buttons = GameObject.FindWithTag( "UIController" ).GetComponentsInChildren<PackedSprite>().Where( _sprite => _sprite.name.StartsWith( "GrappleButton" ) ).ToArray();
		Assert.Equal( 4, buttons.Length );
		foreach ( PackedSprite button in buttons )
		{
			// Buttons left of world x 0 belong to player 0; the rest belong to player 1.
			int player = button.transform.position.x < 0.0f ? 0 : 1;
			// Each button's current animation is the one at its owner's colour index.
			Assert.Equal( button.animations[Car( player ).ColourIndex].name, button.GetCurAnim().name );
		}
		Assert.NotEqual( Car( 0 ).ColourIndex, Car( 1 ).ColourIndex );

		// A touch on the right-hand side is the second player's
		Run( 2.0f );
		// Near the right edge of the 800-wide screen.
		EngineHost.TouchBegin( 790, 300 );
		Frames( 2 );
		Assert.True( Car( 1 ).IsPressing );
		Assert.False( Car( 0 ).IsPressing );
		EngineHost.TouchEnd();
		Frames( 2 );
		Assert.False( Car( 1 ).IsPressing );
		// Each has half the screen: a touch left of the middle is the first player's
		EngineHost.TouchBegin( 300, 300 );
		Frames( 2 );
		Assert.True( Car( 0 ).IsPressing );
		Assert.False( Car( 1 ).IsPressing );
		EngineHost.TouchEnd();
	}

	[Fact]
	public void ReverseRaceIsRunTheOtherWayRoundTheTrack()
	{
		// The race control is built straight from its prefab, so the race goes through
		// GameManager.RaceSelected instead of LoadRace and StartRace.
		GameObject raceControl = (GameObject)UnityEngine.Object.Instantiate( Resources.Load( Stage.c_raceControlPrefab ) );
		RaceLayout layout = ScriptableObject.CreateInstance<RaceLayout>();
		layout.m_scenes = new[] { Stage.c_trackScene };
		layout.m_reverseTrack = true;
		RaceEvent race = NewRace( RaceEvent.ObjectiveType.RacePosition, 1, 0, 1 );
		race.m_layout = layout;
		m_raceManager = raceControl.GetComponent<RaceManager>();
		bool launched = false;
		m_raceManager.OnRaceLaunchEvent += ( _sender, _args ) => launched = true;

		// The race starts only after the launch event, waited on below.
		raceControl.GetComponent<GameManager>().RaceSelected( race, true );
		Assert.True( RunUntil( () => launched, 20.0f ) );

		TrackSpline south = GameObject.Find( "Spline01" ).GetComponent<TrackSpline>();
		// Reversed, the south spline's head hub is HubB.
		Assert.Same( GameObject.Find( "HubB" ).GetComponent<TrackHub>(), south.HubAtHead );
		PhysicsVehicle car = Car( 0 );
		Vector3 from = car.Position;
		// The car faces −x, the opposite of the forward race's +x on this straight.
		Assert.True( car.Forward.x < -0.9f, "the car faces " + car.Forward );
		Run( 2.0f );
		Assert.True( car.Position.x < from.x - 10.0f, "from " + from + " to " + car.Position );
	}

	[Fact]
	public void PlayerSelectSendsACirclingCarToTheCornerTapped()
	{
		EngineHost.SetScreen( 800, 600 );
		string[] names = { "GrapplePoint_BL", "GrapplePoint_BR", "GrapplePoint_TL", "GrapplePoint_TR", "GrapplePoint_Centre" };
		// Matched to the names by index: bottom-left is (−30, 0, −20), top-right is (30, 0, 20),
		// and the centre is the origin.
		Vector3[] places = { new Vector3( -30.0f, 0.0f, -20.0f ), new Vector3( 30.0f, 0.0f, -20.0f ), new Vector3( -30.0f, 0.0f, 20.0f ), new Vector3( 30.0f, 0.0f, 20.0f ), Vector3.zero };
		EngineHost.RegisterScene( "PlayerSelect", () =>
		{
			for ( int i = 0; i < names.Length; ++i )
			{
				GameObject point = new GameObject( names[i] );
				point.tag = "GrapplePoint";
				point.transform.position = places[i];
				point.AddComponent<GrapplePoint>();
			}
			new GameObject( "PlayerSelect" ).AddComponent<PlayerSelectManager>();
			new GameObject( "RenderSettings" ).AddComponent<RenderSettings>();
		} );
		EngineHost.LoadScene( "PlayerSelect" );
		Run( 2.0f );

		// Four cars swing round the centre point
		PhysicsVehicle[] cars = UnityEngine.Object.FindObjectsOfType<PhysicsVehicle>();
		Assert.Equal( 4, cars.Length );
		Transform centre = GameObject.Find( "GrapplePoint_Centre" ).transform;
		foreach ( PhysicsVehicle car in cars )
		{
			Assert.Same( centre.GetComponent<GrapplePoint>(), car.GrapplePoint );
			// Each car circles the centre point at a radius of 7 to 13.
			Assert.InRange( ( car.Position - centre.position ).magnitude, 7.0f, 13.0f );
		}

		// A tap in the bottom-left corner arms it; a car is sent there and catches its point
		GrapplePoint corner = GameObject.Find( "GrapplePoint_BL" ).GetComponent<GrapplePoint>();
		// Touch coordinates start at the bottom-left, so (40, 40) is the screen's bottom-left
		// corner.
		EngineHost.TouchBegin( 40, 40 );
		Frames( 1 );
		EngineHost.TouchEnd();
		// The tapped point grows to scale 4 while armed, then drops to 3 once a car has caught it.
		Assert.Equal( 4.0f, corner.transform.localScale.x );
		Assert.True( RunUntil( () => Array.Exists( cars, _car => _car.GrapplePoint == corner ), 20.0f ) );
		Assert.Equal( 3.0f, corner.transform.localScale.x );
		// The other three cars stay on the centre point.
		Assert.Equal( 3, cars.Count( _car => _car.GrapplePoint == centre.GetComponent<GrapplePoint>() ) );
	}

	[Fact]
	public void HelpBeforeAPlayersFullStartHoldsTheCountdownUntilTapped()
	{
		LoadRace( null, true );
		bool countingDown = false;
		m_raceManager.OnRaceStartCountdownEvent += ( _sender, _args ) => countingDown = true;
		// The campaign's first race, the player alone
		RaceEvent race = (RaceEvent)UnityEngine.Object.Instantiate( Stage.Campaign( Stage.c_singlePlayerCampaign ).m_tours[0].m_races[0] );
		race.m_humanMask = 1;
		race.m_aiMask = 0;
		// A full start, before which the race help is shown.
		StartRace( race, false );

		Run( 4.0f );
		// Four seconds without the countdown starting shows the help holds it back.
		Assert.False( countingDown );
		PipeGUI_RaceHelp help = UnityEngine.Object.FindObjectOfType<PipeGUI_RaceHelp>();
		Assert.Equal( race.DisplayName.ToUpper(), help.m_title.Text );
		Assert.Equal( race.GetHelpText(), help.m_text.Text );
		Assert.Equal( Localisation.Strings.GetString( "ID_TapToRace" ), GameObject.Find( "RaceHelpPrompt" ).GetComponent<SpriteText>().Text );

		Assert.True( UIHost.Press( GameObject.Find( "RaceHelp" ) ) );
		Run( 1.0f );
		Assert.True( countingDown );
		// After the tap, the help object is gone and the countdown has begun.
		Assert.Null( GameObject.Find( "RaceHelp" ) );
	}

	// A race of the single-player campaign as its data has it, the player alone with the AIs it
	// names, and the race's save in a save of that campaign
	RaceCampaignSave.RaceEventSaveData CampaignRace( int _tour, int _race, out RaceEvent _event )
	{
		RaceCampaign campaign = Stage.Campaign( Stage.c_singlePlayerCampaign );
		RaceTour tour = campaign.m_tours[_tour];
		_event = tour.m_races[_race];
		_event.m_humanMask = 1;
		// For a race of 4 racers, (1 << 4) − 2 = 14 sets bits 1 to 3, giving AI to every seat
		// except seat 0, which the human mask 1 takes.
		_event.m_aiMask = ( 1 << _event.m_numRacers ) - 2;
		RaceCampaignSave save = new GameObject( "Save" ).AddComponent<RaceCampaignSave>();
		save.SetCampaign( campaign, null, false );
		// The save data belongs to a fresh save object, so every run starts from the same empty
		// progress.
		return save.GetSaveData( tour, _event );
	}

	[Fact]
	public void SurvivalRaceOfTheCampaignEndsWhenThePlayerIsCaughtAndSavesTheTimeSurvived()
	{
		LoadRace();
		RaceEvent race;
		// Tour 1, race 0: the campaign's survival race.
		RaceCampaignSave.RaceEventSaveData save = CampaignRace( 1, 0, out race );
		StartRace( race, true, save );

		// Never touching: caught early, the time kept but short of every medal
		Assert.True( RunUntil( () => m_raceComplete, 60.0f ) );
		Assert.True( Car( 0 ).IsDead );
		// One second after the race completes, the results have been written to the save.
		Run( 1.0f );
		Assert.True( save.Played );
		Assert.Equal( m_raceManager.GetVehicleTimeSinceStart( 0 ), save.BestTotalTime, 3 );
		Assert.Equal( RaceCampaignSave.AwardType.None, save.Award );
	}

	[Fact]
	public void BonusObjectivesAreJudgedAtTheRacesEndIntoItsSave()
	{
		LoadRace();
		RaceEvent race;
		// Tour 0, race 0: the campaign's first race, with bonus objectives.
		RaceCampaignSave.RaceEventSaveData save = CampaignRace( 0, 0, out race );
		// The AI drives the player's car, as in a soak test
		PersistentState.Get().m_aiControlHumans = true;
		RaceStats stats = null;
		// Set once, when the race's final stats are ready; the test waits on it instead of on
		// completion.
		m_raceManager.OnFinalisedRaceStats += _stats => stats = _stats;
		StartRace( race, true, save );

		Assert.True( RunUntil( () => stats != null, 90.0f ) );
		RaceCampaignSave.VehicleRaceSummary summary = stats.SaveSummary;
		// Of the race's first two bonus objectives, only the first is met.
		Assert.Equal( new[] { true, false }, new[] { summary.GetBonusObjectiveCompleted( 0 ), summary.GetBonusObjectiveCompleted( 1 ) } );
		Assert.True( stats.m_bestLapTime <= 13.0f, "best lap " + stats.m_bestLapTime );
		Assert.True( stats.m_stats.NumGrapplesFired > 6, stats.m_stats.NumGrapplesFired + " grapples" );
	}
}
