// The race part of the stage: the cars (Prefabs/Vehicles/Default, the ghost Prefabs/Vehicles/Ghost)
// and their visuals, one per colour (Prefabs/VehicleVisualsA..D, with their sounds and the
// headlight Prefabs/Headlight they show at night); the dynamic camera a race
// switches to (Prefabs/DynamicCamera, for RaceManager.DynamicCamera), which carries the countdown
// board; the objectives' race-control prefabs, for a race's m_raceControlPrefabs
// (Prefabs/RaceControl/TimeTrial, Overtake, Pickups, Survival, Tutorial, Hazards), with the popups
// and prefabs they load; and AddRaceObjects, which puts on a track scene what a race needs beyond
// the track: the grid, the fanfare and the finish burst on the finish line, a main camera with the
// countdown board, the playable area, the skid sound and the render settings with their particle
// prefabs (the track scene Track01 is registered again here with them). Places are on the small
// track of Stage.Track.cs.
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		public const string c_vehiclePrefab = "Prefabs/Vehicles/Default";
		public const string c_dynamicCameraPrefab = "Prefabs/DynamicCamera";
		public const string c_timeTrialPrefab = "Prefabs/RaceControl/TimeTrial";
		public const string c_overtakePrefab = "Prefabs/RaceControl/Overtake";
		public const string c_pickupsPrefab = "Prefabs/RaceControl/Pickups";
		public const string c_survivalPrefab = "Prefabs/RaceControl/Survival";
		public const string c_tutorialPrefab = "Prefabs/RaceControl/Tutorial";
		public const string c_hazardsPrefab = "Prefabs/RaceControl/Hazards";

		static readonly Quaternion s_east = Quaternion.LookRotation( Vector3.right );
		static readonly Quaternion s_west = Quaternion.LookRotation( -Vector3.right );

		static partial void RegisterRace()
		{
			// The race's track scene: the track with what a race needs on it
			EngineHost.RegisterScene( c_trackScene, () =>
			{
				BuildTrack();
				AddRaceObjects();
			} );

			GameObject particles = ParticlesPrefab( "Prefabs/Particles/Vehicle" );
			GameObject explosion = EngineHost.NewPrefab( "Prefabs/Particles/Explosion" );
			explosion.AddComponent<ParticleSystem>();
			Material body = new Material( Shader.Find( "Diffuse" ) );
			GameObject headlight = EngineHost.NewPrefab( "Prefabs/Headlight" );
			Light beam = headlight.AddComponent<Light>();
			beam.type = LightType.Spot;
			headlight.AddComponent<StaticLightFlare>();

			for ( int i = 0; i < VehicleFactory.c_visualsPrefabPaths.Length; ++i )
			{
				VehicleVisuals visuals = EngineHost.NewPrefab( VehicleFactory.c_visualsPrefabPaths[i] ).AddComponent<VehicleVisuals>();
				visuals.m_collisionPrefab = visuals.m_sparksPrefab = visuals.m_launchSteamPrefab = visuals.m_snowBlastPrefab = particles;
				visuals.m_miniRewardSparksPrefab = visuals.m_miniRewardSparksReversedPrefab = particles;
				visuals.m_explosionPrefab = explosion;
				visuals.m_headlightPrefab = headlight;
				visuals.m_grappleBank = SoundBank( "Grapple" );
				visuals.m_crashBank = SoundBank( "Crash" );
				visuals.m_recoilBank = SoundBank( "Recoil" );
				visuals.m_wallCrashBank = SoundBank( "WallCrash" );
				visuals.m_miniRewardAcquiredBank = SoundBank( "MiniRewardAcquired" );
				visuals.m_miniRewardReleasedBank = SoundBank( "MiniRewardReleased" );
				visuals.m_boostBank = SoundBank( "Boost" );
				using ( EngineHost.CreatingAssets() )
				{
					GameObject model = Part( "Body", visuals.gameObject, Vector3.zero );
					model.AddComponent<MeshFilter>().sharedMesh = new Mesh();
					model.AddComponent<MeshRenderer>().sharedMaterial = body;
					model.AddComponent<VisibilityForwarder>();
				}
			}

			Car( EngineHost.NewPrefab( c_vehiclePrefab ) );
			EngineHost.NewPrefab( "Prefabs/Vehicles/Ghost" ).AddComponent<GhostVehicle>().m_material = new Material( Shader.Find( "Ghost" ) );

			GameObject camera = EngineHost.NewPrefab( c_dynamicCameraPrefab );
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<DynamicCamera>();
			using ( EngineHost.CreatingAssets() )
			{
				AddTickerboard( camera );
			}

			foreach ( string popup in new[] { "TutorialHintPopup", "OvertakePopup", "PickupPopup" } )
			{
				GameObject prefab = EngineHost.NewPrefab( "Prefabs/Popups/" + popup );
				prefab.AddComponent<SpriteText>();
				prefab.AddComponent<PositionPopup>();
			}
			GameObject collected = EngineHost.NewPrefab( "Prefabs/PickupCollected" );
			using ( EngineHost.CreatingAssets() )
			{
				Part( "Sparkles", collected, Vector3.zero ).AddComponent<ParticleEmitter>();
			}

			EngineHost.NewPrefab( c_timeTrialPrefab ).AddComponent<TimeTrialManager>();
			RegisterOvertake();
			RegisterPickups();
			RegisterSurvival();
			RegisterTutorial();
			RegisterHazards( particles );
		}

		// Puts on the track scene being built what a race needs beyond the track; the track scene's
		// builder calls it once the track and its finish line are built
		public static void AddRaceObjects()
		{
			// Without a race control the line spawns and launches its own racers, watched by the
			// dynamic camera
			FinishLine finish = GameObject.Find( "FinishLine" ).GetComponent<FinishLine>();
			finish.DynamicCamera = (GameObject)Resources.Load( c_dynamicCameraPrefab );
			finish.gameObject.AddComponent<StartGrid>();
			finish.gameObject.AddComponent<StartFanfare>().m_fanfare = Sound( "StartFanfare" );

			// The burst over the line when the race is won, in the winner's colour
			ParticleSystem burst = Part( "FinishBurst", finish.gameObject, finish.transform.position + Vector3.up * 3.0f ).AddComponent<ParticleSystem>();
			burst.playOnAwake = false;
			burst.gameObject.AddComponent<FinishParticleSystem>();

			GameObject camera = new GameObject( "Main Camera" );
			camera.tag = "MainCamera";
			camera.transform.position = new Vector3( 0.0f, 120.0f, -60.0f );
			camera.transform.rotation = Quaternion.Euler( 60.0f, 0.0f, 0.0f );
			camera.AddComponent<Camera>();
			camera.AddComponent<MainCamera>();
			AddTickerboard( camera );

			GameObject area = new GameObject( "PlayableArea" );
			area.tag = "PlayableArea";
			area.transform.localScale = new Vector3( 120.0f, 1.0f, 100.0f );
			area.AddComponent<PlayableArea>();

			new GameObject( "SkidMixer" ).AddComponent<SkidMixer>().m_skidClip = Sound( "Skid" );
			NewRenderSettings();
		}

		// The track's render settings, with the emitters for the sparks at the grapple posts, the
		// snow thrown up off the track and the mini rewards
		public static RenderSettings NewRenderSettings()
		{
			RenderSettings settings = new GameObject( "RenderSettings" ).AddComponent<RenderSettings>();
			settings.m_vehicleShadowColour = new Color( 0.3f, 0.35f, 0.45f, 1.0f );
			settings.m_sparkPrefab = (GameObject)Resources.Load( c_sparkPrefab );
			settings.m_trackSnowPrefab = (GameObject)Resources.Load( c_trackSnowPrefab );
			settings.m_miniRewardPrefab = (GameObject)Resources.Load( c_miniRewardPrefab );
			return settings;
		}

		// The traffic lights RaceManager counts down on, under the camera
		static void AddTickerboard( GameObject _camera )
		{
			Tickerboard board = Part( "Tickerboard", _camera, new Vector3( 0.0f, 0.0f, 5.0f ) ).AddComponent<Tickerboard>();
			board.m_panel = board.gameObject.AddComponent<UIBistateInteractivePanel>();
			board.m_trafficLights = Part( "TrafficLights", board.gameObject, Vector3.zero ).AddComponent<PackedSprite>();
			board.m_trafficLights.animations = new[] { new UVAnimation { name = "Red" }, new UVAnimation { name = "Amber" }, new UVAnimation { name = "Green" } };
			board.m_countdownAudio = Sound( "Countdown" );
			board.m_startRaceAudio = Sound( "StartRace" );
		}

		// A driven car's body: the rigidbody and box the triggers and the other cars meet
		static PhysicsVehicle Car( GameObject _car )
		{
			_car.layer = LayerMask.NameToLayer( "Vehicle" );
			_car.AddComponent<Rigidbody>();
			_car.AddComponent<BoxCollider>().size = new Vector3( 1.6f, 1.0f, 3.0f );
			return _car.AddComponent<PhysicsVehicle>();
		}

		// Two slower AI cars to pass, one up the south straight and one on the north straight
		static void RegisterOvertake()
		{
			GameObject manager = EngineHost.NewPrefab( c_overtakePrefab );
			manager.AddComponent<OvertakeManager>();
			using ( EngineHost.CreatingAssets() )
			{
				Vector3[] places = { new Vector3( 25.0f, PhysicsVehicle.c_rideHeight, -30.0f ), new Vector3( -10.0f, PhysicsVehicle.c_rideHeight, 30.0f ) };
				for ( int i = 0; i < places.Length; ++i )
				{
					GameObject car = Part( "OvertakeCar" + i, manager, places[i] );
					car.transform.rotation = ( places[i].z < 0.0f ) ? s_east : s_west;
					Car( car );
					car.AddComponent<VehicleAIController>().m_difficulty = AIDifficulty.Easy;
					car.AddComponent<OvertakeVehicle>();
				}
			}
		}

		// Cogs to collect, each a trigger across the track
		static void RegisterPickups()
		{
			GameObject manager = EngineHost.NewPrefab( c_pickupsPrefab );
			manager.AddComponent<PickupManager>();
			GameObject cog = EngineHost.NewPrefab( "Prefabs/Pickups/Cog" );
			cog.AddComponent<MeshRenderer>();
			using ( EngineHost.CreatingAssets() )
			{
				Vector3[] places = { new Vector3( 20.0f, 1.0f, -30.0f ), new Vector3( 0.0f, 1.0f, 30.0f ), new Vector3( -20.0f, 1.0f, -30.0f ) };
				for ( int i = 0; i < places.Length; ++i )
				{
					GameObject pickupGO = Part( "Cog" + i, manager, places[i] );
					SphereCollider trigger = pickupGO.AddComponent<SphereCollider>();
					trigger.isTrigger = true;
					trigger.radius = c_trackHalfWidth;
					Part( "Visuals", pickupGO, places[i] );
					Pickup pickup = pickupGO.AddComponent<Pickup>();
					pickup.m_visualsPrefab = cog;
					pickup.m_audioBank = SoundBank( "Pickup" );
				}
			}
		}

		// The pursuer, waiting on the track behind the grid
		static void RegisterSurvival()
		{
			GameObject manager = EngineHost.NewPrefab( c_survivalPrefab );
			manager.AddComponent<FleeManager>();
			using ( EngineHost.CreatingAssets() )
			{
				GameObject pursuer = Part( "Pursuer", manager, new Vector3( -25.0f, 0.0f, -30.0f ) );
				pursuer.transform.rotation = s_east;
				Rigidbody body = pursuer.AddComponent<Rigidbody>();
				body.isKinematic = true;
				body.useGravity = false;
				BoxCollider jaws = pursuer.AddComponent<BoxCollider>();
				jaws.isTrigger = true;
				jaws.size = new Vector3( 2.0f * c_trackHalfWidth, 3.0f, 4.0f );
				// It closes in below the cars' top speed and catches up above it: a car driven well
				// stays ahead of it, one left to scrape round the corners' walls does not
				FleePursuer chaser = pursuer.AddComponent<FleePursuer>();
				chaser.m_coolDownSpeed = 19.0f;
				chaser.m_catchupSpeed = 26.0f;

				// What the chase looks and sounds like: the exhaust it starts on the go, the
				// animation it stops on the catch, the burst where it catches a car
				GameObject visualsGO = Part( "PursuerVisuals", pursuer, pursuer.transform.position );
				visualsGO.AddComponent<ParticleSystem>();
				visualsGO.AddComponent<Animation>();
				FleePursuerVisuals visuals = visualsGO.AddComponent<FleePursuerVisuals>();
				visuals.m_catchParticlePrefab = (GameObject)Resources.Load( "Prefabs/Particles/Explosion" );
				visuals.m_enginePitchScale = 1.0f;
				visuals.m_catchAudioBank = SoundBank( "Catch" );
				visuals.m_catchPersonalAudioBank = SoundBank( "CatchPersonal" );
			}
		}

		// The two corners the grapple tutorial watches: where to hold on, and where to let go
		static void RegisterTutorial()
		{
			GameObject tutorialGO = EngineHost.NewPrefab( c_tutorialPrefab );
			RaceTutorial tutorial = tutorialGO.AddComponent<RaceTutorial>();
			using ( EngineHost.CreatingAssets() )
			{
				tutorial.m_grappleIndicators = new[] { Part( "GrappleIndicator", tutorialGO, Vector3.zero ).AddComponent<PackedSprite>() };
				tutorial.m_grappleIndicators[0].Hide( true );
				tutorial.m_targets = new[] { Part( "Target0", tutorialGO, new Vector3( 40.0f, 0.0f, 20.0f ) ).transform, Part( "Target1", tutorialGO, new Vector3( -40.0f, 0.0f, -20.0f ) ).transform };
				TutorialZone( tutorialGO, 0, TutorialTrigger.GrappleZone.StartBegin, new Vector3( 20.0f, 1.0f, -30.0f ) );
				TutorialZone( tutorialGO, 0, TutorialTrigger.GrappleZone.StartEnd, new Vector3( 30.0f, 1.0f, -30.0f ) );
				TutorialZone( tutorialGO, 0, TutorialTrigger.GrappleZone.FinishBegin, new Vector3( 40.0f, 1.0f, -15.0f ) );
				TutorialZone( tutorialGO, 0, TutorialTrigger.GrappleZone.FinishEnd, new Vector3( 40.0f, 1.0f, 0.0f ) );
				TutorialZone( tutorialGO, 1, TutorialTrigger.GrappleZone.StartBegin, new Vector3( -20.0f, 1.0f, 30.0f ) );
				TutorialZone( tutorialGO, 1, TutorialTrigger.GrappleZone.StartEnd, new Vector3( -30.0f, 1.0f, 30.0f ) );
				TutorialZone( tutorialGO, 1, TutorialTrigger.GrappleZone.FinishBegin, new Vector3( -40.0f, 1.0f, 15.0f ) );
				TutorialZone( tutorialGO, 1, TutorialTrigger.GrappleZone.FinishEnd, new Vector3( -40.0f, 1.0f, 0.0f ) );
			}
		}

		static void TutorialZone( GameObject _tutorial, int _id, TutorialTrigger.GrappleZone _zone, Vector3 _position )
		{
			GameObject zoneGO = Part( "Zone" + _id + _zone, _tutorial, _position );
			BoxCollider box = zoneGO.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3( 2.0f * c_trackHalfWidth, 3.0f, 2.0f * c_trackHalfWidth );
			TutorialTrigger trigger = zoneGO.AddComponent<TutorialTrigger>();
			trigger.m_triggerID = _id;
			trigger.m_zone = _zone;
		}

		// An oil slick and a breakable obstacle on the north straight, a power box after the line
		static void RegisterHazards( GameObject _particles )
		{
			GameObject hazards = EngineHost.NewPrefab( c_hazardsPrefab );
			GameObject intact = EngineHost.NewPrefab( "Prefabs/Obstacles/Crate" );
			GameObject broken = EngineHost.NewPrefab( "Prefabs/Obstacles/CrateBroken" );
			GameObject burst = EngineHost.NewPrefab( "Prefabs/Obstacles/CrateBurst" );
			burst.AddComponent<ParticleSystem>();
			using ( EngineHost.CreatingAssets() )
			{
				GameObject oil = Part( "OilSlick", hazards, new Vector3( 0.0f, 1.0f, 30.0f ) );
				Trigger( oil, new Vector3( 4.0f, 2.0f, 2.0f * c_trackHalfWidth ) );
				OilSlick slick = oil.AddComponent<OilSlick>();
				slick.m_time = 1.5f;
				slick.m_audioBank = SoundBank( "OilSlick" );

				GameObject box = Part( "PowerBox", hazards, new Vector3( 15.0f, 1.0f, -30.0f ) );
				box.transform.rotation = s_east;
				Trigger( box, new Vector3( 2.0f * c_trackHalfWidth, 2.0f, 4.0f ) );
				box.AddComponent<PowerBox>().m_audioBank = SoundBank( "PowerBox" );

				GameObject crate = Part( "Obstacle", hazards, new Vector3( -20.0f, 1.0f, 30.0f ) );
				Trigger( crate, new Vector3( 2.0f, 2.0f, 2.0f * c_trackHalfWidth ) );
				TrackObstacle obstacle = crate.AddComponent<TrackObstacle>();
				obstacle.m_intactVisualsPrefab = intact;
				obstacle.m_destroyedVisualsPrefab = broken;
				obstacle.m_transitionEffectPrefab = burst;
				obstacle.m_audioBank = SoundBank( "ObstacleHit" );
				obstacle.m_whenDestroyedAudioBank = SoundBank( "ObstacleDestroyed" );
			}
		}

		static void Trigger( GameObject _go, Vector3 _size )
		{
			BoxCollider box = _go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = _size;
		}

		// The shared emitter the vehicle visuals burst their debris, sparks and steam through
		static GameObject ParticlesPrefab( string _path )
		{
			GameObject prefab = EngineHost.NewPrefab( _path );
			prefab.AddComponent<ParticleEmitter>();
			prefab.AddComponent<ParticleSys>();
			return prefab;
		}

		// A child at a world place; under a prefab while assets are being created
		static GameObject Part( string _name, GameObject _parent, Vector3 _position )
		{
			GameObject part = new GameObject( _name );
			part.transform.parent = _parent.transform;
			part.transform.position = _position;
			return part;
		}
	}
}
