using System.Collections.Generic;
using UnityEngine;
using Xunit;

// On the stage's track (example/Stage.Track.cs): Spline01 runs east along z = -30 from HubA to
// HubB, Spline02 back west along z = 30, half-width 5, banked up toward the outside.
public class TrackTests : GameTest
{
	// The closest-t search stops once a step gains less than 0.01 in squared distance
	const float c_searchTolerance = 0.15f;

	const string c_reversedScene = "Track01Reversed";

	static void LoadTrack( bool _reversed )
	{
		EngineHost.RegisterScene( Example.Stage.c_trackScene, Example.Stage.BuildTrack );
		EngineHost.RegisterScene( c_reversedScene, () =>
		{
			// Before the track, so the reversal runs from Awake ahead of the splines' own Awake
			new GameObject( "ReverseTrack" ).AddComponent<ReverseTrack>();
			Example.Stage.BuildTrack();
			TrackEdgeData edges = GameObject.Find( "Spline01" ).AddComponent<TrackEdgeData>();
			edges.m_innerWallData = new[] { new TrackEdgeData.KeyFrame { m_type = TrackEdgeType.Grass, m_t = 1.0f } };
			edges.m_outerWallData = new TrackEdgeData.KeyFrame[0];
		} );
		EngineHost.LoadScene( _reversed ? c_reversedScene : Example.Stage.c_trackScene );
	}

	static TrackLocation LocationAt( Vector3 _point )
	{
		TrackSpline spline = TrackSpline.FindClosestToPoint( _point );
		return new TrackLocation( spline, spline.ClosestTTo( _point ) );
	}

	static float LateralProp( TrackSpline _spline, float _t, Vector3 _point )
	{
		Vector3 centre, tangent, normal;
		float width;
		_spline.InfoAtT( _t, out centre, out tangent, out normal, out width );
		return Vector3.Dot( _point - centre, normal ) / width;
	}

	[Fact]
	public void PointBesideTheTrackMapsToItsSplineTAndHalfWidth()
	{
		LoadTrack( false );

		// 3 inside the south straight, 10 past the finish line
		Vector3 beside = new Vector3( 10.0f, 0.0f, -27.0f );
		TrackSpline spline = TrackSpline.FindClosestToPoint( beside );
		Assert.Equal( "Spline01", spline.name );

		float t = spline.ClosestTTo( beside );
		Vector3 centre, tangent, normal;
		float width;
		spline.InfoAtT( t, out centre, out tangent, out normal, out width );
		Assert.InRange( t, 2.0f, 3.0f );
		Assert.Equal( 10.0f, centre.x, c_searchTolerance );
		Assert.Equal( -30.0f, centre.z, 3 );
		Assert.Equal( 5.0f, width, 3 );
		// The normal points right of travel (outside), so the inside is at -0.6 of the half-width
		Assert.Equal( -0.6f, LateralProp( spline, t, beside ), 2 );
		Assert.Equal( 0.8f, spline.HeightAt( t, 1.0f ), 3 );
		Assert.Equal( 0.0f, spline.HeightAt( t, -1.0f ), 3 );

		Assert.Equal( "Spline02", TrackSpline.FindClosestToPoint( new Vector3( -10.0f, 0.0f, 34.0f ) ).name );
	}

	[Fact]
	public void ArcLengthAndTConvertBothWays()
	{
		LoadTrack( false );
		TrackSpline spline = GameObject.Find( "Spline01" ).GetComponent<TrackSpline>();

		// Nodes 1 to 3 lie on a 60 long straight, node 2 half way
		Assert.Equal( 60.0f, spline.ReParamTtoS( 3.0f ) - spline.ReParamTtoS( 1.0f ), 1 );
		float tAhead = spline.ClosestTTo( new Vector3( 10.0f, 0.0f, -30.0f ) );
		Assert.Equal( 10.0f, spline.ReParamTtoS( tAhead ) - spline.ReParamTtoS( 2.0f ), c_searchTolerance );

		foreach ( float t in new[] { 0.3f, 1.7f, 2.5f, 3.9f } )
		{
			Assert.Equal( t, spline.ReParamStoT( spline.ReParamTtoS( t ) ), 3 );
		}
		Assert.Equal( spline.Length, spline.ReParamTtoS( spline.MaxT ), 3 );
		Assert.Equal( spline.MaxT, spline.ReParamStoT( spline.Length ), 3 );
	}

	[Fact]
	public void ForwardDistanceWrapsRoundTheLoop()
	{
		LoadTrack( false );
		TrackSpline south = GameObject.Find( "Spline01" ).GetComponent<TrackSpline>();
		TrackSpline north = GameObject.Find( "Spline02" ).GetComponent<TrackSpline>();
		TrackHub hubB = GameObject.Find( "HubB" ).GetComponent<TrackHub>();
		float lap = south.Length + north.Length + 4.0f * Example.Stage.c_hubRadius;

		TrackLocation behind = LocationAt( new Vector3( -20.0f, 0.0f, -30.0f ) );
		TrackLocation ahead = LocationAt( new Vector3( 20.0f, 0.0f, -30.0f ) );

		Assert.Equal( 40.0f, TrackUtils.ForwardDistance( behind, ahead ), c_searchTolerance );
		Assert.Equal( lap - 40.0f, TrackUtils.ForwardDistance( ahead, behind ), c_searchTolerance );
		Assert.Equal( 40.0f, TrackUtils.MinDistance( behind, ahead ), c_searchTolerance );
		Assert.Equal( -40.0f, TrackUtils.MinDistance( ahead, behind ), c_searchTolerance );

		// From the centre of a hub, out along its outgoing spline
		int sector = hubB.SectorOf( north, true );
		TrackLocation hubCentre = new TrackLocation( hubB, Example.Stage.c_hubRadius, sector );
		Assert.Equal( Example.Stage.c_hubRadius + north.ReParamTtoS( 1.0f ), TrackUtils.ForwardDistance( hubCentre, new TrackLocation( north, 1.0f ) ), 2 );

		Assert.True( float.IsNaN( TrackUtils.ForwardDistance( behind, new TrackLocation() ) ) );
	}

	[Fact]
	public void TraverserFollowsTheLoopThroughTheHubs()
	{
		LoadTrack( false );
		TrackTraverser traverser = new TrackTraverser( new Vector3( 0.0f, 0.0f, -30.0f ) );

		// Stepping a unit ahead along the track each move, as the pursuer does
		List<string> pieces = new List<string> { traverser.CurrentTrackSpline.name };
		for ( int i = 0; i != 300; ++i )
		{
			Vector3 point, tangent, normal;
			float width;
			traverser.GetInfo( out point, out tangent, out normal, out width );
			traverser.Move( point + tangent.normalized );

			string piece = ( traverser.CurrentTrackSpline != null ) ? traverser.CurrentTrackSpline.name : traverser.CurrentTrackHub.name;
			if ( piece != pieces[pieces.Count - 1] )
			{
				pieces.Add( piece );
			}
		}

		Assert.Equal( new[] { "Spline01", "HubB", "Spline02", "HubA", "Spline01" }, pieces );
	}

	[Fact]
	public void ReversedTrackGivesTheMirroredAnswers()
	{
		Vector3 west = new Vector3( -20.0f, 0.0f, -30.0f );
		Vector3 east = new Vector3( 20.0f, 0.0f, -30.0f );
		Vector3 beside = new Vector3( 10.0f, 0.0f, -27.0f );

		LoadTrack( false );
		float westToEast = TrackUtils.ForwardDistance( LocationAt( west ), LocationAt( east ) );
		float eastToWest = TrackUtils.ForwardDistance( LocationAt( east ), LocationAt( west ) );
		TrackLocation besideLocation = LocationAt( beside );
		float besideS = besideLocation.m_spline.ReParamTtoS( besideLocation.m_t );
		float length = besideLocation.m_spline.Length;

		LoadTrack( true );
		TrackSpline south = GameObject.Find( "Spline01" ).GetComponent<TrackSpline>();
		TrackHub hubA = GameObject.Find( "HubA" ).GetComponent<TrackHub>();
		TrackHub hubB = GameObject.Find( "HubB" ).GetComponent<TrackHub>();

		Assert.Equal( eastToWest, TrackUtils.ForwardDistance( LocationAt( west ), LocationAt( east ) ), c_searchTolerance );
		Assert.Equal( westToEast, TrackUtils.ForwardDistance( LocationAt( east ), LocationAt( west ) ), c_searchTolerance );

		TrackLocation reversed = LocationAt( beside );
		Assert.Same( south, reversed.m_spline );
		Assert.Equal( length - besideS, south.ReParamTtoS( reversed.m_t ), c_searchTolerance );
		Assert.Equal( 0.6f, LateralProp( south, reversed.m_t, beside ), 2 );
		// The same ground: the outside (now on the left) is still the raised side
		Assert.Equal( 0.8f, south.HeightAt( reversed.m_t, -1.0f ), 3 );

		Assert.Same( hubB, south.HubAtHead );
		Assert.Same( hubA, south.HubAtTail );
		Assert.Equal( new[] { south }, hubB.outgoingSplines );

		TrackEdgeData edges = south.GetComponent<TrackEdgeData>();
		Assert.Equal( 3.0f, edges.m_outerWallData[0].m_t );
		Assert.Equal( TrackEdgeType.Grass, edges.GetOuterWallType( 2.0f ) );
	}

	// A loop that forks (seen from above): the finish straight Spline3 runs east from HubA to HubB,
	// Spline4 on to HubC, where the track splits into two parallel branches (Spline2 and Spline5)
	// that meet again at HubD, and Spline1 runs back to HubA. Their names (and so their Index
	// order) are not the order of the route.
	static void BuildForkedTrack()
	{
		TrackHub a = ForkHub( "HubA", new Vector3( 0.0f, 0.0f, 0.0f ) );
		TrackHub b = ForkHub( "HubB", new Vector3( 60.0f, 0.0f, 0.0f ) );
		TrackHub c = ForkHub( "HubC", new Vector3( 120.0f, 0.0f, -40.0f ) );
		TrackHub d = ForkHub( "HubD", new Vector3( 60.0f, 0.0f, -80.0f ) );
		ForkSpline( "Spline3", a, b, new Vector3( 6.0f, 0.0f, 0.0f ), new Vector3( 30.0f, 0.0f, 0.0f ), new Vector3( 54.0f, 0.0f, 0.0f ) );
		ForkSpline( "Spline4", b, c, new Vector3( 66.0f, 0.0f, 0.0f ), new Vector3( 105.0f, 0.0f, -15.0f ), new Vector3( 118.0f, 0.0f, -34.0f ) );
		ForkSpline( "Spline2", c, d, new Vector3( 116.0f, 0.0f, -45.0f ), new Vector3( 95.0f, 0.0f, -65.0f ), new Vector3( 66.0f, 0.0f, -79.0f ) );
		ForkSpline( "Spline5", c, d, new Vector3( 124.0f, 0.0f, -45.0f ), new Vector3( 105.0f, 0.0f, -90.0f ), new Vector3( 65.0f, 0.0f, -84.0f ) );
		ForkSpline( "Spline1", d, a, new Vector3( 54.0f, 0.0f, -80.0f ), new Vector3( 20.0f, 0.0f, -50.0f ), new Vector3( 0.0f, 0.0f, -6.0f ) );

		// The line of the fork's first layout, kept in the scene at a lower priority, before the
		// line in use
		ForkFinishLine( "OldFinishLine", new Vector3( 60.0f, 0.0f, -40.0f ), -1 );
		ForkFinishLine( "FinishLine", new Vector3( 30.0f, 0.0f, 0.0f ), 0 );
	}

	static void ForkFinishLine( string _name, Vector3 _position, int _priority )
	{
		GameObject finish = new GameObject( _name );
		finish.tag = "Finish";
		finish.transform.position = _position;
		FinishLine line = finish.AddComponent<FinishLine>();
		line.m_priority = _priority;
		line.m_spawnVehicles = false;
		line.m_disableRendering = true;
	}

	static TrackHub ForkHub( string _name, Vector3 _position )
	{
		GameObject go = new GameObject( _name );
		go.transform.position = _position;
		TrackHub hub = go.AddComponent<TrackHub>();
		hub.m_radius = 6.0f;
		return hub;
	}

	// Each node faces along the line through its neighbours
	static void ForkSpline( string _name, TrackHub _head, TrackHub _tail, params Vector3[] _points )
	{
		TrackSpline spline = new GameObject( _name ).AddComponent<TrackSpline>();
		spline.m_hubAtHead = _head;
		spline.m_hubAtTail = _tail;
		spline.m_nodes = new TrackNode[_points.Length];
		for ( int i = 0; i != _points.Length; ++i )
		{
			TrackNode node = new TrackNode();
			node.position = _points[i];
			node.rotation = Quaternion.LookRotation( _points[Mathf.Min( i + 1, _points.Length - 1 )] - _points[Mathf.Max( i - 1, 0 )] );
			node.width = 5.0f;
			node.tangentScale = 20.0f;
			spline.m_nodes[i] = node;
		}
	}

	[Fact]
	public void FinishLineInUseNumbersTheRoutesWaypointsAndLeavesTheForkOut()
	{
		EngineHost.RegisterScene( "ForkedTrack", BuildForkedTrack );
		EngineHost.LoadScene( "ForkedTrack" );
		Frames( 1 );

		FinishLine finish = FinishLine.Get();
		Assert.Equal( "FinishLine", finish.name );
		Assert.Null( GameObject.Find( "OldFinishLine" ) );
		Assert.Equal( "Spline3", finish.TrackSpline.name );
		Assert.Equal( 6, finish.NumWaypoints );
		Dictionary<string, int> waypoints = new Dictionary<string, int>();
		foreach ( TrackSpline spline in TrackSpline.All )
		{
			waypoints[spline.name] = spline.Waypoint;
		}
		Assert.Equal( new Dictionary<string, int> { { "Spline3", 0 }, { "Spline4", 2 }, { "Spline1", 4 }, { "Spline2", -1 }, { "Spline5", -1 } }, waypoints );

		// Sorting its own copy into route order leaves the shared list in Index order
		TrackSpline[] all = TrackSpline.All;
		Assert.Equal( new[] { "Spline1", "Spline2", "Spline3", "Spline4", "Spline5" }, System.Array.ConvertAll( all, _spline => _spline.name ) );
		Assert.Equal( new[] { 0, 1, 2, 3, 4 }, System.Array.ConvertAll( all, _spline => _spline.Index ) );
	}
}
