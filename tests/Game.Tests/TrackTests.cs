using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TrackTests : GameTest
{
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
