// The camera, the car's trail, shadow, skid marks and rope, and the sounds and music: raced on
// the stage's track (example/Stage.Track.cs, Stage.Race.cs) where they need a car, else driven
// directly.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Example;
using Object = UnityEngine.Object;

public class VisualsTests : GameTest
{

	/// <summary>
	/// Set by StartRace; the tests read cars and race state through it afterwards.
	/// </summary>
	RaceManager m_raceManager;
	/// <summary>
	/// Masks with a set bit per car. The defaults race a single AI car and no human; tests change
	/// them before calling StartRace.
	/// </summary>
	int m_humanMask = 0;
	int m_aiMask = 1;
	/// <summary>
	/// Passed to LoadRaceScene so a test can add or change scene objects while the track loads,
	/// such as the finish burst or a spline's coarse lighting.
	/// </summary>
	Action m_extras;

	public VisualsTests()
	{
		// Registers the example stage's scenes and resources that the race and music tests load.
		Stage.Register();
	}

	// The track with the race's objects and the race control, as GameManager would leave them;
	// then the race with one AI car (and the given race control prefabs), started quickly
	PhysicsVehicle StartRace( bool _dynamicCamera, params string[] _raceControlPrefabs )
	{
		// The camera settings are written before the scene loads so the camera finds them as it
		// starts. Dispose turns the AI-tracking one back off, because Settings outlive the test.
		Settings.DynamicCamera = _dynamicCamera;
		Settings.DynamicCameraTrackAI = _dynamicCamera;
		m_raceManager = LoadRaceScene( true, m_extras );

		RaceEvent race = ScriptableObject.CreateInstance<RaceEvent>();
		race.m_numLaps = 3;
		race.m_humanMask = m_humanMask;
		race.m_aiMask = m_aiMask;
		// Hard AI with no mistakes keeps the car's line repeatable, so position checks at fixed
		// times hold from run to run.
		race.m_aiDifficulty = AIDifficulty.Hard;
		race.m_allAIsTheSame = true;
		race.m_noAIMistakes = true;
		race.m_raceControlPrefabs = Array.ConvertAll( _raceControlPrefabs, _path => (GameObject)Resources.Load( _path ) );
		// The components learn which cars are human before PrepareRace builds the race.
		m_raceManager.BroadcastMessage( "Event_ConfigureForHumanPlayers", m_humanMask );
		m_raceManager.PrepareRace( race, null, true );
		m_raceManager.RaceEvent_StartRace( true );
		Frames( 2 );
		// The cast throws if car 0 is not a PhysicsVehicle.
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
		// The average of _count consecutive vertices starting at _first. For example, (0, 2) gives
		// the middle of a ribbon's first vertex pair. Callers always pass a positive count.
		return sum / _count;
	}

	static float DistanceXZ( Vector3 _a, Vector3 _b )
	{
		// Ignores height, so the checks hold whatever the track's elevation.
		return new Vector2( _a.x - _b.x, _a.z - _b.z ).magnitude;
	}

	// The meshes drawn straight to a camera in the last frame's render pass (BypassRenderer), as
	// the engine stand-in keeps them
	static Mesh[] DrawnMeshes()
	{
		IList draws = (IList)typeof( Graphics ).GetField( "s_draws", BindingFlags.Static | BindingFlags.NonPublic ).GetValue( null );
		return draws.Cast<object>().Select( _draw => (Mesh)_draw.GetType().GetField( "m_mesh" ).GetValue( _draw ) ).ToArray();
	}

	static readonly Color s_blue = new Color( 0.0f, 0.0f, 1.0f );

	static float Component( Vector4 _vector, int _index )
	{
		// Picks x, y, z or w by index 0 to 3. The tests use it to read one colour's entry from a
		// shader global vector.
		return new[] { _vector.x, _vector.y, _vector.z, _vector.w }[_index];
	}

	static void AssertNear( Vector3 _expected, Vector3 _actual, float _tolerance )
	{
		Assert.True( ( _expected - _actual ).magnitude < _tolerance, "expected " + _expected + ", got " + _actual );
	}

	// ---- Camera ----

	[Fact]
	public void CameraMovesTowardARacerThatMoves()
	{
		PhysicsVehicle car = StartRace( true );
		DynamicCamera camera = DynamicCamera.Get;
		Assert.Same( camera.camera, MainCamera.Get );
		// 3.5 seconds covers the countdown and launch, so both start points are taken while the
		// car is moving.
		Run( 3.5f );
		Vector3 cameraFrom = camera.transform.position;
		Vector3 carFrom = car.Position;

		Run( 2.0f );

		Vector3 carMove = car.Position - carFrom;
		Vector3 cameraMove = camera.transform.position - cameraFrom;
		Assert.True( carMove.magnitude > 20.0f );
		// Only the camera's horizontal move is compared. A positive dot product means it went the
		// same way as the car, whatever its change in height.
		Assert.True( Vector3.Dot( new Vector3( cameraMove.x, 0.0f, cameraMove.z ), carMove ) > 0.0f, "camera moved " + cameraMove + " as the car moved " + carMove );
	}

	// ---- Trail, shadow, skid marks ----

	[Fact]
	public void TrailHeadFollowsItsCar()
	{
		PhysicsVehicle car = StartRace( false );
		Run( c_launchedOnTheStraight );

		// Single throws unless exactly one trail uses the TrailGrapple material.
		TrailMesh trail = Object.FindObjectsOfType<TrailMesh>().Single( t => t.renderer.sharedMaterial.name == "TrailGrapple" );
		Transform visuals = car.Visuals.transform;
		// The trail's head is expected 1.5 behind the car's visuals and 0.1 above them.
		Vector3 expected = visuals.position + visuals.forward * -1.5f + Vector3.up * 0.1f;
		Vector3[] vertices = Vertices( trail );
		Assert.True( ( Centre( vertices, 0, 2 ) - expected ).magnitude < 0.01f, "head " + Centre( vertices, 0, 2 ) + " car " + expected );
		// The older points lie back along the way the car came.
		Assert.True( DistanceXZ( Centre( vertices, vertices.Length - 2, 2 ), expected ) > 5.0f );
	}

	[Fact]
	public void TrailStaysShownWhileOnlyItsTailIsInView()
	{
		StartRace( true );
		DynamicCamera camera = DynamicCamera.Get;
		Vector3 below = camera.transform.position;
		below.y = 0.0f;
		// A point on the ground under the camera is in view; one 20000 further along z is not.
		Vector3 far = below + new Vector3( 0.0f, 0.0f, 20000.0f );
		Assert.True( camera.IsSphereInClipFrustum( below, 1.0f ) );
		Assert.False( camera.IsSphereInClipFrustum( far, 1.0f ) );

		TrailMesh trail = TrailMesh.Create( below, new Rect( 0.0f, 0.0f, 1.0f, 1.0f ), Color.white, 16 );
		trail.Set( far, below, 1.0f, Color.white );
		// The head is moved to the far point, so only the tail at the near point is in view, and
		// the trail must not hide itself.
		trail.UpdateHeadSpatial( camera, far, Vector3.right, Color.white, 1.0f );

		Assert.True( trail.gameObject.active );
	}

	// A line mesh's flipbook (the snow spray's) played again while it is in view keeps its rate
	[Fact]
	public void LineMeshAnimationPlayedAgainInViewKeepsItsFrameRate()
	{
		new GameObject( "Camera" ).AddComponent<Camera>();
		SimpleAtlas atlas = ScriptableObject.CreateInstance<SimpleAtlas>();
		atlas.m_framesY = 8;
		// One animation over frames 0 to 8 at ten frames a second, on a sheet of 8 rows.
		atlas.m_animations = new[] { new SimpleAtlas.Animation { m_beginFrame = 0, m_endFrame = 8, m_frameRate = 10.0f } };
		TrailMesh spray = TrailMesh.Create( new Vector3( 0.0f, 0.0f, 10.0f ), atlas.GetFrameUVRect( 0 ), Color.white, 4 );
		LineMeshAnimator animator = spray.gameObject.AddComponent<LineMeshAnimator>();
		animator.SetAtlas( atlas );
		animator.PlayAnimation( 0 );
		Frames( 2 );
		// The spray must already be visible when the animation is played a second time, or the
		// test would not cover the in-view case.
		Assert.True( spray.renderer.isVisible );

		// Two frames at ten a second: the third row of the sheet
		animator.PlayAnimation( 0 );
		// At ten frames a second, 0.25 s falls between 0.2 and 0.3, which is frame 2. Its UV
		// rect's yMin is the expected v of the first vertex.
		Run( 0.25f );
		Assert.Equal( atlas.GetFrameUVRect( 2 ).yMin, spray.GetComponent<MeshFilter>().sharedMesh.uv[0].y, 4 );
	}

	[Fact]
	public void CarsShadowQuadLiesUnderIt()
	{
		PhysicsVehicle car = StartRace( false );
		Run( c_launchedOnTheStraight );

		// With a single caster, the shadow manager's first four vertices are the car's quad.
		Vector3[] quad = Vertices( Object.FindObjectOfType<ShadowManager>() ).Take( 4 ).ToArray();
		Vector3 centre = Centre( quad, 0, 4 );
		Assert.True( DistanceXZ( centre, car.Position ) < Shadow.s_casterHalfWidth * 2.0f, "shadow " + centre + " car " + car.Position );
		// The quad lies below the car, but no more than 0.5 below the track point under it.
		Assert.True( centre.y < car.Position.y && centre.y > car.TrackPoint.y - 0.5f );
		// Both sides longer than 1 show the quad is not collapsed to a line or point.
		Assert.True( ( quad[1] - quad[0] ).magnitude > 1.0f && ( quad[2] - quad[0] ).magnitude > 1.0f );
	}

	// A box with a shadow, 2 above the ground at (10, 20), told it is off the track
	static GameObject ShadowedBoxOffTheTrack( bool _night )
	{
		new GameObject( "RenderSettings" ).AddComponent<RenderSettings>().m_night = _night;
		GameObject box = new GameObject( "Box" );
		box.transform.position = new Vector3( 10.0f, 2.0f, 20.0f );
		Shadow shadow = box.AddComponent<Shadow>();
		// One frame lets the shadow start before it is told there is no track under it. The second
		// frame builds its quad.
		Frames( 1 );

		shadow.SetTrackData( null, 0.0f, null, 0 );
		Frames( 1 );
		return box;
	}

	[Fact]
	public void ShadowOffTheTrackDropsStraightUnderItsObject()
	{
		GameObject box = ShadowedBoxOffTheTrack( false );

		Vector3[] quad = Vertices( Object.FindObjectOfType<ShadowManager>() ).Take( 4 ).ToArray();
		foreach ( Vector3 corner in quad )
		{
			// Every corner sits at the box's own height of 2, centred horizontally under it.
			Assert.Equal( 2.0f, corner.y, 3 );
		}
		Assert.True( DistanceXZ( Centre( quad, 0, 4 ), box.transform.position ) < Shadow.s_casterHalfWidth * 2.0f );
		Assert.True( ( quad[1] - quad[0] ).magnitude > 1.0f && ( quad[2] - quad[0] ).magnitude > 1.0f );
	}

	// At night with night shadows on, each night light's shadow is a quad on the ground in the
	// shadow's colour
	[Fact]
	public void NightShadowsEachDropAQuadOnTheGround()
	{
		// The flag is static and outlives the test, so it is restored in finally even when an
		// assertion throws.
		bool nightShadows = Shadow.s_enableNightShadows;
		try
		{
			Shadow.s_enableNightShadows = true;
			ShadowedBoxOffTheTrack( true );

			Mesh mesh = Object.FindObjectOfType<ShadowManager>().GetComponent<MeshFilter>().sharedMesh;
			// Two quads: vertices 0 to 3 are the first shadow, and 4 to 7 are the night light's.
			Vector3[] quads = mesh.vertices.Take( 8 ).ToArray();
			Assert.All( quads, _corner => Assert.Equal( 2.0f, _corner.y, 3 ) );
			Assert.True( ( quads[5] - quads[4] ).magnitude > 1.0f && ( quads[6] - quads[4] ).magnitude > 1.0f );
			// The night quad's red matches the first quad's, and it is not zero, so it is drawn in
			// the shadow's colour rather than left black.
			Assert.Equal( mesh.colors[0].r, mesh.colors[4].r );
			Assert.True( mesh.colors[4].r > 0.0f );
		}
		finally
		{
			Shadow.s_enableNightShadows = nightShadows;
		}
	}

	[Fact]
	public void SkidMarkBeginsOnAnOilSlickAndFades()
	{
		PhysicsVehicle car = StartRace( false );
		GameObject oil = new GameObject( "OilSlick" );
		oil.transform.position = new Vector3( 15.0f, 1.0f, -30.0f );
		BoxCollider box = oil.AddComponent<BoxCollider>();
		box.isTrigger = true;
		// The trigger spans the full track width (twice the half-width), so the car cannot pass
		// beside it.
		box.size = new Vector3( 4.0f, 2.0f, 2.0f * Stage.c_trackHalfWidth );
		oil.AddComponent<OilSlick>().m_time = 1.5f;
		// Stepping one frame at a time until the car has oil-slick time, for up to 10 seconds,
		// starts the checks just after it enters the slick.
		for ( float t = 0.0f; t < 10.0f && car.OilSlickTime <= 0.0f; t += EngineHost.FrameTime )
		{
			EngineHost.Step();
		}
		Run( 0.5f );
		// Single throws unless exactly one skid mark is active at this point.
		SkidMark mark = Object.FindObjectsOfType<SkidMark>().Single( m => m.IsActive );
		Assert.True( DistanceXZ( Centre( Vertices( mark ), 0, 2 ), oil.transform.position ) < 3.0f );

		Run( 1.5f );
		Assert.False( mark.IsActive );
		// The highest uv2 y across the mark is its opacity measure. Five seconds later it must
		// have dropped below 70 % of this value.
		float alpha = mark.GetComponent<MeshFilter>().sharedMesh.uv2.Max( c => c.y );
		Run( 5.0f );
		Assert.True( mark.GetComponent<MeshFilter>().sharedMesh.uv2.Max( c => c.y ) < alpha * 0.7f );
	}

	// A campaign race run by the race control as the race selection screen starts it, the cars
	// made as its track loads
	static Vehicle[] RunCampaignRace( string _campaign, int _tour, float _seconds )
	{
		GameObject raceControl = (GameObject)Object.Instantiate( Resources.Load( Stage.c_raceControlPrefab ) );
		Frames( 1 );
		// One frame lets the instantiated race control start before RaceSelected loads the first
		// race of the given tour.
		raceControl.GetComponent<GameManager>().RaceSelected( Stage.Campaign( _campaign ).m_tours[_tour].m_races[0], true );
		Run( _seconds );
		RaceManager raceManager = raceControl.GetComponent<RaceManager>();
		// Returns every racer's vehicle, in racer index order.
		return Enumerable.Range( 0, raceManager.NumRacers ).Select( raceManager.GetVehicle ).ToArray();
	}

	// A car seen from its first frame sprays snow round a corner, which lays its skid marks; its
	// grapple is heard
	[Fact]
	public void CarOnScreenLaysSkidMarksAsItGrapples()
	{
		RunCampaignRace( Stage.c_singlePlayerCampaign, 0, 8.0f );
		bool skidding = false;
		// Up to 300 frames are given for a car to start a skid mark; the loop stops at the first
		// active one.
		for ( int i = 0; i < 300 && !skidding; ++i )
		{
			Frames( 1 );
			skidding = Object.FindObjectsOfType<SkidMark>().Any( m => m.IsActive );
		}
		Assert.True( skidding );
		Assert.Contains( Object.FindObjectsOfType<AudioSource>(), _source => _source.clip != null && _source.clip.name == "Grapple" );
	}

	// ---- Effects and meshes ----

	[Fact]
	public void NightRaceRunsAtNightWithThePlayersHeadlightsOn()
	{
		Vehicle[] cars = RunCampaignRace( Stage.c_bonusCampaign, 0, 8.0f );
		Assert.Equal( Stage.c_nightTrackScene, Application.loadedLevelName );
		Assert.True( SceneSettings.RenderSettings.m_night );
		Vehicle player = cars.Single( c => c.IsLocalHuman );
		Assert.Equal( 2, player.Visuals.GetComponentsInChildren<Light>().Length );
		Assert.All( cars.Where( c => c != player ), c => Assert.Empty( c.Visuals.GetComponentsInChildren<Light>() ) );
	}

	[Fact]
	public void FinishBurstTakesTheWinnersColour()
	{
		// On the finish line, still until the race is over
		ParticleSystem burst = null;
		m_extras = () =>
		{
			// The burst goes on the scene's finish line while the track loads, so the
			// FinishParticleSystem finds it there.
			burst = GameObject.Find( "FinishLine" ).AddComponent<ParticleSystem>();
			burst.playOnAwake = false;
			burst.gameObject.AddComponent<FinishParticleSystem>();
		};
		// Two AI cars (bits 0 and 1), so the finishing order can put car 1 first.
		m_aiMask = 3;
		StartRace( false );
		Run( 2.0f );
		Assert.False( burst.isPlaying );

		// The second car placed first, as an objective that orders the finish does
		m_raceManager.RaceCompleteWithCustomOrder( new[] { 1, 0 } );
		Frames( 1 );

		Assert.True( burst.isPlaying );
		// The burst takes car 1's bright colour because car 1 was placed first, not car 0's.
		Assert.Equal( m_raceManager.GetVehicle( 1 ).BrightColour, burst.startColor );
		Assert.NotEqual( m_raceManager.GetVehicle( 0 ).BrightColour, burst.startColor );
	}

	[Fact]
	public void BillboardMeshHoldsEachQuadFromItsCentreAndHalfExtents()
	{
		BillboardMesh billboards = BillboardMesh.Create( 2 );
		// Billboard 1 has centre (5, 1, 0), an up half-extent of (0, 2, 0) and a right half-extent
		// of (1, 0, 0). Its corners are centre ± right ± up: (4, 3), (6, 3), (4, −1) and (6, −1),
		// top row first.
		billboards.SetBillboard( 1, new Vector3( 5.0f, 1.0f, 0.0f ), Vector3.up * 2.0f, Vector3.right );
		billboards.SetBillboardUVs( 1, new Rect( 0.5f, 0.25f, 0.5f, 0.25f ) );
		billboards.SetBillboardColour( 1, Color.red, s_blue );
		Frames( 1 );

		Mesh mesh = billboards.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal( new[] { new Vector3( 4.0f, 3.0f, 0.0f ), new Vector3( 6.0f, 3.0f, 0.0f ), new Vector3( 4.0f, -1.0f, 0.0f ), new Vector3( 6.0f, -1.0f, 0.0f ) }, mesh.vertices.Skip( 4 ) );
		// The rect spans u 0.5 to 1.0 and v 0.25 to 0.5. The top corners take v 0.5 and the bottom
		// ones v 0.25.
		Assert.Equal( new[] { new Vector2( 0.5f, 0.5f ), new Vector2( 1.0f, 0.5f ), new Vector2( 0.5f, 0.25f ), new Vector2( 1.0f, 0.25f ) }, mesh.uv.Skip( 4 ) );
		Assert.Equal( new[] { Color.red, Color.red, s_blue, s_blue }, mesh.colors.Skip( 4 ) );
		// Billboard 1's two triangles use its vertices 4 to 7, offset by four from billboard 0's.
		// Billboard 0 was never set, so it stays at the origin.
		Assert.Equal( new[] { 4, 6, 5, 5, 6, 7 }, mesh.triangles.Skip( 6 ) );
		Assert.All( mesh.vertices.Take( 4 ), _vertex => Assert.Equal( Vector3.zero, _vertex ) );
	}

	[Fact]
	public void LightShaftsAndBeamsAreBuiltFromTheSceneLightAndBatchedOnce()
	{
		GameObject lightGO = new GameObject( "Sun" );
		lightGO.tag = "MainLight";
		// A yaw of 90 aims the light east, along +x, which the shaft follows.
		lightGO.transform.rotation = Quaternion.Euler( 30.0f, 90.0f, 0.0f );
		Light light = lightGO.AddComponent<Light>();
		light.color = new Color( 1.0f, 0.5f, 0.25f );
		light.intensity = 0.5f;
		LightShaft shaft = new GameObject( "Shaft" ).AddComponent<LightShaft>();
		shaft.m_intensity = 2.0f;
		// A second shaft shows that batching makes only one batch object for both.
		new GameObject( "Shaft2" ).AddComponent<LightShaft>();

		// Two lamps on masts: a beam from each mast up into its lamp
		Material lampMaterial = new Material( Shader.Find( "LightBeam" ) );
		LightAttachment[] masts = new LightAttachment[2];
		for ( int i = 0; i < masts.Length; ++i )
		{
			GameObject mast = new GameObject( "Mast" + i );
			mast.transform.position = new Vector3( 10.0f * i, 0.0f, 0.0f );
			mast.AddComponent<MeshRenderer>().sharedMaterial = lampMaterial;
			masts[i] = mast.AddComponent<LightAttachment>();
			masts[i].m_attachment = new GameObject( "Lamp" + i );
			// Masts at x 0 and 10, each with a lamp 8 above it.
			masts[i].m_attachment.transform.position = new Vector3( 10.0f * i, 8.0f, 0.0f );
		}
		// A mount with no lamp, started after the masts, adds no beam of its own
		new GameObject( "Mount" ).AddComponent<LightAttachment>();
		Frames( 1 );

		// Aimed along the light's yaw (east), 30 long and 7 wide, brightest a third of the way
		// along its axis, black at its edges
		Mesh mesh = shaft.GetComponent<MeshFilter>().sharedMesh;
		Vector3[] vertices = mesh.vertices;
		Color[] colours = mesh.colors;
		// 63 vertices are 7 rows of 9, indexed row × 9 + column. Row 6, column 4 (vertex 58) is
		// the far end of the axis at 30. Row 2 of rows 0 to 6, a third of the way along, holds the
		// brightest vertex. Vertex 0 is at −3.5, half of the width of 7.
		Assert.Equal( 63, vertices.Length );
		AssertNear( new Vector3( 0.0f, 0.0f, -3.5f ), vertices[0], 1e-4f );
		AssertNear( new Vector3( 30.0f, 0.0f, 0.0f ), vertices[6 * 9 + 4], 1e-4f );
		Assert.Equal( new Color( 0.0f, 0.0f, 0.0f, 0.0f ), colours[0] );
		Color brightest = colours[2 * 9 + 4];
		// With the light's intensity 0.5 and the shaft's 2, the brightest vertex is expected to
		// equal the light's colour (1, 0.5, 0.25).
		Assert.Equal( 1.0f, brightest.r, 4 );
		Assert.Equal( 0.5f, brightest.g, 4 );
		Assert.Equal( 0.25f, brightest.b, 4 );
		Assert.Single( Object.FindObjectsOfType<GameObject>(), _go => _go.name == "LightShaft Batch Object" );

		// Each beam a triangular prism 0.3 across, from the mast to just inside the lamp
		GameObject batch = Assert.Single( Object.FindObjectsOfType<GameObject>(), _go => _go.name == "LightAttachment Batch Object" );
		Vector3[] beams = batch.GetComponent<MeshFilter>().sharedMesh.vertices;
		// Two beams of 6 vertices each: three around the mast's foot, then three around the top.
		Assert.Equal( 12, beams.Length );
		for ( int i = 0; i < masts.Length; ++i )
		{
			Vector3 foot = masts[i].transform.position;
			AssertNear( foot, Centre( beams, i * 6, 3 ), 1e-4f );
			// The top triangle is centred at height 7.9, 0.1 below the lamp at 8.
			AssertNear( new Vector3( foot.x, 7.9f, 0.0f ), Centre( beams, i * 6 + 3, 3 ), 1e-4f );
			// Each vertex lies 0.15 from the centre, half of the 0.3 width.
			Assert.Equal( 0.15f, ( beams[i * 6] - foot ).magnitude, 4 );
		}
	}

	[Fact]
	public void GrappleSteamIsDrawnAsAFlipbookQuadAheadOfItsPointUntilThePuffIsOver()
	{
		new GameObject( "Camera" ).AddComponent<Camera>();
		GrappleSteamRenderer steam = GrappleSteamRenderer.Get();
		Frames( 1 );
		// Nothing is drawn before any puff is emitted.
		Assert.Empty( DrawnMeshes() );

		steam.SetData( 3, new Vector3( 10.0f, 0.0f, 0.0f ), Vector3.forward, Color.green );
		steam.Emit( 3 );
		Frames( 1 );

		// 3 long ahead of the point, 1.5 to each side, the first of the 4 x 4 frames
		Mesh drawn = Assert.Single( DrawnMeshes() );
		Assert.Equal( new[] { 0, 1, 2, 2, 1, 3 }, drawn.triangles );
		// The point is (10, 0, 0) and forward is +z. So x runs 8.5 to 11.5 and z runs from the
		// point to 3 ahead.
		Assert.Equal( new[] { new Vector3( 11.5f, 0.0f, 3.0f ), new Vector3( 8.5f, 0.0f, 3.0f ), new Vector3( 11.5f, 0.0f, 0.0f ), new Vector3( 8.5f, 0.0f, 0.0f ) }, drawn.vertices.Take( 4 ) );
		// Frame 0 is the top-left cell of the 4 × 4 sheet: u 0 to 0.25, v 0.75 to 1.
		Assert.Equal( new[] { new Vector2( 0.0f, 1.0f ), new Vector2( 0.25f, 1.0f ), new Vector2( 0.0f, 0.75f ), new Vector2( 0.25f, 0.75f ) }, drawn.uv.Take( 4 ) );
		Assert.Equal( Color.green, drawn.colors[3] );
		Assert.True( steam.IsActive( 3 ) );

		// Two thirds of the way through the puff, the eleventh frame (third row, third column)
		Frames( 3 );
		// Frame 10 is in row 2 and column 2 from the top left. Its first vertex is at u = 2 × 0.25
		// = 0.5 and v = 1 − 2 × 0.25 = 0.5.
		Assert.Equal( new Vector2( 0.5f, 0.5f ), Assert.Single( DrawnMeshes() ).uv[0] );

		Run( 0.2f );
		// By 0.2 s later the puff is over: it reports inactive and nothing is drawn.
		Assert.False( steam.IsActive( 3 ) );
		Assert.Empty( DrawnMeshes() );
	}

	[Fact]
	public void BypassMeshDrawsASmallerVertexArrayGivenWithNewIndices()
	{
		BypassMesh mesh = new BypassMesh();
		mesh.vertices = new Vector3[6];
		mesh.triangles = new ushort[] { 0, 1, 2, 3, 4, 5 };
		// The first draw uses a six-vertex array, and the second a three-vertex one.
		mesh.DrawRange( Matrix4x4.identity, 0, 6 );

		Vector3[] smaller = { Vector3.zero, Vector3.right, Vector3.up };
		mesh.vertices = smaller;
		mesh.triangles = new ushort[] { 0, 1, 2 };
		mesh.DrawRange( Matrix4x4.identity, 0, 3 );
		Mesh drawn = DrawnMeshes().Last();
		Assert.Equal( smaller, drawn.vertices );
		// The drawn mesh must hold only the three new vertices and their indices, with nothing
		// left over from the six-vertex draw.
		Assert.Equal( new[] { 0, 1, 2 }, drawn.triangles );
	}

	// A camera and a particle system of _maxParticles sparks in view of it
	static ParticleSys Sparks( int _maxParticles )
	{
		// A camera is made first so the particles are in view and get drawn.
		new GameObject( "Camera" ).AddComponent<Camera>();
		GameObject sparks = new GameObject( "Sparks" );
		sparks.AddComponent<ParticleRenderer>().sharedMaterial = new Material( Shader.Find( "Particles/Additive" ) );
		ParticleSys particles = sparks.AddComponent<ParticleSys>();
		particles.m_maxParticles = _maxParticles;
		return particles;
	}

	[Fact]
	public void ParticleSystemDrawsItsLiveParticlesAndKeepsTheirIdsAsOthersDie()
	{
		ParticleSys particles = Sparks( 4 );
		// Ids are kept before anything is emitted, so a particle moved into a dead one's slot can
		// still be found by its id.
		particles.MaintainIds();
		Frames( 1 );

		int shortLived = particles.Emit( Vector3.zero, Vector3.zero, 2.0f, 0.1f, Color.red, 0.0f, 0.0f );
		int longLived = particles.Emit( new Vector3( 10.0f, 0.0f, 0.0f ), Vector3.right, 2.0f, 1.0f, s_blue, 0.0f, 0.0f );
		Frames( 1 );
		Mesh drawn = Assert.Single( DrawnMeshes() );
		// 12 indices are two particles, each drawn as two triangles of three indices.
		Assert.Equal( 12, drawn.triangles.Length );
		// A camera-facing square 2 across, moved along its velocity for the frame
		Vector3[] vertices = drawn.vertices;
		// The second particle's quad is vertices 4 to 7. With velocity (1, 0, 0), its centre moves
		// one frame's time along x.
		AssertNear( new Vector3( 10.0f + EngineHost.FrameTime, 0.0f, 0.0f ), Centre( vertices, 4, 4 ), 1e-4f );
		Assert.Equal( 2.0f, ( vertices[5] - vertices[4] ).magnitude, 4 );
		Assert.Equal( 2.0f, ( vertices[4] - vertices[6] ).magnitude, 4 );

		// The first dies; the other, moved into its place, is still found by its id
		Run( 0.2f );
		// The short-lived particle's id is no longer valid, so setting its data returns false.
		Assert.False( particles.SetParticleData( shortLived, Vector3.zero ) );
		Assert.True( particles.SetParticleData( longLived, new Vector3( 0.0f, 5.0f, 0.0f ) ) );
		Frames( 1 );
		drawn = Assert.Single( DrawnMeshes() );
		Assert.Equal( 6, drawn.triangles.Length );
		// The survivor is now in slot 0 (vertices 0 to 3), at its new height of 5 plus one frame's
		// move along x.
		AssertNear( new Vector3( EngineHost.FrameTime, 5.0f, 0.0f ), Centre( drawn.vertices, 0, 4 ), 1e-4f );
		Assert.All( drawn.colors.Take( 4 ), _colour => Assert.Equal( s_blue, _colour ) );

		// A full pool takes no more
		for ( int i = 0; i < 3; ++i )
		{
			Assert.NotEqual( -1, particles.Emit( Vector3.zero, Vector3.zero, 1.0f, 1.0f, Color.white, 0.0f, 0.0f ) );
		}
		// With one live particle in a pool of 4, three more fit, and the fifth Emit returns −1.
		Assert.Equal( -1, particles.Emit( Vector3.zero, Vector3.zero, 1.0f, 1.0f, Color.white, 0.0f, 0.0f ) );
	}

	[Fact]
	public void ParticleMovedIntoADeadOnesPlaceKeepsItsColour()
	{
		// Unlike the test above, this one does not call MaintainIds.
		ParticleSys particles = Sparks( 2 );
		Frames( 1 );

		particles.Emit( Vector3.zero, Vector3.zero, 1.0f, 0.1f, Color.red, 0.0f, 0.0f );
		particles.Emit( Vector3.zero, Vector3.zero, 1.0f, 1.0f, s_blue, 0.0f, 0.0f );
		Run( 0.2f );
		Mesh drawn = Assert.Single( DrawnMeshes() );
		// The red particle dies at 0.1 s and the blue one takes slot 0. Its first four colours
		// must be blue, with none of the red left behind.
		Assert.All( drawn.colors.Take( 4 ), _colour => Assert.Equal( s_blue, _colour ) );
	}

	[Fact]
	public void ParticlesEmittedLateInTheFrameLieBackAlongTheMovingBodysPath()
	{
		new GameObject( "Camera" ).AddComponent<Camera>();
		GameObject car = new GameObject( "Car" );
		Rigidbody body = car.AddComponent<Rigidbody>();
		body.useGravity = false;
		// The car moves exactly 1 unit along x per frame.
		body.velocity = new Vector3( 1.0f / EngineHost.FrameTime, 0.0f, 0.0f );
		GameObject exhaust = new GameObject( "Exhaust" );
		exhaust.transform.parent = car.transform;
		exhaust.AddComponent<ParticleRenderer>().sharedMaterial = new Material( Shader.Find( "Particles/Additive" ) );
		ParticleEmitter emitter = exhaust.AddComponent<ParticleEmitter>();
		// Four particles are due each frame. With emitterVelocityScale at 0, they do not pick up
		// the car's velocity.
		emitter.minEmission = emitter.maxEmission = 4.0f / EngineHost.FrameTime;
		emitter.emitterVelocityScale = 0.0f;
		exhaust.AddComponent<ParticleSys>().m_maxParticles = 8;
		Frames( 1 );

		// The first was due a frame ago, where the car was a frame's travel (1) back; none ahead of it
		Vector3[] vertices = Assert.Single( DrawnMeshes() ).vertices;
		AssertNear( car.transform.position - Vector3.right, Centre( vertices, 0, 4 ), 1e-3f );
		for ( int i = 0; i < 4; ++i )
		{
			// No particle of the four may lie ahead of the car.
			Assert.True( Centre( vertices, i * 4, 4 ).x <= car.transform.position.x + 1e-3f );
		}
	}

	[Fact]
	public void CarIsLitByTheCoarseLightingOfTheTrackUnderIt()
	{
		// Red across the track (left edge to right), green along it, at the bake's unit boost
		m_extras = () =>
		{
			TrackLighting lighting = GameObject.Find( "Spline01" ).GetComponent<TrackLighting>();
			lighting.m_coarseSamples = new[] { new Color32( 0, 0, 255, 64 ), new Color32( 255, 0, 255, 64 ), new Color32( 0, 255, 255, 64 ), new Color32( 255, 255, 255, 64 ) };
		};
		PhysicsVehicle car = StartRace( false );
		Run( c_launchedOnTheStraight );

		TrackSpline spline = GameObject.Find( "Spline01" ).GetComponent<TrackSpline>();
		Assert.Same( spline, car.CurrentTrackSpline );
		Vector3 position = car.Visuals.transform.position;
		float t = spline.ClosestTTo( position );
		Vector3 point, tangent, normal;
		float width;
		spline.InfoAtT( t, out point, out tangent, out normal, out width );
		// Maps the car's sideways offset from −width to +width onto 0 to 1, from left edge to
		// right.
		float across = Vector3.Dot( position - point, normal ) / width * 0.5f + 0.5f;
		float along = spline.ReParamTtoS( t ) / spline.Length;
		// Keeps the car inside the spline, away from its ends, where the along fraction would wrap
		// or clamp.
		Assert.InRange( along, 0.3f, 0.9f );

		Color lit = car.Visuals.GetComponent<LightmapSampler>().CoarseLighting;
		float boost = 64.0f / 255.0f * 4.0f;
		Assert.Equal( across * boost, lit.r, 1 );
		Assert.Equal( along * boost, lit.g, 1 );
		// Blue is full in every sample, so it must equal the boost to 3 places. Red and green are
		// only checked to 1 place.
		Assert.Equal( boost, lit.b, 3 );
	}

	// A body with an empty material slot beside its lightmapped one, on the south straight's bake,
	// then on the north straight and a hub that have none
	[Fact]
	public void LightmapSamplerTakesTheTracksBakeAndPassesOverTrackWithoutOne()
	{
		Stage.BuildTrack();
		Texture2D bake = new Texture2D( 1, 1 );
		LightmapSettings.lightmaps = new[] { new LightmapData { lightmapFar = bake } };
		Material body = new Material( Shader.Find( "LightmappedCar" ) );
		body.SetTexture( "_Lightmap", null );
		GameObject car = new GameObject( "Car" );
		// Slot 0 is empty and slot 1 holds the lightmapped body, so the sampler must skip a null
		// slot.
		car.AddComponent<MeshRenderer>().sharedMaterials = new[] { null, body };
		LightmapSampler sampler = car.AddComponent<LightmapSampler>();
		Frames( 1 );
		TrackSpline south = GameObject.Find( "Spline01" ).GetComponent<TrackSpline>();
		TrackSpline north = GameObject.Find( "Spline02" ).GetComponent<TrackSpline>();
		TrackHub hub = GameObject.Find( "HubA" ).GetComponent<TrackHub>();
		north.Lighting.lightmapIndex = -1;
		// Neither the north straight nor the hub has a bake.
		hub.Lighting.lightmapIndex = -1;

		sampler.UpdateForTrackSpline( south, 0.5f );
		Material lit = car.renderer.sharedMaterials[1];
		// The sampler works on a copy of the body material, not on the shared one.
		Assert.NotSame( body, lit );
		Assert.Same( bake, lit.GetTexture( "_Lightmap" ) );
		sampler.UpdateForTrackSpline( north, 0.5f );
		sampler.UpdateForTrackSpline( south, 0.5f );
		sampler.UpdateForTrackHub( hub );
		// After passing over track with no bake and back, the same copy still holds the south
		// straight's bake.
		Assert.Same( bake, lit.GetTexture( "_Lightmap" ) );
	}

	[Fact]
	public void ScrollingMaterialsAnimateTheirOwnCopyOfTheMaterial()
	{
		// Water: three frames at four a second, cross-faded and tinted, scrolled half a unit a second
		Material sea = new Material( Shader.Find( "Water" ) );
		GameObject water = new GameObject( "Water" );
		water.AddComponent<MeshRenderer>().sharedMaterial = sea;
		WaterAnimator animator = water.AddComponent<WaterAnimator>();
		animator.m_material = sea;
		animator.m_frames = new[] { new Texture2D( 1, 1 ), new Texture2D( 1, 1 ), new Texture2D( 1, 1 ) };
		animator.m_tint = new Color( 0.5f, 1.0f, 1.0f, 1.0f );
		animator.m_scrollRate = new Vector2( 0.5f, 0.0f );
		animator.m_frameRate = 4.0f;

		// Steam: the main texture and the second one scrolled at their own rates
		Material pipes = new Material( Shader.Find( "Steam" ) );
		pipes.SetVector( "_MainTex2_ST", new Vector4( 1.0f, 1.0f, 0.9f, 0.0f ) );
		GameObject steam = new GameObject( "Steam" );
		steam.AddComponent<MeshRenderer>().sharedMaterial = pipes;
		PipeGUI_SteamUVScroller scroller = steam.AddComponent<PipeGUI_SteamUVScroller>();
		scroller.m_material = pipes;
		scroller.m_scrollRate = new Vector2( 0.0f, 0.25f );
		scroller.m_scrollRate2 = new Vector2( 0.3f, 0.0f );

		// 2/3 s: two thirds of the way from the last frame back round to the first
		Frames( 20 );
		Material waterCopy = water.renderer.sharedMaterial;
		Assert.NotSame( sea, waterCopy );
		Assert.Same( animator.m_frames[2], waterCopy.GetTexture( "_FrameA" ) );
		Assert.Same( animator.m_frames[0], waterCopy.GetTexture( "_FrameB" ) );
		// Frame A's scale is the tint's red 0.5 × (1 − 2/3) = 1/6. Frame B's green is 1 × 2/3. The
		// offset is 0.5 × 2/3 = 1/3.
		Assert.Equal( 0.5f / 3.0f, waterCopy.GetColor( "_FrameAScale" ).r, 3 );
		Assert.Equal( 2.0f / 3.0f, waterCopy.GetColor( "_FrameBScale" ).g, 3 );
		Assert.Equal( 1.0f / 3.0f, waterCopy.GetTextureOffset( "_FrameA" ).x, 3 );
		// The shared material is left untouched.
		Assert.Null( sea.GetTexture( "_FrameA" ) );

		Material steamCopy = steam.renderer.sharedMaterial;
		Assert.NotSame( pipes, steamCopy );
		// The main texture's offset is 0.25 × 2/3 = 1/6.
		Assert.Equal( 1.0f / 6.0f, steamCopy.mainTextureOffset.y, 3 );
		// The second texture's offset is 0.9 + 0.3 × 2/3 = 1.1, kept as its fractional part 0.1.
		// The shared material keeps 0.9.
		Assert.Equal( 0.1f, steamCopy.GetVector( "_MainTex2_ST" ).z, 3 );
		Assert.Equal( 0.9f, pipes.GetVector( "_MainTex2_ST" ).z, 3 );
	}

	[Fact]
	public void LocalPlayersMarkerFollowsTheirCarInTheirColour()
	{
		// Both settings outlive the test, so they are saved here and restored in finally.
		bool highlight = Settings.HighlightPlayer;
		int playerColour = Settings.PlayerColour;
		try
		{
			// The player in the colour they chose, against an AI
			Settings.HighlightPlayer = true;
			Settings.PlayerColour = 2;
			m_humanMask = 1;
			m_aiMask = 2;
			StartRace( false );
			Run( c_launchedOnTheStraight );
			Vehicle car = Enumerable.Range( 0, 2 ).Select( m_raceManager.GetVehicle ).Single( _car => _car.IsLocalHuman );
			// The local human's car takes the colour index chosen in the settings.
			Assert.Equal( 2, car.ColourIndex );

			GameObject marker = GameObject.Find( "PlayerIdentifier" );
			Assert.NotNull( marker );
			Assert.Equal( car.Visuals.transform.position, marker.transform.position );
			int colour = car.ColourIndex;
			Color drawn = marker.GetComponent<MeshFilter>().sharedMesh.colors[0];
			Color bright = Vehicle.GetBrightColourForPlayer( colour );
			// Only the RGB channels are compared; the drawn alpha may differ from the bright
			// colour's.
			Assert.Equal( new Color( bright.r, bright.g, bright.b ), new Color( drawn.r, drawn.g, drawn.b ) );
			// Heading across the camera's view, the marker's arrows take their extreme sizes
			Assert.Equal( 5.0f, Component( Shader.GetGlobalVector( "g_playerIdentifierWidth" ), colour ), 2 );
			Assert.Equal( 4.5f, Component( Shader.GetGlobalVector( "g_playerIdentifierHeight" ), colour ), 2 );
		}
		finally
		{
			Settings.HighlightPlayer = highlight;
			Settings.PlayerColour = playerColour;
		}
	}

	[Fact]
	public void StreamersFlyUpAsRibbonsOfTheirColoursThenFall()
	{
		new GameObject( "Camera" ).AddComponent<Camera>();
		GameObject go = new GameObject( "Streamers" );
		go.transform.position = new Vector3( 0.0f, 2.0f, 0.0f );
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material( Shader.Find( "Streamer" ) );
		Streamers streamers = go.AddComponent<Streamers>();
		streamers.m_renderInGUI = false;
		streamers.m_numStreamers = 3;
		streamers.m_numParticlesPerStreamer = 4;
		streamers.m_streamerColours = new[] { Color.red, Color.green };
		Run( 0.5f );

		Mesh drawn = Assert.Single( DrawnMeshes() );
		// Three streamers of four particles give three segments each, two triangles per segment: 3
		// × 3 × 6 = 54 indices.
		Assert.Equal( 3 * 3 * 6, drawn.triangles.Length );
		Vector3[] vertices = drawn.vertices;
		Color[] colours = drawn.colors;
		for ( int s = 0; s < 3; ++s )
		{
			// Each streamer has 8 vertices, a pair per particle, with the head pair first.
			int head = s * 8;
			// Half a second after starting at height 2, every head has risen above 4.
			Assert.True( Centre( vertices, head, 2 ).y > 4.0f, "streamer " + s + " head at " + Centre( vertices, head, 2 ) );
			for ( int j = 1; j < 4; ++j )
			{
				Assert.True( ( Centre( vertices, head + j * 2, 2 ) - Centre( vertices, head + j * 2 - 2, 2 ) ).magnitude <= streamers.m_segmentDistance + 1e-3f );
			}
			// Each ribbon is about 2 across.
			Assert.Equal( 2.0f, ( vertices[head + 1] - vertices[head] ).magnitude, 1 );
			Assert.True( colours[head].Equals( Color.red ) || colours[head].Equals( Color.green ), "colour " + colours[head] );
			// A streamer's 8 vertices all share the one colour picked from the two given.
			Assert.All( colours.Skip( head ).Take( 8 ), _colour => Assert.Equal( colours[head], _colour ) );
		}

		Run( 2.5f );
		vertices = Assert.Single( DrawnMeshes() ).vertices;
		// After 3 s in all, the first streamer's head has fallen below its start height of 2.
		Assert.True( Centre( vertices, 0, 2 ).y < 2.0f );
	}

	[Fact]
	public void DynamicMeshLeavesTheMeshHandedOutAloneUntilAskedAgain()
	{
		// A mesh of 3 vertices and 1 triangle, whose vertices and colours are the dynamic
		// attributes.
		DynamicMesh dynamic = new DynamicMesh( 3, 1, DynamicMesh.Attributes.Vertices | DynamicMesh.Attributes.Colours );
		int[] triangles = dynamic.LockTriangles();
		// Index 0 is left at its default of 0, so the triangle is 0, 1, 2.
		triangles[1] = 1;
		triangles[2] = 2;
		dynamic.UnlockTriangles();
		Vector3[] a = { Vector3.zero, Vector3.right, Vector3.up };
		a.CopyTo( dynamic.Vertices, 0 );
		dynamic.SetDirtyVertices();
		Mesh first = dynamic.Mesh;
		Assert.Equal( a, first.vertices );
		Assert.Equal( new[] { 0, 1, 2 }, first.triangles );

		// Changed since, the other mesh is handed out, with every change since it was last out
		dynamic.Colours[0] = Color.red;
		dynamic.SetDirtyColours();
		Mesh second = dynamic.Mesh;
		// After a change, the other of the two meshes is handed out, so the one handed out before
		// is left alone.
		Assert.NotSame( first, second );
		Assert.Equal( a, second.vertices );
		Assert.Equal( Color.red, second.colors[0] );
		// The first mesh has not received the red colour, since it was not handed out again.
		Assert.Equal( new Color(), first.colors[0] );
		// With no change since, asking again returns the same mesh.
		Assert.Same( second, dynamic.Mesh );

		dynamic.Vertices[2] = Vector3.one;
		dynamic.SetDirtyVertices();
		Assert.Same( first, dynamic.Mesh );
		// The first mesh now catches up on both the vertex change and the colour it missed, while
		// the second keeps its earlier vertices.
		Assert.Equal( new[] { Vector3.zero, Vector3.right, Vector3.one }, first.vertices );
		Assert.Equal( Color.red, first.colors[0] );
		Assert.Equal( a, second.vertices );
	}

	[Fact]
	public void DynamicMeshUnlockPutsAnAttributeThatIsNotDynamicIntoBothMeshes()
	{
		// Only colours are dynamic here; vertices and UVs are written through Lock and Unlock.
		DynamicMesh dynamic = new DynamicMesh( 3, 1, DynamicMesh.Attributes.Colours );
		Vector3[] vertices = dynamic.LockVertices();
		vertices[2] = Vector3.up;
		dynamic.UnlockVertices();
		Vector2[] uvs = dynamic.LockUVs();
		uvs[1] = Vector2.one;
		dynamic.UnlockUVs();

		Mesh first = dynamic.Mesh;
		dynamic.SetDirtyColours();
		Mesh second = dynamic.Mesh;
		Assert.NotSame( first, second );
		foreach ( Mesh mesh in new[] { first, second } )
		{
			// The vertices and UVs unlocked before either mesh was handed out are present in both
			// meshes.
			Assert.Equal( new[] { Vector3.zero, Vector3.zero, Vector3.up }, mesh.vertices );
			Assert.Equal( Vector2.one, mesh.uv[1] );
		}
	}

	// ---- Sound and music ----

	[Fact]
	public void MenuPlaylistPlaysWhenTheTitleOpens()
	{
		// The prefab is loaded as an asset only to read its menu playlist; it is not instantiated
		// here.
		GameObject raceControl = (GameObject)Resources.Load( Stage.c_raceControlPrefab );
		Playlist menu = raceControl.GetComponent<GameManager>().m_menuPlaylist;

		EngineHost.LoadScene( "TitleScreen" );
		Run( 1.0f );

		AudioSource music = GameObject.Find( "__MusicPlayer" ).GetComponent<AudioSource>();
		Assert.True( music.isPlaying );
		// The title's music player is playing the playlist's first track.
		Assert.Same( menu.m_tracks[0], music.clip );
	}

	[Fact]
	public void MusicPlayerPlaysThePlaylistItIsSentAndBreaksOffForTheFanfare()
	{
		GameObject music = (GameObject)Object.Instantiate( Stage.MusicPlayerPrefab );
		Playlist menu = Stage.MenuPlaylist;

		music.BroadcastMessage( "TransitionToPlaylist", menu );
		Frames( 1 );

		// The player goes by the name __MusicPlayer, which the title test also finds it by.
		Assert.Same( music, GameObject.Find( "__MusicPlayer" ) );
		AudioSource source = music.GetComponent<AudioSource>();
		Assert.True( source.isPlaying );
		Assert.Same( menu.m_tracks[0], source.clip );
		// Its volume comes from the music volume setting.
		Assert.Equal( Settings.MusicVolume, source.volume, 3 );

		// PlayFanfare returns true and swaps the source's clip to the fanfare.
		Assert.True( music.GetComponent<MusicPlayer>().PlayFanfare() );
		Assert.Same( music.GetComponent<MusicPlayer>().m_fanfare, source.clip );

		music.BroadcastMessage( "TransitionToPlaylist", menu );
		Run( 2.0f );
		// Sent the menu playlist again, within two seconds the player is back to the first track
		// and still playing.
		Assert.Same( menu.m_tracks[0], source.clip );
		Assert.True( source.isPlaying );
	}
}
