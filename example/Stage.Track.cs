// The track part of the stage: the track scene a race loads ("Track01"), a small closed loop of
// two splines joined at two hubs, seen from above:
//
//   HubA (-40,0,0)  <--- Spline02 (north, z = 30, running west) ---  HubB (40,0,0)
//        |                                                                ^
//        +------ Spline01 (south, z = -30, running east, finish) -------->+
//
// with a finish line across Spline01 at (0,0,-30) and a grapple point inside each corner (each a
// child of its spline). The surface is banked toward the outside (the right of the direction of
// travel). Node positions are in world space.
using UnityEngine;

namespace Example
{
	public static partial class Stage
	{
		public const string c_trackScene = "Track01";
		public const float c_hubRadius = 6.0f;
		public const float c_trackHalfWidth = 5.0f;

		static partial void RegisterTrack()
		{
			EngineHost.RegisterScene( c_trackScene, BuildTrack );
		}

		// Builds the track into the scene being built
		public static void BuildTrack()
		{
			TrackCrossSection banked = ScriptableObject.CreateInstance<TrackCrossSection>();
			banked.curve = new AnimationCurve( new Keyframe( -1.0f, 0.0f ), new Keyframe( 0.0f, 0.0f ), new Keyframe( 1.0f, 0.8f ) );

			TrackHub hubA = NewHub( "HubA", new Vector3( -40.0f, 0.0f, 0.0f ) );
			TrackHub hubB = NewHub( "HubB", new Vector3( 40.0f, 0.0f, 0.0f ) );

			TrackSpline south = NewSpline( "Spline01", hubA, hubB, banked,
				new Vector3( -40.0f, 0.0f, -c_hubRadius ), -Vector3.forward,
				new Vector3( -30.0f, 0.0f, -30.0f ), Vector3.right,
				new Vector3( 0.0f, 0.0f, -30.0f ), Vector3.right,
				new Vector3( 30.0f, 0.0f, -30.0f ), Vector3.right,
				new Vector3( 40.0f, 0.0f, -c_hubRadius ), Vector3.forward );

			TrackSpline north = NewSpline( "Spline02", hubB, hubA, banked,
				new Vector3( 40.0f, 0.0f, c_hubRadius ), Vector3.forward,
				new Vector3( 30.0f, 0.0f, 30.0f ), -Vector3.right,
				new Vector3( 0.0f, 0.0f, 30.0f ), -Vector3.right,
				new Vector3( -30.0f, 0.0f, 30.0f ), -Vector3.right,
				new Vector3( -40.0f, 0.0f, c_hubRadius ), -Vector3.forward );

			GameObject finish = new GameObject( "FinishLine" );
			finish.tag = "Finish";
			finish.transform.position = new Vector3( 0.0f, 0.0f, -30.0f );
			finish.AddComponent<FinishLine>();

			// Usable over the corner's half of the spline (node-index t), forward and reversed
			NewGrapplePoint( "GrapplePoint01", south, new Vector3( -28.0f, 0.0f, -18.0f ), 0.0f, 1.5f );
			NewGrapplePoint( "GrapplePoint02", south, new Vector3( 28.0f, 0.0f, -18.0f ), 2.5f, 4.0f );
			NewGrapplePoint( "GrapplePoint03", north, new Vector3( 28.0f, 0.0f, 18.0f ), 0.0f, 1.5f );
			NewGrapplePoint( "GrapplePoint04", north, new Vector3( -28.0f, 0.0f, 18.0f ), 2.5f, 4.0f );
		}

		static TrackHub NewHub( string _name, Vector3 _position )
		{
			GameObject go = new GameObject( _name );
			go.transform.position = _position;
			TrackHub hub = go.AddComponent<TrackHub>();
			hub.m_radius = c_hubRadius;
			return hub;
		}

		// _nodes: position, direction of travel, in turn
		static TrackSpline NewSpline( string _name, TrackHub _head, TrackHub _tail, TrackCrossSection _crossSection, params Vector3[] _nodes )
		{
			TrackSpline spline = new GameObject( _name ).AddComponent<TrackSpline>();
			spline.m_hubAtHead = _head;
			spline.m_hubAtTail = _tail;
			spline.m_nodes = new TrackNode[_nodes.Length / 2];
			for ( int i = 0; i != spline.m_nodes.Length; ++i )
			{
				TrackNode node = new TrackNode();
				node.position = _nodes[i * 2];
				node.rotation = Quaternion.LookRotation( _nodes[i * 2 + 1] );
				node.width = c_trackHalfWidth;
				node.tangentScale = 28.0f;
				node.crossSection = _crossSection;
				spline.m_nodes[i] = node;
			}
			return spline;
		}

		static void NewGrapplePoint( string _name, TrackSpline _spline, Vector3 _position, float _startProp, float _endProp )
		{
			GameObject go = new GameObject( _name );
			go.tag = "GrapplePoint";
			go.transform.parent = _spline.transform;
			go.transform.position = _position;
			float maxT = _spline.m_nodes.Length - 1;
			GrapplePoint point = go.AddComponent<GrapplePoint>();
			point.startProp = _startProp;
			point.endProp = _endProp;
			point.startPropReversed = maxT - _endProp;
			point.endPropReversed = maxT - _startProp;
		}
	}
}
