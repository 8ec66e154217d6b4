using System.Linq;
using UnityEngine;
using Xunit;

public class VisualsTests : GameTest
{
	// A racer as the camera sees it (the game's Vehicle is not in the build yet).
	class Racer : DynamicCamera.Vehicle
	{
		public Vector3 Position { get; set; }
		public float TrackForwardSpeed { get; set; }
		public TrackSpline CurrentTrackSpline { get; set; }
		public TrackHub CurrentTrackHub { get { return null; } }
		public float CurrentT { get; set; }
	}

	// A straight piece of track along +z from the origin.
	static TrackSpline StraightTrack( float _length )
	{
		TrackNode start = new TrackNode();
		TrackNode end = new TrackNode();
		start.width = end.width = 10.0f;
		end.position = new Vector3( 0.0f, 0.0f, _length );
		start.tangentScale = end.tangentScale = _length;
		TrackSpline spline = new GameObject( "Spline" ).AddComponent<TrackSpline>();
		spline.m_nodes = new TrackNode[] { start, end };
		return spline;
	}

	static DynamicCamera RaceCamera()
	{
		GameObject area = new GameObject( "PlayableArea" );
		area.tag = "PlayableArea";
		area.transform.localScale = new Vector3( 400.0f, 1.0f, 400.0f );
		area.AddComponent<PlayableArea>();
		GameObject cameraGO = new GameObject( "Camera" );
		cameraGO.AddComponent<Camera>();
		return cameraGO.AddComponent<DynamicCamera>();
	}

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

	[Fact]
	public void CameraMovesTowardARacerThatMoves()
	{
		TrackSpline spline = StraightTrack( 400.0f );
		DynamicCamera camera = RaceCamera();
		Racer racer = new Racer { CurrentTrackSpline = spline, TrackForwardSpeed = 20.0f };
		camera.TrackObject( racer, true );
		Frames( 2 );
		float startZ = camera.transform.position.z;

		for ( float s = 0.0f; s < 150.0f; s += 20.0f * EngineHost.FrameTime )
		{
			racer.CurrentT = spline.ReParamStoT( s );
			racer.Position = new Vector3( 0.0f, 0.0f, s );
			EngineHost.Step();
		}

		Assert.True( camera.transform.position.z > startZ + 50.0f, "camera z " + camera.transform.position.z + " from " + startZ );
		Assert.Same( camera.camera, MainCamera.Get );
	}

	[Fact]
	public void MainCameraIsTheLastToWakeUntilDestroyed()
	{
		GameObject sceneCamera = new GameObject( "SceneCamera" );
		sceneCamera.AddComponent<Camera>();
		sceneCamera.AddComponent<MainCamera>();
		DynamicCamera raceCamera = RaceCamera();
		Object.Destroy( sceneCamera );
		Frames( 1 );
		Assert.Same( raceCamera.transform, MainCamera.Transform );

		Object.Destroy( raceCamera.gameObject );
		Frames( 1 );
		Assert.Null( MainCamera.Get );
	}

	[Fact]
	public void TrailHeadFollowsItsObjectAndItsPointsStayBehind()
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
		// One point a metre from the start, the last at 7 m just behind the head at 7.5 m.
		Assert.Equal( 7.0f, Centre( vertices, 2, 2 ).z, 3 );
		Assert.Equal( 1.0f, Centre( vertices, 14, 2 ).z, 3 );
		Assert.Equal( trail.Position, head );
	}

	[Fact]
	public void TrailStaysShownWhileOnlyItsTailIsInView()
	{
		TrackSpline spline = StraightTrack( 400.0f );
		DynamicCamera camera = RaceCamera();
		camera.TrackObject( new Racer { CurrentTrackSpline = spline }, true );
		Frames( 2 );
		Vector3 below = camera.transform.position;
		below.y = 0.0f;
		Assert.True( camera.IsSphereInClipFrustum( below, 1.0f ) );
		Assert.False( camera.IsSphereInClipFrustum( below + new Vector3( 0.0f, 0.0f, 2000.0f ), 1.0f ) );

		TrailMesh trail = TrailMesh.Create( below, new Rect( 0.0f, 0.0f, 1.0f, 1.0f ), Color.white, 16 );
		Vector3 head = below + new Vector3( 0.0f, 0.0f, 2000.0f );
		trail.Set( head, below, 1.0f, Color.white );
		trail.UpdateHeadSpatial( camera, head, Vector3.right, Color.white, 1.0f );

		Assert.True( trail.gameObject.active );
	}

	[Fact]
	public void ShadowQuadLiesUnderItsObject()
	{
		new GameObject( "RenderSettings" ).AddComponent<RenderSettings>();
		GameObject car = new GameObject( "Car" );
		car.transform.position = new Vector3( 10.0f, 2.0f, 20.0f );
		Shadow shadow = car.AddComponent<Shadow>();
		Frames( 1 );

		shadow.SetTrackData( null, 0.0f, null, 0 );
		Frames( 1 );

		Vector3[] quad = Vertices( Object.FindObjectOfType<ShadowManager>() ).Take( 4 ).ToArray();
		foreach ( Vector3 corner in quad )
		{
			Assert.Equal( 2.0f, corner.y, 3 );
		}
		Vector3 centre = Centre( quad, 0, 4 );
		Assert.True( new Vector2( centre.x - 10.0f, centre.z - 20.0f ).magnitude < Shadow.s_casterHalfWidth * 2.0f );
		Assert.True( ( quad[1] - quad[0] ).magnitude > 1.0f && ( quad[2] - quad[0] ).magnitude > 1.0f );
	}

	[Fact]
	public void ShadowOverATrackLiesOnTheTrack()
	{
		new GameObject( "RenderSettings" ).AddComponent<RenderSettings>();
		TrackSpline spline = StraightTrack( 100.0f );
		GameObject car = new GameObject( "Car" );
		car.transform.position = new Vector3( 0.0f, 3.0f, 50.0f );
		Shadow shadow = car.AddComponent<Shadow>();
		Frames( 1 );

		shadow.SetTrackData( spline, spline.ReParamStoT( 50.0f ), null, 0 );
		Frames( 1 );

		Vector3[] quad = Vertices( Object.FindObjectOfType<ShadowManager>() ).Take( 4 ).ToArray();
		foreach ( Vector3 corner in quad )
		{
			Assert.Equal( 0.1f, corner.y, 2 );
		}
	}

	[Fact]
	public void SkidMarkBeginsThenFadesBackIntoThePool()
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
		Assert.True( mark.IsActive );
		Vector3[] vertices = Vertices( mark );
		Assert.Equal( 5.0f, Centre( vertices, 10, 2 ).z, 3 );
		Assert.Equal( 0.8f, mark.GetComponent<MeshFilter>().sharedMesh.uv2[0].y, 3 );

		mark.End( 10.0f );
		Run( 5.0f );
		float alpha = mark.GetComponent<MeshFilter>().sharedMesh.uv2[0].y;
		Assert.InRange( alpha, 0.3f, 0.5f );
		Assert.NotSame( mark, manager.GetFreeSkidMark() );

		Run( 6.0f );
		Assert.False( mark.gameObject.active );
		SkidMark[] free = Enumerable.Range( 0, 16 ).Select( i => manager.GetFreeSkidMark() ).ToArray();
		Assert.Contains( mark, free );
		Assert.Null( manager.GetFreeSkidMark() );
	}

	[Fact]
	public void SoundBankPlaysOneOfItsClipsAtTheVolumeScaleGiven()
	{
		AudioBank bank = new AudioBank();
		bank.m_clips = new AudioClip[] { AudioClip.Create( "A", 44100, 1, 44100, true, false ), AudioClip.Create( "B", 44100, 1, 44100, true, false ) };
		bank.m_volume = 0.8f;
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
		AudioBank bank = new AudioBank();
		bank.m_clips = new AudioClip[] { AudioClip.Create( "Click", 4410, 1, 44100, false, false ) };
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
		AudioBank bank = new AudioBank();
		bank.m_clips = new AudioClip[] { AudioClip.Create( "Locked", 44100, 1, 44100, false, false ) };
		bank.m_volume = 0.6f;
		AudioSource source = new GameObject( "Plate" ).AddComponent<AudioSource>();

		bank.PlayRandomClip( source );

		Assert.True( source.isPlaying );
		Assert.Same( bank.m_clips[0], source.clip );
		Assert.Equal( 0.6f, source.volume, 3 );
	}

	[Fact]
	public void MusicPlayerPlaysThePlaylistItIsSentAndBreaksOffForTheFanfare()
	{
		Example.Stage.Register();
		GameObject music = (GameObject)Object.Instantiate( Example.Stage.MusicPlayerPrefab );
		Playlist menu = Example.Stage.MenuPlaylist;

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
}
