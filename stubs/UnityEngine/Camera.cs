// Stand-in for the game engine's Camera (UnityEngine) and CameraClearFlags: holds its settings,
// computes its projections for real (perspective or orthographic, aspect from the screen or its
// target texture), and registers while enabled for Camera.main and Camera.allCameras. Nothing is
// drawn; the render pass only sends the camera messages and works out what each camera sees.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		internal static readonly List<Camera> s_enabled = new List<Camera>();

		float m_aspect = -1.0f;

		internal override void OnEngineEnable()
		{
			if ( !s_enabled.Contains( this ) )
			{
				s_enabled.Add( this );
			}
		}

		internal override void OnEngineDisable()
		{
			s_enabled.Remove( this );
		}

		internal override void OnEngineDestroy()
		{
			s_enabled.Remove( this );
		}

		// The enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach ( Camera c in s_enabled )
				{
					if ( c != null && c.CompareTag( "MainCamera" ) )
					{
						return c;
					}
				}
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get { return s_enabled.FindAll( c => c != null ).ToArray(); }
		}

		public static int allCamerasCount
		{
			get { return allCameras.Length; }
		}

		// The camera rendering now (set only inside the render pass).
		public static Camera current { get; internal set; }

		public float fieldOfView { get; set; } = 60.0f;

		public float fov
		{
			get { return fieldOfView; }
			set { fieldOfView = value; }
		}

		public float nearClipPlane { get; set; } = 0.3f;

		public float near
		{
			get { return nearClipPlane; }
			set { nearClipPlane = value; }
		}

		public float farClipPlane { get; set; } = 1000.0f;

		public float far
		{
			get { return farClipPlane; }
			set { farClipPlane = value; }
		}

		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5.0f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public Color backgroundColor { get; set; } = new Color( 0.192f, 0.302f, 0.475f, 0.02f );

		public RenderTexture targetTexture { get; set; }

		public bool useOcclusionCulling { get; set; } = true;

		public float[] layerCullDistances { get; set; } = new float[32];

		// The normalised viewport rectangle.
		public Rect rect { get; set; } = new Rect( 0.0f, 0.0f, 1.0f, 1.0f );

		float TargetWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		float TargetHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				return new Rect( r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight );
			}
			set { rect = new Rect( value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight ); }
		}

		public float pixelWidth
		{
			get { return pixelRect.width; }
		}

		public float pixelHeight
		{
			get { return pixelRect.height; }
		}

		// Width over height of the pixel rectangle, unless a script set it.
		public float aspect
		{
			get
			{
				if ( m_aspect > 0.0f )
				{
					return m_aspect;
				}
				Rect p = pixelRect;
				return p.height > 0.0f ? p.width / p.height : 1.0f;
			}
			set { m_aspect = value; }
		}

		public void ResetAspect()
		{
			m_aspect = -1.0f;
		}

		public Vector3 velocity
		{
			get { return Vector3.zero; }
		}

		// The camera looks down its -z in camera space (OpenGL convention), so forward is negated.
		public Matrix4x4 worldToCameraMatrix
		{
			get { return Matrix4x4.Scale( new Vector3( 1.0f, 1.0f, -1.0f ) ) * Matrix4x4.TRS( transform.position, transform.rotation, Vector3.one ).inverse; }
		}

		public Matrix4x4 cameraToWorldMatrix
		{
			get { return worldToCameraMatrix.inverse; }
		}

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if ( orthographic )
				{
					float h = orthographicSize;
					float w = h * aspect;
					return Matrix4x4.Ortho( -w, w, -h, h, nearClipPlane, farClipPlane );
				}
				return Matrix4x4.Perspective( fieldOfView, aspect, nearClipPlane, farClipPlane );
			}
		}

		public void CopyFrom( Camera _other )
		{
			if ( _other == null )
			{
				Debug.LogError( "Camera.CopyFrom: the other camera is null" );
				return;
			}
			fieldOfView = _other.fieldOfView;
			nearClipPlane = _other.nearClipPlane;
			farClipPlane = _other.farClipPlane;
			orthographic = _other.orthographic;
			orthographicSize = _other.orthographicSize;
			depth = _other.depth;
			cullingMask = _other.cullingMask;
			clearFlags = _other.clearFlags;
			backgroundColor = _other.backgroundColor;
			targetTexture = _other.targetTexture;
			rect = _other.rect;
			m_aspect = _other.m_aspect;
			useOcclusionCulling = _other.useOcclusionCulling;
			layerCullDistances = (float[])_other.layerCullDistances.Clone();
			transform.position = _other.transform.position;
			transform.rotation = _other.transform.rotation;
		}

		// x and y in 0..1 across the viewport, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint( Vector3 _position )
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint( _position );
			Vector4 clip = projectionMatrix * new Vector4( view.x, view.y, view.z, 1.0f );
			float w = clip.w == 0.0f ? 1e-7f : clip.w;
			return new Vector3( ( clip.x / w + 1.0f ) * 0.5f, ( clip.y / w + 1.0f ) * 0.5f, -view.z );
		}

		public Vector3 WorldToScreenPoint( Vector3 _position )
		{
			return ViewportToScreenPoint( WorldToViewportPoint( _position ) );
		}

		public Vector3 ViewportToScreenPoint( Vector3 _position )
		{
			Rect p = pixelRect;
			return new Vector3( p.x + _position.x * p.width, p.y + _position.y * p.height, _position.z );
		}

		public Vector3 ScreenToViewportPoint( Vector3 _position )
		{
			Rect p = pixelRect;
			return new Vector3( p.width == 0.0f ? 0.0f : ( _position.x - p.x ) / p.width, p.height == 0.0f ? 0.0f : ( _position.y - p.y ) / p.height, _position.z );
		}

		// The point at the viewport position, _position.z in front of the camera.
		public Vector3 ViewportToWorldPoint( Vector3 _position )
		{
			float x = _position.x * 2.0f - 1.0f;
			float y = _position.y * 2.0f - 1.0f;
			Vector3 view;
			if ( orthographic )
			{
				view = new Vector3( x * orthographicSize * aspect, y * orthographicSize, -_position.z );
			}
			else
			{
				float tanHalf = Mathf.Tan( fieldOfView * Mathf.Deg2Rad * 0.5f );
				view = new Vector3( x * tanHalf * aspect * _position.z, y * tanHalf * _position.z, -_position.z );
			}
			return cameraToWorldMatrix.MultiplyPoint( view );
		}

		public Vector3 ScreenToWorldPoint( Vector3 _position )
		{
			return ViewportToWorldPoint( ScreenToViewportPoint( _position ) );
		}

		// A ray from the near plane through the viewport position.
		public Ray ViewportPointToRay( Vector3 _position )
		{
			Vector3 origin = ViewportToWorldPoint( new Vector3( _position.x, _position.y, nearClipPlane ) );
			Vector3 direction = orthographic ? transform.forward : origin - transform.position;
			return new Ray( origin, direction );
		}

		public Ray ScreenPointToRay( Vector3 _position )
		{
			return ViewportPointToRay( ScreenToViewportPoint( _position ) );
		}

		// Whether the world box is inside this camera's frustum (and its layer in the culling mask).
		internal bool Sees( int _layer, Bounds _bounds )
		{
			if ( ( cullingMask & ( 1 << _layer ) ) == 0 )
			{
				return false;
			}
			Matrix4x4 m = projectionMatrix * worldToCameraMatrix;
			Vector3 c = _bounds.center;
			Vector3 e = _bounds.extents;
			int[] outside = new int[6];
			for ( int i = 0; i < 8; ++i )
			{
				Vector3 p = c + new Vector3( ( i & 1 ) == 0 ? -e.x : e.x, ( i & 2 ) == 0 ? -e.y : e.y, ( i & 4 ) == 0 ? -e.z : e.z );
				Vector4 clip = m * new Vector4( p.x, p.y, p.z, 1.0f );
				outside[0] += clip.x < -clip.w ? 1 : 0;
				outside[1] += clip.x > clip.w ? 1 : 0;
				outside[2] += clip.y < -clip.w ? 1 : 0;
				outside[3] += clip.y > clip.w ? 1 : 0;
				outside[4] += clip.z < -clip.w ? 1 : 0;
				outside[5] += clip.z > clip.w ? 1 : 0;
			}
			return Array.IndexOf( outside, 8 ) < 0;
		}
	}
}
