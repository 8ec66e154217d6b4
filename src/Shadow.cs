using System;

using UnityEngine;

/// <summary>
/// Projects one textured quad per light from the vehicle onto the track. The quad picks the sheet
/// frame that matches the vehicle's heading relative to the light.
/// </summary>
public class Shadow : MonoBehaviour
{
	public static bool s_enableNightShadows  = false;
	public static float s_lightVerticalAngle = 27.5f;
	public static float s_casterHalfWidth    = 2.5f;
	public static float s_casterYMin         = -1.25f;
	public static float s_casterYMax         = 2.0f;

	public static int s_numAngleFrames       = 64;
	public static int s_numAngleFramesPerRow = 16;
	public static int s_numObjects           = 4;
	/// <summary>
	/// With 64 frames and 16 per row this gives 4 rows for each object. CeilToInt allows a partial
	/// last row.
	/// </summary>
	public static int s_numAngleFrameRows    = Mathf.CeilToInt( ( float )s_numAngleFrames / ( float )s_numAngleFramesPerRow );

	private static float s_numAngleFramesF       = ( float )s_numAngleFrames;
	/// <summary>
	/// This turns degrees into frame units. For example, 90 degrees times 64/360 gives 16.
	/// </summary>
	private static float s_numAngleFramesF360    = s_numAngleFramesF / 360.0f;
	private static float s_numAngleFramesPerRowF = ( float )s_numAngleFramesPerRow;
	private static float s_numAngleFramesPerRowFRecip = 1.0f / s_numAngleFramesPerRowF;
	/// <summary>
	/// The sheet stacks s_numObjects blocks of rows. With the defaults that is 4 × 4 = 16 rows, and
	/// each row is 1/16 of V.
	/// </summary>
	private static int   s_numRows               = s_numAngleFrameRows * s_numObjects;
	private static float s_numRowsF              = ( float )s_numRows;
	private static float s_numRowsFRecip         = 1.0f / s_numRowsF;
	private static int   s_numNightShadows       = 2;

	private struct ShadowData
	{
		public float   m_lightAngleY;
		public Vector3 m_lightDir;
		public Vector3 m_offset0;
		public Vector3 m_offset1;
		public Vector3 m_offset2;
		public Vector3 m_offset3;
		public float   m_lightDirComp;
		public float   m_lightDirCompRecip;

		public float m_trackHeight;
		public float m_height0;
		public float m_height1;
		public float m_height2;
		public float m_height3;

		public Color m_colour;
	}
	private ShadowData[] m_shadowData;

	private void Awake()
	{
		// Register with the shadow manager.
		m_manager = ShadowManager.Register();
		++m_numRegistrations;
		// A second registration is made for each extra night light. The count should match
		// m_shadowData.Length in Start; OnDestroy unregisters as many as were made here.
		if( SceneSettings.RenderSettings.m_night && s_enableNightShadows )
		{
			for( int i = 1; i < s_numNightShadows; i++ )
			{
				m_manager = ShadowManager.Register();
				++m_numRegistrations;
			}
		}

		// Cache transform.
		m_transform = transform;
	}

	private void OnDestroy()
	{
		// Unregister from the shadow manager.
		for( int i = 0; i < m_numRegistrations; ++i )
		{
			// One unregister call for each registration made in Awake, even if Start never ran.
			m_manager.Unregister();
		}
		m_manager = null;
		m_shadowData = null;
	}

	private void Start()
	{
		if( SceneSettings.RenderSettings.m_night && s_enableNightShadows )
		{
			// One entry for each night light; Start and SetAlpha give each a light angle and a colour.
			m_shadowData = new ShadowData[ s_numNightShadows ];
		}
		else
		{
			m_shadowData = new ShadowData[ 1 ];
		}

		float lightAngleY = 0.0f;
		GameObject go = GameObject.FindGameObjectWithTag( "MainLight" );
		if( go != null )
		{
			lightAngleY = go.transform.rotation.eulerAngles.y;
		}

		// The night lights stand evenly round the car, the first along the main light.
		for( int i = 0; i < m_shadowData.Length; ++i )
		{
			SetLightAngleY( lightAngleY + ( 360.0f * i ) / m_shadowData.Length, i );
		}
		// SetAlpha is called again because an earlier call, made before m_shadowData existed, only
		// stored the alpha.
		SetAlpha( m_alpha );
	}

	private void SetLightAngleY( float _lightAngleY, int _index )
	{
		float tiltDownAngle = s_lightVerticalAngle;
		m_shadowData[ _index ].m_lightAngleY = _lightAngleY;
		float lightAngleZ = 0.0f;
		// The pitch s_lightVerticalAngle tilts the forward vector downward, so m_lightDir.y is
		// negative. The recip taken from it at the end of this method is therefore finite.
		m_shadowData[ _index ].m_lightDir = Quaternion.Euler( tiltDownAngle, m_shadowData[ _index ].m_lightAngleY, lightAngleZ ) * Vector3.forward;

		// Calc normal
		Vector3 stretchDir    = Vector3.Cross( Vector3.up, m_shadowData[ _index ].m_lightDir ).normalized;
		// stretchDir is horizontal and perpendicular to the light. planarXZ is perpendicular to
		// both, so the quad faces along the light.
		Vector3 planarXZ      = Vector3.Cross( m_shadowData[ _index ].m_lightDir, stretchDir ).normalized;
		Vector3 shadowSVector = stretchDir * s_casterHalfWidth;
		Vector3 shadowTVectorMin = planarXZ * s_casterYMin;
		Vector3 shadowTVectorMax = planarXZ * s_casterYMax;
		// The order of the corners is top-left, top-right, bottom-left, bottom-right. The UV order
		// set in AddShadow relies on it.
		m_shadowData[ _index ].m_offset0 = -shadowSVector + shadowTVectorMax;
		m_shadowData[ _index ].m_offset1 = +shadowSVector + shadowTVectorMax;
		m_shadowData[ _index ].m_offset2 = -shadowSVector + shadowTVectorMin;
		m_shadowData[ _index ].m_offset3 = +shadowSVector + shadowTVectorMin;

		// The whole quad moves back along the light by the half-width before it is projected.
		Vector3 stretchOffset = m_shadowData[ _index ].m_lightDir * s_casterHalfWidth;
		m_shadowData[ _index ].m_offset0 -= stretchOffset;
		m_shadowData[ _index ].m_offset1 -= stretchOffset;
		m_shadowData[ _index ].m_offset2 -= stretchOffset;
		m_shadowData[ _index ].m_offset3 -= stretchOffset;

		m_shadowData[ _index ].m_lightDirComp = m_shadowData[ _index ].m_lightDir.y;
		m_shadowData[ _index ].m_lightDirCompRecip = 1.0f / m_shadowData[ _index ].m_lightDirComp;
	}

	private void SetLightTargetMul( float _targetMul, int _index )
	{
		m_shadowData[ _index ].m_colour = Color.white;
		RenderSettings renderSettings = SceneSettings.RenderSettings;
		if( renderSettings )
		{
			m_shadowData[ _index ].m_colour = renderSettings.m_vehicleShadowColour;
			// The colour is inverted, so the shadow value works as an amount to subtract rather
			// than a tint.
			m_shadowData[ _index ].m_colour.r = 1.0f - m_shadowData[ _index ].m_colour.r;
			m_shadowData[ _index ].m_colour.g = 1.0f - m_shadowData[ _index ].m_colour.g;
			m_shadowData[ _index ].m_colour.b = 1.0f - m_shadowData[ _index ].m_colour.b;
		}
		// targetMul comes from Lerp(1, 0.3, alpha). Alpha 0 gives colour × 0, and alpha 1 gives
		// colour × 0.7.
		m_shadowData[ _index ].m_colour *= 1.0f - _targetMul;
	}

	public void SetAlpha( float _alpha )
	{
		m_alpha = _alpha;
		if( m_shadowData != null )
		{
			for( int i = 0; i < m_shadowData.Length; ++i )
			{
				SetLightTargetMul( Mathf.Lerp( 1.0f, 0.3f, _alpha ), i );
			}
		}
	}

	public void SetTrackData( TrackSpline _trackSpline, float _trackT, TrackHub _trackHub, int _trackHubSector )
	{
		m_trackSpline = _trackSpline;
		m_trackT = _trackT;
		m_trackHub = _trackHub;
		m_trackHubSector = _trackHubSector;

		// An off-screen renderer resets the counter to -1. The next visible call makes it 0, which
		// passes the &3 test, so corner heights are refreshed straight away.
		if( Renderer != null && !Renderer.isVisible )
		{
			m_distributor = -1;
			return;
		}
		m_distributor++;

		if( m_renderEnable )
		{
			for( int i = 0; i < m_shadowData.Length; ++i )
			{
				AddShadow( ref m_shadowData[ i ] );
			}
		}
	}

	private void AddShadow( ref ShadowData shadowData )
	{
		Vector3[] vertices;
		Vector2[] uvsAngle;
		Vector2[] uvsAngle2;
		Color   [] cols;
		int index = m_manager.AddShadow( out vertices, out uvsAngle, out uvsAngle2, out cols );

		Vector3 origin = m_transform.position;
		Vector3 corner0 = origin + shadowData.m_offset0;
		Vector3 corner1 = origin + shadowData.m_offset1;
		Vector3 corner2 = origin + shadowData.m_offset2;
		Vector3 corner3 = origin + shadowData.m_offset3;
		if( m_trackSpline != null || m_trackHub != null )
		{
			Vector3 posTrack, xVec, yVec;
			float width;
			if( m_trackSpline != null )
			{
				m_trackSpline.InfoAtT( m_trackT, out posTrack, out xVec, out yVec, out width );
			}
			else
			{
				m_trackHub.InfoAt( m_trackT, m_trackHubSector, out posTrack, out xVec, out yVec, out width );
			}

			// Lateral positions are measured along yVec relative to the track point. Dividing by
			// width gives the normalised X that HeightAt takes.
			float minX = Vector3.Dot( posTrack, yVec );
			float originX = Vector3.Dot( origin, yVec );
			float offsetX = originX - minX;

			float trackWidthRecip = 1.0f / width;
			float transformTrackX = offsetX * trackWidthRecip;

			// Cache height at vehicle pos.
			if( m_trackSpline != null )
			{
				shadowData.m_trackHeight = m_trackSpline.HeightAt( m_trackT, transformTrackX );
			}
			else
			{
				shadowData.m_trackHeight = m_trackHub.HeightAt( transformTrackX );
			}

			Vector3 trackNormal = Vector3.Cross( xVec, yVec ).normalized;
			Vector3 trackPos;
			trackPos.x = posTrack.x;
			trackPos.y = posTrack.y + shadowData.m_trackHeight;
			trackPos.z = posTrack.z;

			// Use plane equation to calculate the intersection with the track plane approx.
			// Note: The origin of your plane can be anywhere within the plane so I used position at the crude approx intersection.

			//  x,y,z - A point on the plane = trackPos.
			//  ( x - x0 ) * nx + ( y - y0 ) * ny + ( z - z0 ) * nz = 0.0f
			//  nx*x - nx*x0 + ny*y - ny*y0 + nz*z - nz*z0 = 0.0f;
			//  nx*x + ny*y + nz*z = nx*x0 + ny*y0 + nz*z0;
			//  D = nx*x0 + ny*y0 + nz*z0 = Vector3.Dot( trackNormal, trackPos )

			//  distance along ray:
			//  xn*t - xn*x0 + yn*t - yn*y0 + zn*t - zn*z0 = 0.0f;
			//  xn*t + yn*t + zn*t = xn*x0 + yn*y0 + zn*z0;
			//  t * ( xn + yn + zn ) = xn*x0 + yn*y0 + zn*z0;
			//  t = ( xn*x0 + yn*y0 + zn*z0 ) / ( xn + yn + zn );

			Vector3 toTrackOrigin0 = corner0 - trackPos;
			Vector3 toTrackOrigin1 = corner1 - trackPos;
			Vector3 toTrackOrigin2 = corner2 - trackPos;
			Vector3 toTrackOrigin3 = corner3 - trackPos;
			float rayDotNormal = Vector3.Dot( shadowData.m_lightDir, trackNormal );
			// If the light runs parallel to the track plane this divides by zero, and the corners
			// become infinite.
			float rayDotNormalRecip = 1.0f / rayDotNormal;

			float toTrackOriginDist0 = Vector3.Dot( toTrackOrigin0, trackNormal );
			// Each corner slides back along the light by its signed distance to the plane, divided
			// by the light's component along the normal, so it lands on the track plane.
			corner0 -= shadowData.m_lightDir * ( toTrackOriginDist0 * rayDotNormalRecip );

			float toTrackOriginDist1 = Vector3.Dot( toTrackOrigin1, trackNormal );
			corner1 -= shadowData.m_lightDir * ( toTrackOriginDist1 * rayDotNormalRecip );

			float toTrackOriginDist2 = Vector3.Dot( toTrackOrigin2, trackNormal );
			corner2 -= shadowData.m_lightDir * ( toTrackOriginDist2 * rayDotNormalRecip );

			float toTrackOriginDist3 = Vector3.Dot( toTrackOrigin3, trackNormal );
			corner3 -= shadowData.m_lightDir * ( toTrackOriginDist3 * rayDotNormalRecip );

			// This calc is particularly expensive and corner heights have minimal visual difference.
			if( ( m_distributor & 3 ) == 0 )
			{
				float transformTrackOffsetX0 = ( Vector3.Dot( corner0, yVec ) - minX ) * trackWidthRecip;
				// The clamp keeps corners that land beyond the track edge at the edge height.
				transformTrackOffsetX0 = Mathf.Clamp( transformTrackOffsetX0, -1.0f, 1.0f );
				if( m_trackSpline != null )
				{
					shadowData.m_height0 = m_trackSpline.HeightAt( m_trackT, transformTrackOffsetX0 );
				}
				else
				{
					shadowData.m_height0 = m_trackHub.HeightAt( transformTrackOffsetX0 );
				}

				float transformTrackOffsetX1 = ( Vector3.Dot( corner1, yVec ) - minX ) * trackWidthRecip;
				transformTrackOffsetX1 = Mathf.Clamp( transformTrackOffsetX1, -1.0f, 1.0f );
				if( m_trackSpline != null )
				{
					shadowData.m_height1 = m_trackSpline.HeightAt( m_trackT, transformTrackOffsetX1 );
				}
				else
				{
					shadowData.m_height1 = m_trackHub.HeightAt( transformTrackOffsetX1 );
				}

				float transformTrackOffsetX2 = ( Vector3.Dot( corner2, yVec ) - minX ) * trackWidthRecip;
				transformTrackOffsetX2 = Mathf.Clamp( transformTrackOffsetX2, -1.0f, 1.0f );
				if( m_trackSpline != null )
				{
					shadowData.m_height2 = m_trackSpline.HeightAt( m_trackT, transformTrackOffsetX2 );
				}
				else
				{
					shadowData.m_height2 = m_trackHub.HeightAt( transformTrackOffsetX2 );
				}

				float transformTrackOffsetX3 = ( Vector3.Dot( corner3, yVec ) - minX ) * trackWidthRecip;
				transformTrackOffsetX3 = Mathf.Clamp( transformTrackOffsetX3, -1.0f, 1.0f );
				if( m_trackSpline != null )
				{
					shadowData.m_height3 = m_trackSpline.HeightAt( m_trackT, transformTrackOffsetX3 );
				}
				else
				{
					shadowData.m_height3 = m_trackHub.HeightAt( transformTrackOffsetX3 );
				}
			}

			// Offset track height adjustment by fudge. Note: This just adjusts the actual track height in case shadow is above test track height but under render level track height.
			float trackHeightF = shadowData.m_trackHeight - 0.1f;
			corner0.y += shadowData.m_height0 - trackHeightF;
			corner1.y += shadowData.m_height1 - trackHeightF;
			corner2.y += shadowData.m_height2 - trackHeightF;
			corner3.y += shadowData.m_height3 - trackHeightF;

			vertices[ index     ] = corner0;
			vertices[ index + 1 ] = corner1;
			vertices[ index + 2 ] = corner2;
			vertices[ index + 3 ] = corner3;
		}
		else
		{
			// Here we're not casting to the track but casting from the vehicle position to the ground thus allowing
			// the easy adjustment of the drop height and fading for non-uniform track height, this is the case with a uniform track/ground.
			float trackHeightF = origin.y;
			// Each corner slides along the light by its height above origin.y, divided by the
			// light's vertical component, so it lands at origin.y.
			vertices[ index     ] = corner0 + shadowData.m_lightDir * ( ( corner0.y - trackHeightF ) * -shadowData.m_lightDirCompRecip );
			vertices[ index + 1 ] = corner1 + shadowData.m_lightDir * ( ( corner1.y - trackHeightF ) * -shadowData.m_lightDirCompRecip );
			vertices[ index + 2 ] = corner2 + shadowData.m_lightDir * ( ( corner2.y - trackHeightF ) * -shadowData.m_lightDirCompRecip );
			vertices[ index + 3 ] = corner3 + shadowData.m_lightDir * ( ( corner3.y - trackHeightF ) * -shadowData.m_lightDirCompRecip );
		}

		// Calc angles.
		float angleY = m_transform.rotation.eulerAngles.y - shadowData.m_lightAngleY;
		// The angle is kept non-negative before it is scaled. eulerAngles.y lies in 0..360, so one
		// wrap is enough.
		if( angleY < 0.0f )
		{
			angleY += 360.0f;
		}
		// Adding 0.5 centres each frame on its own angle. For example, 5.625 degrees gives 1.5, so
		// frame 1 blends into frame 2 with t = 0.5.
		angleY = angleY * s_numAngleFramesF360 + 0.5f;
		float angle0F = Mathf.Floor( angleY );
		float angle1F = angle0F + 1.0f;
		float t = angleY - angle0F;
		angle0F %= s_numAngleFramesF;
		// The modulo wraps the next frame from 63 back to 0, so it can blend across 360 degrees.
		angle1F %= s_numAngleFramesF;

		// Calc tile offsets.
		int vehicleIndex = m_index % s_numObjects;
		float row0I = angle0F * s_numAngleFramesPerRowFRecip;
		// For example, frame 37 is in row 2 and column 5. For vehicle 1 the row is 2 + 4 = 6.
		row0I = Mathf.Floor( row0I ) + vehicleIndex * s_numAngleFrameRows;
		angle0F %= s_numAngleFramesPerRow;
		float row1I = angle1F * s_numAngleFramesPerRowFRecip;
		row1I = Mathf.Floor( row1I ) + vehicleIndex * s_numAngleFrameRows;;
		angle1F %= s_numAngleFramesPerRow;

		float col0U0 = angle0F * s_numAngleFramesPerRowFRecip;
		float col1U1 = angle1F * s_numAngleFramesPerRowFRecip;
		float row0V0 = row0I  * s_numRowsFRecip;
		float row1V0 = row1I  * s_numRowsFRecip;

		// Set UVS.
		float uMin = col0U0;
		float uMax = uMin + s_numAngleFramesPerRowFRecip;
		// V is flipped, so row 0 sits at the top of the texture.
		float vMax = 1.0f - row0V0;
		float vMin = vMax - s_numRowsFRecip;
		uvsAngle[ index     ].x = uMin;
		uvsAngle[ index     ].y = vMax;
		uvsAngle[ index + 1 ].x = uMax;
		uvsAngle[ index + 1 ].y = vMax;
		uvsAngle[ index + 2 ].x = uMin;
		uvsAngle[ index + 2 ].y = vMin;
		uvsAngle[ index + 3 ].x = uMax;
		uvsAngle[ index + 3 ].y = vMin;

		uMin = col1U1;
		uMax = uMin + s_numAngleFramesPerRowFRecip;
		vMax = 1.0f - row1V0;
		vMin = vMax - s_numRowsFRecip;
		uvsAngle2[ index     ].x = uMin;
		uvsAngle2[ index     ].y = vMax;
		uvsAngle2[ index + 1 ].x = uMax;
		uvsAngle2[ index + 1 ].y = vMax;
		uvsAngle2[ index + 2 ].x = uMin;
		uvsAngle2[ index + 2 ].y = vMin;
		uvsAngle2[ index + 3 ].x = uMax;
		uvsAngle2[ index + 3 ].y = vMin;

		Color c = shadowData.m_colour;
		// Alpha carries the blend weight between the two frames in uvsAngle and uvsAngle2. The
		// material's shader must read it that way.
		c.a = t;
		cols[ index     ] = c;
		cols[ index + 1 ] = c;
		cols[ index + 2 ] = c;
		cols[ index + 3 ] = c;
	}

	public int Index
	{
		set
		{
			m_index = value;
			// The counter starts at the index so the &3 height refresh spreads across vehicles.
			m_distributor = value;
		}
	}

	public Renderer Renderer
	{
		get;
		set;
	}

	public Color Colour
	{
		get { return m_shadowData[ 0 ].m_colour; }
	}

	public bool RenderEnable
	{
		get { return m_renderEnable; }
		set { m_renderEnable = value; }
	}

	private Transform      m_transform        = null;
	private ShadowManager  m_manager          = null;
	private TrackSpline    m_trackSpline      = null;
	private float          m_trackT           = 0.0f;
	private TrackHub       m_trackHub         = null;
	private int            m_trackHubSector   = 0;
	private int            m_index            = 0;
	private int            m_distributor      = 0;
	private bool           m_renderEnable     = true;
	private float          m_alpha            = 1.0f;
	private int            m_numRegistrations = 0;
}
