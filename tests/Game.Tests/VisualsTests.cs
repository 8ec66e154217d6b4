// The camera, the car's trail, shadow, skid marks and rope, and the sounds and music: raced on
// the stage's track (example/Stage.Track.cs, Stage.Race.cs) where they need a car, else driven
// directly.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Example;
using Object = UnityEngine.Object;

public class VisualsTests : GameTest
{
	const string c_raceScene = "VisualsTestTrack";

	RaceManager m_raceManager;

	public VisualsTests()
	{
		Stage.Register();
	}

	// The track with the race's objects and the race control, as GameManager would leave them;
	// then the race with one AI car (and the given race control prefabs), started quickly
	PhysicsVehicle StartRace( bool _dynamicCamera, params string[] _raceControlPrefabs )
	{
		Settings.DynamicCamera = _dynamicCamera;
		Settings.DynamicCameraTrackAI = _dynamicCamera;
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
		} );
		EngineHost.LoadScene( c_raceScene );
		Frames( 2 );

		RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
		race.m_numLaps = 3;
		race.m_aiMask = 1;
		race.m_aiDifficulty = AIDifficulty.Hard;
		race.m_allAIsTheSame = true;
		race.m_noAIMistakes = true;
		race.m_raceControlPrefabs = Array.ConvertAll( _raceControlPrefabs, _path => (GameObject)Resources.Load( _path ) );
		m_raceManager.BroadcastMessage( "Event_ConfigureForHumanPlayers", 0 );
		m_raceManager.PrepareRace( race, null, true );
		m_raceManager.RaceEvent_StartRace( true );
		Frames( 2 );
		return (PhysicsVehicle)m_raceManager.GetVehicle( 0 );
	}

	public override void Dispose()
	{
		Settings.DynamicCameraTrackAI = false;
		base.Dispose();
	}

	// The countdown of a quick start is over and the car is on its way east along the south
	// straight (example/Stage.Track.cs), the finish line behind it
	const float c_launchedOnTheStraight = 5.0f;

	static Vector3[] Vertices( Component _meshOwner )
	{
		return _meshOwner.GetComponent<MeshFilter>().sharedMesh.vertices;
	}

	static Vector3 Centre( Vector3[] _vertices, int _first, int _count )
	{
		Vector3 sum = Vector3.zero;
		for ( int i = _first; i < _first + _count; ++i )
		{
			sum += _vertices[i];
		}
		return sum / _count;
	}

	static float DistanceXZ( Vector3 _a, Vector3 _b )
	{
		return new Vector2( _a.x - _b.x, _a.z - _b.z ).magnitude;
	}

	static AudioBank Bank( float _volume, params string[] _clips )
	{
		AudioBank bank = ScriptableObject.CreateInstance<AudioBank>();
		bank.m_clips = Array.ConvertAll( _clips, _name => AudioClip.Create( _name, 44100, 1, 44100, true, false ) );
		bank.m_volume = _volume;
		return bank;
	}

	// ---- Camera ----

	[Fact]
	public void CameraMovesTowardARacerThatMoves()
	{
		PhysicsVehicle car = StartRace( true );
		DynamicCamera camera = DynamicCamera.Get;
		Assert.Same( camera.camera, MainCamera.Get );
		Run( 3.5f );
		Vector3 cameraFrom = camera.transform.position;
		Vector3 carFrom = car.Position;

		Run( 2.0f );

		Vector3 carMove = car.Position - carFrom;
		Vector3 cameraMove = camera.transform.position - cameraFrom;
		Assert.True( carMove.magnitude > 20.0f );
		Assert.True( Vector3.Dot( new Vector3( cameraMove.x, 0.0f, cameraMove.z ), carMove ) > 0.0f, "camera moved " + cameraMove + " as the car moved " + carMove );
	}

	[Fact]
	public void MainCameraIsTheLastToWakeUntilDestroyed()
	{
		GameObject sceneCamera = new GameObject( "SceneCamera" );
		sceneCamera.AddComponent<Camera>();
		sceneCamera.AddComponent<MainCamera>();
		GameObject raceCamera = new GameObject( "RaceCamera" );
		raceCamera.AddComponent<Camera>();
		raceCamera.AddComponent<MainCamera>();
		Object.Destroy( sceneCamera );
		Frames( 1 );
		Assert.Same( raceCamera.transform, MainCamera.Transform );

		Object.Destroy( raceCamera );
		Frames( 1 );
		Assert.Null( MainCamera.Get );
	}

	// ---- Trail, shadow, skid marks ----

	[Fact]
	public void TrailHeadFollowsItsCar()
	{
		PhysicsVehicle car = StartRace( false );
		Run( c_launchedOnTheStraight );

		TrailMesh trail = Object.FindObjectsOfType<TrailMesh>().Single( t => t.renderer.sharedMaterial.name == "TrailGrapple" );
		Transform visuals = car.Visuals.transform;
		Vector3 expected = visuals.position + visuals.forward * -1.5f + Vector3.up * 0.1f;
		Vector3[] vertices = Vertices( trail );
		Assert.True( ( Centre( vertices, 0, 2 ) - expected ).magnitude < 0.01f, "head " + Centre( vertices, 0, 2 ) + " car " + expected );
		// The older points lie back along the way the car came.
		Assert.True( DistanceXZ( Centre( vertices, vertices.Length - 2, 2 ), expected ) > 5.0f );
	}

	[Fact]
	public void TrailPointsAreLaidASegmentApartBehindItsHead()
	{
		TrailMesh trail = TrailMesh.Create( Vector3.zero, new Rect( 0.0f, 0.0f, 1.0f, 1.0f ), Color.red, 8 );
		Vector3 halfWidth = new Vector3( 1.0f, 0.0f, 0.0f );
		Vector3 head = Vector3.zero;
		for ( int i = 1; i <= 10; ++i )
		{
			head = new Vector3( 0.0f, 0.0f, i * 0.75f );
			trail.UpdateHeadSpatial( null, head, halfWidth, Color.red, 1.0f );
			EngineHost.Step();
		}

		Vector3[] vertices = Vertices( trail );
		Assert.Equal( head - halfWidth, vertices[0] );
		Assert.Equal( head + halfWidth, vertices[1] );
		// A point is laid each metre; the head stands in for the newest (7 m), so the pair behind
		// it is at 6 m and the last of the eight still at the start.
		Assert.Equal( 6.0f, Centre( vertices, 2, 2 ).z, 3 );
		Assert.Equal( 0.0f, Centre( vertices, 14, 2 ).z, 3 );
	}

	[Fact]
	public void TrailStaysShownWhileOnlyItsTailIsInView()
	{
		StartRace( true );
		DynamicCamera camera = DynamicCamera.Get;
		Vector3 below = camera.transform.position;
		below.y = 0.0f;
		Vector3 far = below + new Vector3( 0.0f, 0.0f, 20000.0f );
		Assert.True( camera.IsSphereInClipFrustum( below, 1.0f ) );
		Assert.False( camera.IsSphereInClipFrustum( far, 1.0f ) );

		TrailMesh trail = TrailMesh.Create( below, new Rect( 0.0f, 0.0f, 1.0f, 1.0f ), Color.white, 16 );
		trail.Set( far, below, 1.0f, Color.white );
		trail.UpdateHeadSpatial( camera, far, Vector3.right, Color.white, 1.0f );

		Assert.True( trail.gameObject.active );
	}

	[Fact]
	public void CarsShadowQuadLiesUnderIt()
	{
		PhysicsVehicle car = StartRace( false );
		Run( c_launchedOnTheStraight );

		Vector3[] quad = Vertices( Object.FindObjectOfType<ShadowManager>() ).Take( 4 ).ToArray();
		Vector3 centre = Centre( quad, 0, 4 );
		Assert.True( DistanceXZ( centre, car.Position ) < Shadow.s_casterHalfWidth * 2.0f, "shadow " + centre + " car " + car.Position );
		Assert.True( centre.y < car.Position.y && centre.y > car.TrackPoint.y - 0.5f );
		Assert.True( ( quad[1] - quad[0] ).magnitude > 1.0f && ( quad[2] - quad[0] ).magnitude > 1.0f );
	}

	[Fact]
	public void ShadowOffTheTrackDropsStraightUnderItsObject()
	{
		new GameObject( "RenderSettings" ).AddComponent<RenderSettings>();
		GameObject box = new GameObject( "Box" );
		box.transform.position = new Vector3( 10.0f, 2.0f, 20.0f );
		Shadow shadow = box.AddComponent<Shadow>();
		Frames( 1 );

		shadow.SetTrackData( null, 0.0f, null, 0 );
		Frames( 1 );

		Vector3[] quad = Vertices( Object.FindObjectOfType<ShadowManager>() ).Take( 4 ).ToArray();
		foreach ( Vector3 corner in quad )
		{
			Assert.Equal( 2.0f, corner.y, 3 );
		}
		Assert.True( DistanceXZ( Centre( quad, 0, 4 ), box.transform.position ) < Shadow.s_casterHalfWidth * 2.0f );
		Assert.True( ( quad[1] - quad[0] ).magnitude > 1.0f && ( quad[2] - quad[0] ).magnitude > 1.0f );
	}

	[Fact]
	public void SkidMarkBeginsOnAnOilSlickAndFades()
	{
		PhysicsVehicle car = StartRace( false );
		GameObject oil = new GameObject( "OilSlick" );
		oil.transform.position = new Vector3( 15.0f, 1.0f, -30.0f );
		BoxCollider box = oil.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3( 4.0f, 2.0f, 2.0f * Stage.c_trackHalfWidth );
		oil.AddComponent<OilSlick>().m_time = 1.5f;
		for ( float t = 0.0f; t < 10.0f && car.OilSlickTime <= 0.0f; t += EngineHost.FrameTime )
		{
			EngineHost.Step();
		}
		Run( 0.5f );
		SkidMark mark = Object.FindObjectsOfType<SkidMark>().Single( m => m.IsActive );
		Assert.True( DistanceXZ( Centre( Vertices( mark ), 0, 2 ), oil.transform.position ) < 3.0f );

		Run( 1.5f );
		Assert.False( mark.IsActive );
		float alpha = mark.GetComponent<MeshFilter>().sharedMesh.uv2.Max( c => c.y );
		Run( 5.0f );
		Assert.True( mark.GetComponent<MeshFilter>().sharedMesh.uv2.Max( c => c.y ) < alpha * 0.7f );
	}

	[Fact]
	public void SkidMarkGoesBackIntoThePoolOnceFaded()
	{
		SkidMarkManager manager = SkidMarkManager.Get();
		SkidMark mark = manager.GetFreeSkidMark();
		Assert.False( mark.IsActive );
		Vector3 halfWidth = new Vector3( 0.4f, 0.0f, 0.0f );
		Color black = new Color( 0.0f, 0.0f, 0.0f, 0.8f );
		mark.Begin( Vector3.zero, halfWidth, black );
		for ( int i = 1; i <= 5; ++i )
		{
			Assert.False( mark.NextPoint( new Vector3( 0.0f, 0.0f, i * 1.0f ), halfWidth, 1.0f, black ) );
		}
		Frames( 1 );
		Assert.Equal( 5.0f, Centre( Vertices( mark ), 10, 2 ).z, 3 );

		mark.End( 10.0f );
		Run( 5.0f );
		Assert.InRange( mark.GetComponent<MeshFilter>().sharedMesh.uv2[0].y, 0.3f, 0.5f );
		Assert.NotSame( mark, manager.GetFreeSkidMark() );

		Run( 6.0f );
		Assert.False( mark.gameObject.active );
		SkidMark[] free = Enumerable.Range( 0, 15 ).Select( _i => manager.GetFreeSkidMark() ).ToArray();
		Assert.Contains( mark, free );
		Assert.Null( manager.GetFreeSkidMark() );
	}

	[Fact]
	public void CarKnowsWhenItIsInView()
	{
		PhysicsVehicle car = StartRace( false );
		Frames( 2 );
		Assert.True( car.Visuals.IsVisible );
	}

	[Fact]
	public void RopeRunsFromTheGunToTheGrapplePointRim()
	{
		LineMesh line = LineMesh.Create( Vector3.zero, new Rect( 0.0f, 0.0f, 1.0f, 1.0f ), Color.white, 16 );
		Rope rope = new Rope( 16 );
		Vector3 gun = new Vector3( 0.0f, 1.0f, 0.0f );
		Vector3 point = new Vector3( 20.0f, 3.0f, 0.0f );
		rope.Init( gun, new Vector3( 0.0f, 0.0f, 10.0f ), point - new Vector3( 1.0f, 0.0f, 0.0f ) );
		for ( int i = 0; i < 20; ++i )
		{
			rope.Update( 60.0f, gun, ref point, 1.0f );
		}
		rope.AddToLineMesh( line, 1.0f, gun.y, point.y, 1.0f, true, gun, Color.white );
		Frames( 1 );

		Vector3[] vertices = Vertices( line );
		Assert.Equal( gun, Centre( vertices, 0, 2 ) );
		Vector3 end = Centre( vertices, 30, 2 );
		Assert.Equal( 19.0f, end.x, 2 );
		Assert.Equal( 3.0f, end.y, 2 );
		Assert.Equal( 0.0f, end.z, 2 );
		Assert.Equal( 0.0f, Centre( vertices, 14, 2 ).z, 1 );
	}

	// ---- Sound and music ----

	[Fact]
	public void SoundBankPlaysOneOfItsClipsAtTheVolumeScaleGiven()
	{
		AudioBank bank = Bank( 0.8f, "A", "B" );
		GameObject car = new GameObject( "Car" );
		AudioPlayer player = car.AddComponent<AudioPlayer>();

		player.PlayRandomClip( bank, 0.3f );
		player.PlayRandomClip( bank, 1.0f, 0.5f );

		AudioSource[] playing = car.GetComponents<AudioSource>().Where( s => s.isPlaying ).ToArray();
		Assert.Equal( 2, playing.Length );
		Assert.Contains( playing[0].clip, bank.m_clips );
		Assert.Equal( 0.24f, playing[0].volume, 3 );
		Assert.Equal( 0.8f, playing[1].volume, 3 );
		Assert.Equal( 0.5f, playing[1].pitch, 3 );

		// Played out, a source takes the next sound.
		Run( 1.5f );
		player.PlayRandomClip( bank, 1.0f );
		Assert.Equal( 2, car.GetComponents<AudioSource>().Length );
	}

	[Fact]
	public void GUISoundsTakeTheSoundVolumeAndBypassTheMutedListener()
	{
		AudioBank bank = Bank( 1.0f, "Click" );
		AudioPlayer player = new GameObject( "Button" ).AddComponent<AudioPlayer>();
		float soundVolume = Settings.SoundVolume;
		try
		{
			Settings.SoundVolume = 0.5f;
			AudioListener.volume = 0.0f;
			player.PlayRandomGUIClip( bank, 0.8f, 1.0f );
			AudioSource source = player.GetComponents<AudioSource>().Single( s => s.isPlaying );
			Assert.Equal( 0.4f, source.volume, 3 );
			Assert.True( source.ignoreListenerVolume );
		}
		finally
		{
			Settings.SoundVolume = soundVolume;
		}
	}

	[Fact]
	public void SoundBankPlaysOnTheSourceItIsGiven()
	{
		AudioBank bank = Bank( 0.6f, "Locked" );
		AudioSource source = new GameObject( "Plate" ).AddComponent<AudioSource>();

		bank.PlayRandomClip( source );

		Assert.True( source.isPlaying );
		Assert.Same( bank.m_clips[0], source.clip );
		Assert.Equal( 0.6f, source.volume, 3 );
	}

	[Fact]
	public void MenuPlaylistPlaysWhenTheTitleOpens()
	{
		GameObject raceControl = Resources.Load( Stage.c_raceControlPrefab ) as GameObject;
		if ( raceControl == null )
		{
			// The flow part's race control is not on the stage yet: a plain one, with the music.
			raceControl = EngineHost.NewPrefab( Stage.c_raceControlPrefab );
			raceControl.tag = "RaceControl";
			raceControl.AddComponent<PersistBetweenScenes>();
			raceControl.AddComponent<RaceManager>().m_touchInputManager = raceControl.AddComponent<TouchInputManager>();
			GameManager gameManager = raceControl.AddComponent<GameManager>();
			gameManager.m_loadScreenPrefab = EngineHost.NewPrefab( "Prefabs/TestLoadScreen" );
			gameManager.m_loadScreenPrefab.AddComponent<LoadscreenManager>();
			gameManager.m_musicPlayerPrefab = Stage.MusicPlayerPrefab;
			gameManager.m_menuPlaylist = Stage.MenuPlaylist;
		}
		Playlist menu = raceControl.GetComponent<GameManager>().m_menuPlaylist;

		EngineHost.LoadScene( "TitleScreen" );
		Run( 1.0f );

		AudioSource music = GameObject.Find( "__MusicPlayer" ).GetComponent<AudioSource>();
		Assert.True( music.isPlaying );
		Assert.Same( menu.m_tracks[0], music.clip );
	}

	[Fact]
	public void MusicPlayerPlaysThePlaylistItIsSentAndBreaksOffForTheFanfare()
	{
		GameObject music = (GameObject)Object.Instantiate( Stage.MusicPlayerPrefab );
		Playlist menu = Stage.MenuPlaylist;

		music.BroadcastMessage( "TransitionToPlaylist", menu );
		Frames( 1 );

		Assert.Same( music, GameObject.Find( "__MusicPlayer" ) );
		AudioSource source = music.GetComponent<AudioSource>();
		Assert.True( source.isPlaying );
		Assert.Same( menu.m_tracks[0], source.clip );
		Assert.Equal( Settings.MusicVolume, source.volume, 3 );

		Assert.True( music.GetComponent<MusicPlayer>().PlayFanfare() );
		Assert.Same( music.GetComponent<MusicPlayer>().m_fanfare, source.clip );

		music.BroadcastMessage( "TransitionToPlaylist", menu );
		Run( 2.0f );
		Assert.Same( menu.m_tracks[0], source.clip );
		Assert.True( source.isPlaying );
	}
}
