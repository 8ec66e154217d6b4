// The track part of the stage: the track scene a race loads ("Track01"), a small closed loop of
// two splines joined at two hubs, seen from above:
//
//   HubA (-40,0,0)  <--- Spline02 (north, z = 30, running west) ---  HubB (40,0,0)
//        |                                                                ^
//        +------ Spline01 (south, z = -30, running east, finish) -------->+
//
// with a finish line across Spline01 at (0,0,-30) and a grapple point inside each corner (each a
// child of its spline). The surface is banked toward the outside (the right of the direction of
// travel) and evenly lit (TrackLighting on each spline and hub). Node positions are in world space.
// Around it: the sun (the light tagged MainLight), water inside the loop, two light shafts and
// the wind-blown snow.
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

			// The scene's own ambient light, as each scene file holds its own
			UnityEngine.RenderSettings.ambientLight = new Color( 0.2f, 0.2f, 0.2f, 1.0f );
			GameObject sun = new GameObject( "Sun" );
			sun.tag = "MainLight";
			sun.transform.rotation = Quaternion.Euler( 50.0f, 30.0f, 0.0f );
			Light light = sun.AddComponent<Light>();
			light.type = LightType.Directional;
			light.color = new Color( 1.0f, 0.95f, 0.85f, 1.0f );

			Material sea = new Material( Shader.Find( "Water" ) );
			GameObject water = new GameObject( "Water" );
			water.transform.position = new Vector3( 0.0f, -2.0f, 0.0f );
			water.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			water.AddComponent<MeshRenderer>().sharedMaterial = sea;
			WaterAnimator animator = water.AddComponent<WaterAnimator>();
			animator.m_material = sea;
			animator.m_frames = new[] { new Texture2D( 1, 1 ), new Texture2D( 1, 1 ) };
			animator.m_tint = Color.white;
			animator.m_scrollRate = new Vector2( 0.05f, 0.0f );
			animator.m_frameRate = 8.0f;

			Material shaft = new Material( Shader.Find( "LightShaft" ) );
			foreach ( Vector3 place in new[] { new Vector3( -15.0f, 10.0f, 0.0f ), new Vector3( 15.0f, 10.0f, 0.0f ) } )
			{
				GameObject go = new GameObject( "LightShaft" );
				go.transform.position = place;
				go.AddComponent<MeshRenderer>().sharedMaterial = shaft;
				go.AddComponent<LightShaft>().m_verticalAngle = 50.0f;
			}

			new GameObject( "WindSnow" ).AddComponent<WindSnow>();
		}

		// Even light all over a spline or hub: a 2 x 2 grid of white at the bake's unit boost
		static void AddLighting( GameObject _go )
		{
			TrackLighting lighting = _go.AddComponent<TrackLighting>();
			lighting.m_numCoarseSamplesX = 2;
			lighting.m_numCoarseSamplesY = 2;
			lighting.m_coarseSamples = new Color32[4];
			for ( int i = 0; i < 4; ++i )
			{
				lighting.m_coarseSamples[i] = new Color32( 255, 255, 255, 64 );
			}
		}

		static TrackHub NewHub( string _name, Vector3 _position )
		{
			GameObject go = new GameObject( _name );
			go.transform.position = _position;
			AddLighting( go );
			TrackHub hub = go.AddComponent<TrackHub>();
			hub.m_radius = c_hubRadius;
			return hub;
		}

		// _nodes: position, direction of travel, in turn
		static TrackSpline NewSpline( string _name, TrackHub _head, TrackHub _tail, TrackCrossSection _crossSection, params Vector3[] _nodes )
		{
			GameObject go = new GameObject( _name );
			AddLighting( go );
			TrackSpline spline = go.AddComponent<TrackSpline>();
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
