/*
 * Drives a top-down race camera as a spring-damped point on the ground plane with a sprung height.
 * Each FixedUpdate projects the track ahead of a chosen tracked vehicle into edge points.
 * ConstrainByVehiclePaths pushes the camera to keep those points between the inner frustum planes
 * and picks a height that fits them. ConstrainByPlayableArea clips the playable rectangle to the
 * same planes and pushes the view back over it. Update interpolates the rendered position between
 * the last two fixed steps and reads edge taps that narrow the usable screen. UpdateCachedState
 * rebuilds the rotation, borders and plane normals whenever the vehicle counts, aspect, fov or
 * rotation change.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[AddComponentMenu("Camera/Dynamic Camera")]
public class DynamicCamera : MainCamera
{
    // Public
    public static DynamicCamera Get;
    
    /// <summary>
    /// Supplies per-human corner masks and the button size; it is only read in the
    /// TouchInputManager setter.
    /// </summary>
    private TouchInputManager m_touchInputManager;
    
    
    // Private : cached components
    private Transform   m_transform;
    private Camera      m_camera;
    /// <summary>
    /// Set to either slot of m_playableAreas. TrackObject switches it to slot 1 once more than one
    /// playable vehicle is tracked. Its yaw and m_cameraRotation set the camera rotation.
    /// </summary>
    private PlayableArea m_playableArea;

    // Private : recalculated when camera properties change
    private float   m_1pTilt;
    /// <summary>
    /// Tangent of half the vertical fov times the aspect, which is the tangent of the horizontal
    /// half-angle; UpdateCameraPlanes places the left and right inner planes from it.
    /// </summary>
    private float   m_tanOuterFov;
    
    // Private : offscreen border settings
    private float   m_touchBlend;
    /// <summary>
    /// Camera-relative inner plane normals. Entries 0 and 1 are left and right, rotated about the
    /// camera up axis. Entries 2 and 3 are the forward-axis edges, rotated about the camera right
    /// axis. A camera-relative point with a positive dot product is on the side that clipping
    /// keeps.
    /// </summary>
    private Vector3[]   m_cameraPlanes = new Vector3[4];
    /// <summary>
    /// Wider planes with no border and the same sign convention; only IsSphereInClipFrustum uses
    /// them.
    /// </summary>
    private Vector3[]   m_clipPlanes = new Vector3[4];
    /// <summary>
    /// Per-plane factor of 1/cos of that plane's angle, applied to distances measured against
    /// m_cameraPlanes before they become forces or margins.
    /// </summary>
    private float[]     m_planeForceScale = new float[4];
    /// <summary>
    /// Sum of the two edge tangents for each axis (0 across, 1 forward). Multiplied by the camera
    /// height, it gives the ground width between the inner planes.
    /// </summary>
    private float[]     m_distHeightScale = new float[2];
    
    // Private : potential vehicle path projection
    private float m_innerDist;

    // Private : track other vehicles
    private struct VehicleInfo
    {
        /// <summary>
        /// m_isPlayable feeds m_numPlayableVehicles, which selects the playable area, the tilt and
        /// the touch handling. When this entry is the followed vehicle, it also keeps the
        /// path-around distance.
        /// </summary>
        public Vehicle  m_vehicle;
        public bool     m_isPlayable;  
    }
    private const int   c_maxVehicles = 8;
    /// <summary>
    /// Slots 0 to m_numVehicles-1 are in use. TrackObject appends and UntrackObject swaps the last
    /// entry into the removed slot, so the used range stays contiguous.
    /// </summary>
    private VehicleInfo[] m_vehicles = new VehicleInfo[c_maxVehicles];
    private float   m_vehicleSpeed;
    private int     m_numVehicles;
    private int     m_numPlayableVehicles;

    /// <summary>
    /// Fraction of a fixed step elapsed since the last FixedUpdate. With a 0.02 s fixed step and
    /// 0.01 s frames it reads 0.5 between steps, and Update lerps m_oldPosition to m_position by
    /// it.
    /// </summary>
    private float m_frameProp;
    private Vector3 m_oldPosition;

    // Private : used by offscreen border handling
    private float   m_touchLeft = 1f;
    private float   m_touchRight = 1f;
    /// <summary>
    /// m_touchLeft and m_touchRight hold the last tapped edge as a 0..1 fraction of the half-width,
    /// where 1 means unrestricted. These Use values move toward them by m_touchBlend on each
    /// UpdateCameraPlanes call, so the planes shift gradually.
    /// </summary>
    private float   m_touchLeftUse = 1f;
    private float   m_touchRightUse = 1f;

    // Private : current state (position & velocity)
    private Vector3 m_position;
    /// <summary>
    /// Ground velocity in camera axes: x follows the flattened right vector and y the flattened up
    /// vector. FixedUpdate integrates it, together with m_velocityY, into m_position.
    /// </summary>
    private Vector2 m_velocity;
    private float   m_velocityY;
    /// <summary>
    /// Smoothed height target: FixedUpdate lerps it toward the raw target, and a spring drives
    /// m_velocityY toward it.
    /// </summary>
    private float   m_desiredHeight;

    // Private : cached state
    private int m_cachedNumVehicles;
    private int m_cachedNumPlayableVehicles;
    /// <summary>
    /// Height at which the playable area's larger viewport extent fills the view. It caps the
    /// path-derived height. With one vehicle, m_clampedMaxHeight also applies m_1pMaxHeight.
    /// </summary>
    private float m_maxHeight;
    private float m_clampedMaxHeight;
    private float m_heightScale;
    private Vector3 m_centrePoint;
    private float m_cachedAspect;
    private float m_cachedFov;
    private float m_verticalBorder;
    private float m_leftBorder;
    private float m_rightBorder;
    private float m_minLeftBorder;
    private float m_minRightBorder;
    private bool  m_started;
    private Quaternion m_cachedRotation;

    // Private : path projection
    private int m_currTraverseStamp;

    // Private : temporary buffers
    private Vector3[]   m_boundingCorners;
    /// <summary>
    /// World corners of each area's unit square: slot 0 for the default area and slot 1 for the one
    /// named PlayableAreaMP.
    /// </summary>
    private Vector3[][] m_boundingCorners2 = new Vector3[2][];
    private PlayableArea[] m_playableAreas = new PlayableArea[2];
    private int   m_numPathPoints;
    /// <summary>
    /// Camera-relative projected path points; only the first m_numPathPoints entries are valid.
    /// </summary>
    private PathPoint[] m_pathPoints = new PathPoint[c_initialPathPoints];

    // Private : desginer controls - camera speed
    private Vector3[] m_clipBuffer0 = new Vector3[10];
    private const int c_maxClipPlanes = 6;
    private const int c_maxClipVertices = 4;
    /// <summary>
    /// Ping-pong clip buffers. A convex quad gains at most one vertex per clip plane, so four
    /// planes need at most eight of the ten slots.
    /// </summary>
    private Vector3[] m_clipBuffer1 = new Vector3[10];
    private const int c_initialPathPoints = 128;
    public float m_startLerpRate = 0.02f;
    public float m_quickStartLerpRate = 0.05f;
    /// <summary>
    /// While false after Start, FixedUpdate freezes m_position, Update eases the transform toward
    /// it, and taps are ignored.
    /// </summary>
    private bool m_raceLaunched = true;

    // Private : desginer controls - height
    public float m_minHeight = 25f;
    public float m_1pWideScreenHeightScale = 0.875f;
    public float m_zoomInSmoothing = 0.95f;
    public float m_zoomOutSmoothing = 0.9f;
    public float m_zoomSpring = 8f;
    public float m_zoomDamping = 0.1f;

    // Private : desginer controls - 1p maximum height from speed
    public float m_1pMaxHeight = 40f;
    public float m_1pSpeedAtMinLookAhead = 20f;
    public float m_1pSpeedAtMaxLookAhead = 40f;
    public float m_1pSpeedAtMinHeight = 20f;
    public float m_1pSpeedAtMaxHeight = 80f;

    // Private : desginer controls - world boundaries
    public float m_globalDamping = 0.05f;
    public float m_boundsSpring = 10f;
    public float m_boundsDamping = 0.2f;
    public float m_1pPathSpring = 3f;
    public float m_pathSpring = 4f;
    public float m_pathExtraWidth = 1f;

    // Private : desginer controls - vehicle paths
    public float m_1pPathAheadDist = 60f;
    public float m_pathAheadDist = 45f;
    public float m_1pPathAroundDist = 10f;
    public float m_pathAroundDist = 10f;
    public float m_pathAheadStep = 10f;
    public float m_pathDamping = 0.2f;

    // Private : desginer controls - offscreen borders
    public float m_1pVerticalBorder = 0.16667f;
    public float m_mpVerticalBorder = 0.05f;
    public float m_maxTouchBorder = 0.5f;

    // Private : track path points
    private struct PathPoint
    {
        /// <summary>
        /// position is relative to m_position at projection time. inner marks points whose path
        /// distance is below m_innerDist.
        /// </summary>
        public Vector3  position;
        public bool     inner;
    }

    // Public : track vehicles
    public interface Vehicle
    {
        /// <summary>
        /// ProjectVehiclePath reads CurrentT through ReParamTtoS while on a spline, but uses it
        /// directly as a distance across the hub when CurrentTrackHub is set.
        /// </summary>
        Vector3         Position            { get; }
        float           TrackForwardSpeed   { get; }
        TrackSpline     CurrentTrackSpline  { get; }
        TrackHub        CurrentTrackHub     { get; }
        float           CurrentT            { get; }
    }
    
    // Functions: Unity methods
    private void Awake()
    {
        // The first instance registers itself in Get. The speed limits are forced so that
        // m_1pSpeedAtMaxHeight >= m_1pSpeedAtMinHeight >= 1, which keeps the height mapping in
        // FixedUpdate ordered.
        base.Awake();
        
        if (Get == null)
        {
            Get = this;
        }
    
        m_transform = transform;
        m_camera    = camera;
        
        // Cache settings
        m_1pSpeedAtMinHeight = Mathf.Max(1f, m_1pSpeedAtMinHeight);
        m_1pSpeedAtMaxHeight = Mathf.Max(m_1pSpeedAtMaxHeight, m_1pSpeedAtMinHeight);

        // Grab all playable areas.
        {
            GameObject[] playables = GameObject.FindGameObjectsWithTag("PlayableArea");
 
            for (int i = 0; i != playables.Length; ++i)
            {
                GameObject  playable    = playables[i];
                // An object named PlayableAreaMP fills slot 1 and any other tagged object fills
                // slot 0. A later object for the same slot overwrites an earlier one.
                int         kIndex      = playable.name == "PlayableAreaMP" ? 1 : 0;
               
                PlayableArea    playableArea = playable.GetComponent<PlayableArea>();
                m_playableAreas[kIndex] = playableArea;
                
                // Cache world points
                Vector3[]   localPoints = new Vector3[4];
                // Corners of a unit square in the area's local XZ plane, mapped to world space so
                // the area's scale and rotation define the rectangle.
                localPoints[0] = new Vector3(-0.5f, 0f, 0.5f);
                localPoints[1] = new Vector3(-0.5f, 0f, -0.5f);
                localPoints[2] = new Vector3(0.5f, 0f, -0.5f);
                localPoints[3] = new Vector3(0.5f, 0f, 0.5f);
                
                for (int vp = 0; vp != 4; ++vp)
                {
                     localPoints[vp] = playableArea.transform.TransformPoint(localPoints[vp]);
                }
                m_boundingCorners2[kIndex] = localPoints;
            }
            
            // Without an MP area both slots share the default one, so TrackObject can switch slots
            // unconditionally.
            if (m_playableAreas[1] == null)
            {
                m_playableAreas[1] = m_playableAreas[0];
                m_boundingCorners2[1] = m_boundingCorners2[0];
            }
            
            m_playableArea      = m_playableAreas[0];
            m_boundingCorners   = m_boundingCorners2[0];
        }
        
        // Adjust distances by playable area scale (force in range).
        float   lookAheadScale = m_playableArea.m_lookAheadScale;
        m_1pPathAheadDist *= lookAheadScale;
        
        // Tilt in degrees, clamped to 0..30; it is used only while at most one playable vehicle is
        // tracked.
        m_1pTilt = Mathf.Clamp(m_playableArea.m_1pCameraTilt, 0f, 30f);
        
        // Adjust damping values for frame rate.
        float   forceTimeStep = Time.fixedDeltaTime * 50f;
        m_globalDamping     = 1f - Mathf.Pow(1f - m_globalDamping,  forceTimeStep);
        m_zoomDamping       = 1f - Mathf.Pow(1f - m_zoomDamping,    forceTimeStep);
        m_pathDamping       = 1f - Mathf.Pow(1f - m_pathDamping,    forceTimeStep);
        m_boundsDamping     = 1f - Mathf.Pow(1f - m_boundsDamping,  forceTimeStep);
        m_zoomInSmoothing   = Mathf.Pow(m_zoomInSmoothing, forceTimeStep);
        m_zoomOutSmoothing  = Mathf.Pow(m_zoomOutSmoothing, forceTimeStep);
        
        // Offscreen border smoothing.
        m_touchBlend = 1f - Mathf.Pow(0.9f, forceTimeStep);

        // Temporarily reset position (although height is cached).
        m_transform.position = Vector3.zero;
    }
    
    private void OnDestroy()
    {
        // Clears Get only if it still refers to this instance, so destroying a second camera
        // leaves the first one registered.
        base.OnDestroy();
        
        if (Get == this)
        {
            Get = null;
        }
    }
    
    private void Start()
    {
        // UpdateCachedState supplies the rotation and m_centrePoint. Since forward.y is negative,
        // moving along forward by m_maxHeight/forward.y backs the camera up its view ray to y =
        // m_maxHeight above the ground centre point.
        UpdateCachedState();
        
        m_position  = m_centrePoint + m_transform.forward * (m_maxHeight / m_transform.forward.y);
        m_oldPosition = m_position;
        m_transform.position = m_position;
        
        // Spin 'til we settle (hopefully).
        Vector3 pos = m_position;
        // FixedUpdate only moves m_position, so full steps repeat until both velocities are 0.5 or
        // less. With no vehicles tracked, FixedUpdate returns at once and a single pass ends the
        // loop.
        do
        {
            FixedUpdate();
        } while (m_velocity.magnitude > 0.5f ||
                 Mathf.Abs(m_velocityY) > 0.5f);
              
        // Reset carried velocity resulting from initialisation.
        m_transform.position = pos;
        m_velocityY = 0f;
        m_velocity = Vector2.zero;
        // Each pass in the loop decremented m_frameProp. Setting m_started lets PreRaceLaunch
        // freeze FixedUpdate from now on.
        m_frameProp = 0f;
        m_started = true;
    }  

    /// <summary>
    /// Freezes FixedUpdate once Start has run and switches Update to easing the transform toward
    /// the held m_position; OnRaceLaunch resumes both.
    /// </summary>
    public void PreRaceLaunch()
    {
        m_raceLaunched = false;
    }
    
    public void OnRaceLaunch()
    {
        m_raceLaunched = true;
    }

    // Public methods
    public bool IsSphereInClipFrustum( Vector3 centre, float radius )
    {
        // Tests against the four m_clipPlanes relative to the rendered position. The sphere fails
        // only when its centre is more than radius behind a plane: with radius 2, a distance of -3
        // returns false, while -1.5 passes.
        centre -= m_transform.position;
        
        for (int kPlane = 0; kPlane != 4; ++kPlane)
        {
            float d = Vector3.Dot(centre, m_clipPlanes[kPlane]);
            if (d < -radius)
            {
                return false;
            }
        }
        
        return true;
    }      

    private void Update ()
    {
        // Each frame adds its length in fixed steps and FixedUpdate subtracts 1 per step. The
        // clamp stops overshoot when a frame is longer than a step.
        m_frameProp = Mathf.Clamp01(m_frameProp + (Time.deltaTime/Time.fixedDeltaTime));
        
        if (m_raceLaunched)
        {
            m_transform.position = Vector3.Lerp(m_oldPosition, m_position, m_frameProp);
        }
        else
        {
            // Before launch the rate is per 50 Hz frame and is rescaled by deltaTime, so the
            // easing speed does not depend on frame rate.
            m_transform.position = Vector3.Lerp(m_transform.position, m_position, 1f - Mathf.Pow(1f - m_startLerpRate, Time.deltaTime * 50f));
        }
        
        // Touch input
        if (m_raceLaunched && m_numPlayableVehicles <= 1)
        {
            for (int i = 0; i != Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began)
                {
                    float touchX = 2f * (touch.position.x / Screen.width) - 1f;
                    if (touchX > m_maxTouchBorder)
                    {
                        m_touchRight = touchX;
                        m_touchLeft = 1f;
                    }
                    else if (touchX < -m_maxTouchBorder)
                    {
                        m_touchLeft = -touchX;
                        m_touchRight = 1f;
                    }
                    else
                    {
                        m_touchLeft = 1f;
                        m_touchRight = 1f;
                    }
                }
            }
        }
    }
    
    private void FixedUpdate ()
    {
        // Done before the early return, so interpolation stays in step even while frozen.
        --m_frameProp;
        
        if (m_numVehicles == 0 || (m_started && !m_raceLaunched))
        {
            return;
        }
            
        // Any change in an input that the planes, borders and heights depend on triggers a
        // rebuild. The TouchInputManager setter zeroes m_cachedFov to force one.
        if (m_numVehicles != m_cachedNumVehicles ||
            m_numPlayableVehicles != m_cachedNumPlayableVehicles ||
            m_camera.aspect != m_cachedAspect ||
            m_camera.fov != m_cachedFov ||
            m_transform.rotation != m_cachedRotation)
        {
            UpdateCachedState();
        }

        // Touch borders apply only in single-playable mode, and blending them moves the left and
        // right planes every step.
        if (m_numPlayableVehicles <= 1)
        {
            UpdateCameraPlanes();
        }
        
        // Accumulate velocity.
        m_velocity *= (1f - m_globalDamping);

        float   desiredHeight;
        bool    disableZoom;
        Vector2 force = Vector2.zero;
        // The path constraint can also damp m_velocity directly. It returns the height that fits
        // the path and whether descending must stop.
        force += ConstrainByVehiclePaths(out desiredHeight, out disableZoom);
        force += ConstrainByPlayableArea();
        
        // 1p : try and aim for happier speed.
        if (m_numVehicles == 1 && m_vehicles[0].m_vehicle != null)
        {
            float   forwardSpeed    = Mathf.Max(0f, m_vehicles[0].m_vehicle.TrackForwardSpeed);
            float   unclampedHeight = m_minHeight + (m_1pMaxHeight - m_minHeight) * (forwardSpeed - m_1pSpeedAtMinHeight) / (m_1pSpeedAtMaxHeight - m_1pSpeedAtMinHeight);
            desiredHeight = m_vehicles[0].m_vehicle.Position.y + (Mathf.Clamp(unclampedHeight, m_minHeight, m_clampedMaxHeight) * m_heightScale);
            m_vehicleSpeed = Mathf.Lerp(forwardSpeed, m_vehicleSpeed, m_zoomInSmoothing);
        }
        
        m_velocity += force;
        
        // Damp height.
        if (disableZoom)
        {
            desiredHeight = Mathf.Max(desiredHeight, m_position.y);
        }
        
        // The smoothing value is the weight kept from the previous target, so a lower target uses
        // m_zoomInSmoothing and a higher one uses m_zoomOutSmoothing.
        float   zoomSmoothing = desiredHeight < m_desiredHeight ? m_zoomInSmoothing : m_zoomOutSmoothing;
        m_desiredHeight = Mathf.Lerp(desiredHeight, m_desiredHeight, zoomSmoothing);
        m_velocityY *= (1f - m_zoomDamping);
        m_velocityY += m_zoomSpring * Time.fixedDeltaTime * (m_desiredHeight - m_position.y);
        
        // Move.
        Vector3 forwardXZ   = m_transform.up; // Looking down, remember.
        Vector3 rightXZ     = m_transform.right;
        
        // Flattening and renormalising keep ground motion horizontal and at full speed whatever
        // the tilt; x velocity follows right and y follows this forward axis.
        forwardXZ.y = 0f;
        rightXZ.y   = 0f;
        forwardXZ.Normalize();
        rightXZ.Normalize();
        
        // Saved before moving so that Update can interpolate from the previous step.
        m_oldPosition = m_position;

        m_position += rightXZ * m_velocity.x * Time.fixedDeltaTime;
        m_position += forwardXZ * m_velocity.y * Time.fixedDeltaTime;
        m_position.y += m_velocityY * Time.fixedDeltaTime;
    }
    
    /// <summary>
    /// Recomputes all state derived from vehicle counts, aspect, fov and rotation, then records
    /// those inputs for FixedUpdate's change check. A pitch of 90 - tilt looks straight down when
    /// tilt is 0. Height scale 0.875 applies to at most one vehicle at aspect 1.4999 or wider, such
    /// as 16:9 at 1.78.
    /// </summary>
    private void UpdateCachedState()
    {
        float   tilt        = m_numPlayableVehicles <= 1 ? m_1pTilt : 0f;
        m_transform.rotation = Quaternion.Euler(90f - tilt, m_playableArea.transform.eulerAngles.y + m_playableArea.m_cameraRotation, 0f);
        m_heightScale = m_numVehicles <= 1 && m_camera.aspect >= 1.4999f ? m_1pWideScreenHeightScale : 1f;
        
        // Cache borders.
        m_verticalBorder = m_numVehicles > 1 ? m_mpVerticalBorder : m_1pVerticalBorder;
        // Side borders are the vertical border divided by aspect, but no less than the touch
        // minimums. With one vehicle on 16:9 this is 0.16667/1.78 ≈ 0.094 of the half-width.
        m_leftBorder    = Mathf.Max(m_minLeftBorder, m_verticalBorder/m_camera.aspect);
        m_rightBorder   = Mathf.Max(m_minRightBorder, m_verticalBorder/m_camera.aspect);
        
        // Cache fov scale.
        float   tanInnerFov = Mathf.Tan((m_camera.fov * Mathf.Deg2Rad) * 0.5f);
        m_tanOuterFov       = tanInnerFov * m_camera.aspect;
        
        // Determine track plane constraints.
        Vector3 cachedPosition = m_transform.position;
        // The camera is moved temporarily 100 units along -up from the area's origin so the
        // corners project from a known distance; its position is restored below.
        m_transform.position = m_playableArea.transform.position - Vector3.up * 100f;
        
        Vector2 viewportMin = Vector2.one * float.MaxValue;
        Vector2 viewportMax = -Vector2.one * float.MaxValue;
        
        for (int i = 0; i != 4; ++i)
        {
            Vector2 viewport = m_camera.WorldToViewportPoint(m_boundingCorners[i]);
            viewportMin = Vector2.Min(viewportMin, viewport);
            viewportMax = Vector2.Max(viewportMax, viewport);
        }

        // If the bounding points are in an arbitrary position, then scale the track down by the distance it goes outside our camera view.
        Vector2 boundingBox = viewportMax - viewportMin;
        // Viewport extent shrinks in proportion to distance, so 100 times the larger extent is the
        // height at which the area spans the view. An extent of 0.6 gives 60.
        m_maxHeight = 100f * Mathf.Max(boundingBox.x, boundingBox.y); 
        m_clampedMaxHeight = m_numVehicles == 1 ? Mathf.Min(m_maxHeight, m_1pMaxHeight) : m_maxHeight;

        Vector2 centrePoint = (viewportMin + viewportMax) * 0.5f;
        Ray centreRay   = m_camera.ViewportPointToRay(new Vector3(centrePoint.x, centrePoint.y, 1f));
        // Intersects the ray through the centre of the extents with the y = 0 plane; Start centres
        // the camera on this point.
        m_centrePoint   = centreRay.origin - (centreRay.direction * (centreRay.origin.y / centreRay.direction.y));
        
        m_transform.position = cachedPosition;
        
        // Cache unclipped frustum plane positions.
        {
            // Tilt splits the vertical half-fov: one side widens to half-fov + offset and the
            // other narrows. The offset is capped at the half-fov, so the narrow side never passes
            // the view axis. The border is taken as a fraction of the mean tangent, and the narrow
            // side is kept at zero or more.
            float   innerHalfFov    = (m_camera.fov * Mathf.Deg2Rad) * 0.5f;
            float   angleOffsetMax  = Mathf.Min(tilt * Mathf.Deg2Rad, innerHalfFov);
            float   minTanFov       = Mathf.Tan(innerHalfFov + angleOffsetMax);
            float   maxTanFov       = Mathf.Tan(innerHalfFov - angleOffsetMax);
            float   actualCentre    = (minTanFov + maxTanFov) * 0.5f;
            float   borderTanFov    = actualCentre * m_verticalBorder;
            float   leftRad         = Mathf.Atan(minTanFov - borderTanFov);
            float   rightRad        = Mathf.Atan(Mathf.Max(0f, maxTanFov - borderTanFov));
            
            m_planeForceScale[2] = 1f / Mathf.Cos(leftRad);
            m_planeForceScale[3] = 1f / Mathf.Cos(rightRad);
            
            m_cameraPlanes[2] = Quaternion.AngleAxis((rightRad + angleOffsetMax) * Mathf.Rad2Deg, m_transform.right) *  m_transform.up;
            m_cameraPlanes[3] = Quaternion.AngleAxis(-(leftRad - angleOffsetMax) * Mathf.Rad2Deg, m_transform.right) * -m_transform.up;
            
            m_distHeightScale[1] = Mathf.Tan(leftRad) + Mathf.Tan(rightRad);
        }
        
        // Cache clip planes.
        {
            // xFov is half the camera fov in degrees, and yFov scales it by aspect for the side
            // planes; no borders apply here.
            float   xFov = m_camera.fov * 0.5f;
            float   yFov = xFov * m_camera.aspect;

            m_clipPlanes[0] = Quaternion.AngleAxis(-yFov, m_transform.up) * m_transform.right;
            m_clipPlanes[1] = Quaternion.AngleAxis(yFov, m_transform.up) * -m_transform.right;
            m_clipPlanes[2] = Quaternion.AngleAxis(xFov, m_transform.right) *  m_transform.up;
            m_clipPlanes[3] = Quaternion.AngleAxis(-xFov, m_transform.right) * -m_transform.up;
        }
        
        // Reset touch border to prevent users entering lonely, empty, and cold territory.
        if (m_numPlayableVehicles != m_cachedNumPlayableVehicles)
        {
            m_touchLeft = 1f;
            m_touchRight = 1f;
        }
        
        // Rebuilds the left and right planes with the new borders, which also advances the touch
        // blend once.
        UpdateCameraPlanes();
        
        // Update cached values.
        m_cachedAspect      = m_camera.aspect;
        m_cachedFov         = m_camera.fov;
        m_cachedRotation    = m_transform.rotation;
        m_cachedNumVehicles = m_numVehicles;
        m_cachedNumPlayableVehicles = m_numPlayableVehicles;
    }

    /// <summary>
    /// The left and right inner planes sit at the touch fraction minus the border, expressed as a
    /// tangent of the horizontal half-angle. With tanOuterFov 1, no tap and border 0.1, each side
    /// is at atan(0.9). A right tap at 0.8 brings the right side toward atan(0.7).
    /// </summary>
    private void UpdateCameraPlanes()
    {
        // Blend touch borders using an independent blend that resets when we lose the offscreen protection.
        m_touchLeftUse  = Mathf.Lerp(m_touchLeftUse,    m_touchLeft,    m_touchBlend);
        m_touchRightUse = Mathf.Lerp(m_touchRightUse,   m_touchRight,   m_touchBlend);
        
        // Adjust inner camera planes based on offscreen border parameters.
        // NB: These are normally calculated elsewhere but may as well combine.
        float   leftFov     = m_tanOuterFov * (m_touchLeftUse  - m_leftBorder);
        float   rightFov    = m_tanOuterFov * (m_touchRightUse - m_rightBorder);
        float   leftRad     = Mathf.Atan(leftFov);
        float   rightRad    = Mathf.Atan(rightFov);
        
        m_planeForceScale[0] = 1f   / Mathf.Cos(leftRad);
        m_planeForceScale[1] = 1f   / Mathf.Cos(rightRad);
        
        m_cameraPlanes[0] = Quaternion.AngleAxis(-leftRad  * Mathf.Rad2Deg, m_transform.up) * m_transform.right;
        m_cameraPlanes[1] = Quaternion.AngleAxis( rightRad * Mathf.Rad2Deg, m_transform.up) * -m_transform.right;
        
        m_distHeightScale[0] = leftFov + rightFov;
    }
    
    /// <summary>
    /// Chooses the vehicle to follow and the look distances. With several vehicles, it finds for
    /// each one the furthest other vehicle ahead along the track and follows the one where that is
    /// smallest; that gap becomes the spread. With cars at 0, 20 and 50 on a loop, the car at 0
    /// scores 50 and is chosen.
    /// </summary>
    private Vector2 ConstrainByVehiclePaths(out float o_desiredHeight, out bool o_disableZoom)
    {
        // Calculate forward distance.
        float   vehicleSpread   = 0f;
        float   pathAheadDist   = m_pathAheadDist;
        float   pathAroundDist  = m_pathAroundDist;
        Vehicle vehicle         = m_vehicles[0].m_vehicle;
        bool    vehiclePlayable = false;
        
        if (m_numVehicles > 1)
        {
            float   closestAhead = float.MaxValue;
            
            for (int kVehicle = 0; kVehicle != m_numVehicles; ++kVehicle)
            {
                Vehicle refVehicle = m_vehicles[kVehicle].m_vehicle;
                
                float   furthestAhead = float.MinValue;
                for (int kOtherVehicle = 0; kOtherVehicle != m_numVehicles; ++kOtherVehicle)
                {
                    if (kOtherVehicle != kVehicle)
                    {
                        float   thenThisAhead = GetDistanceAhead(m_vehicles[kOtherVehicle].m_vehicle, refVehicle);
                        if (thenThisAhead > furthestAhead)
                        {
                            furthestAhead = thenThisAhead;
                        }
                    }
                }
                
                if (furthestAhead < closestAhead)
                {
                    closestAhead    = furthestAhead;
                    vehicle         = refVehicle;
                    vehiclePlayable = m_vehicles[kVehicle].m_isPlayable;
                }
            }
            
            vehicleSpread = closestAhead;
                
            if (!vehiclePlayable)
            {
                // Disable path around for remote vehicles since no one cares as much as the player kids.
                pathAroundDist = 0f;
            }
        }
        else
        {
            // The look-ahead scales with smoothed speed, floored at m_1pSpeedAtMinLookAhead. With
            // an ahead distance of 60 and the defaults, speed 30 gives 60*30/40 = 45, and any
            // speed up to 20 gives 30.
            pathAheadDist   = m_1pPathAheadDist * Mathf.Max(m_vehicleSpeed, m_1pSpeedAtMinLookAhead)/m_1pSpeedAtMaxLookAhead;
            pathAroundDist  = m_1pPathAroundDist;
        }
        
        // Test again vehicle paths.
        return ConstrainByVehiclePath(out o_desiredHeight, out o_disableZoom, vehicle, pathAheadDist, pathAroundDist, vehicleSpread);
    }
    
    /// <summary>
    /// Per axis (0 across, 1 forward), measures the nearest inner and outer path points against the
    /// two facing planes. A spring balances the two outer margins, and the height is chosen so
    /// those margins would close. o_desiredHeight ends as the larger of the two axis heights,
    /// capped at m_maxHeight.
    /// </summary>
    private Vector2 ConstrainByVehiclePath(out float o_desiredHeight, out bool o_disableZoom, Vehicle _vehicle, float _pathAheadDist, float _pathAroundDist, float _spread)
    {
        o_disableZoom = false;
        o_desiredHeight = 0f;
        
        bool    isLocal = m_numVehicles <= 1;
        
        // Find the closest vehicle ahead and return its location. If it overlaps its behind end, then update.
        m_innerDist = _pathAroundDist + m_pathAheadStep + _spread;
        ProjectVehiclePath(_vehicle, _pathAroundDist, _pathAheadDist + _spread, m_pathAheadStep);
        if (m_numPathPoints == 0)
        {
            return Vector2.zero;
        }

        Vector2     force   = Vector2.zero;
        float       y       = m_position.y;
        
        for (int kPlane = 0; kPlane != 2; ++kPlane)
        {
            float   innerLeftDist = float.MaxValue;
            float   innerRightDist = float.MaxValue;
            float   outerLeftDist = float.MaxValue;
            float   outerRightDist = float.MaxValue;
            
            // Find path inside and path outside
            for (int kPoint = 0; kPoint != m_numPathPoints; ++kPoint)
            {
                float thisLeftDist = Vector3.Dot(m_cameraPlanes[kPlane * 2], m_pathPoints[kPoint].position);
                float thisRightDist = Vector3.Dot(m_cameraPlanes[kPlane * 2 + 1], m_pathPoints[kPoint].position);
                if (m_pathPoints[kPoint].inner)
                {
                    innerLeftDist = Mathf.Min(innerLeftDist, thisLeftDist);
                    innerRightDist = Mathf.Min(innerRightDist, thisRightDist);
                    continue;
                }

                outerLeftDist = Mathf.Min(outerLeftDist, thisLeftDist);
                outerRightDist = Mathf.Min(outerRightDist, thisRightDist);
            }
            
            // If there are no path points outside, set them to be the inner equivalent.
            outerLeftDist = Mathf.Min(outerLeftDist, innerLeftDist);
            outerRightDist = Mathf.Min(outerRightDist, innerRightDist);
            
            outerLeftDist *= m_planeForceScale[kPlane * 2];
            outerRightDist *= m_planeForceScale[kPlane * 2 + 1];
            
            float   pathSpring  = m_numVehicles > 1 ? m_pathSpring : m_1pPathSpring;
            // Positive when the left margin is larger, which pushes along +axis and shrinks that
            // margin. With spring 3 and margins 10 and 4 at 0.02 s, the result is 3*6*0.02 = 0.36.
            float   thisDelta = pathSpring * (outerLeftDist - outerRightDist) * Time.fixedDeltaTime;
            
            // Determine maximum flight height.
            if (innerLeftDist < innerRightDist)
            {
                if (innerLeftDist < 0f)
                {
                    if (isLocal)
                    {
                        if (m_velocity[kPlane] > 0f)
                        {
                            m_velocity[kPlane] *= (1f - m_pathDamping);
                        }
                        thisDelta = Mathf.Min(0f, thisDelta);
                    }
                    o_disableZoom = true;
                }
            }
            else if (innerRightDist < 0f)
            {
                if (isLocal)
                {
                    if (m_velocity[kPlane] < 0f)
                    {
                        m_velocity[kPlane] *= (1f - m_pathDamping);
                    }
                    thisDelta = Mathf.Max(0f, thisDelta);
                }
                o_disableZoom = true;                
            }
            
            force[kPlane] = thisDelta;
            
            // distHeight is the ground width between the planes at this height; subtracting both
            // margins gives the width in use. With y 30, scale 1 and margins summing to 6, the
            // result is 30*24/30 = 24. The clamp keeps the larger result across both axes.
            float distHeight = y * m_distHeightScale[kPlane];
            o_desiredHeight = Mathf.Clamp(y * (distHeight - (outerLeftDist + outerRightDist)) / distHeight, o_desiredHeight, m_maxHeight);
        }
        
        return force;
    }
    
    /// <summary>
    /// Clips the playable rectangle to the four inner planes. For each plane the clipped shape
    /// stays more than 0.01 inside, it adds a force proportional to the gap that moves the camera
    /// away from that edge, and damps velocity toward it. Even planes push positive and odd planes
    /// push negative; planes 0 and 1 feed x, planes 2 and 3 feed y.
    /// </summary>
    private Vector2 ConstrainByPlayableArea()
    {
        Vector3[]  clipped;
        int        numVertices = ClipPolygonToCameraFrustumToLS(out clipped, m_boundingCorners);
        
        // Bail if bounding box is out of frustum range.
        if (numVertices <= 0)
        {
            return Vector2.zero;
        }
        
        float   boundsSpring    = m_boundsSpring * Time.fixedDeltaTime;
        // This is the fraction of offending velocity that is kept.
        float   boundsDamping   = 1f - m_boundsDamping;
        Vector2 output          = Vector2.zero;
        float   totalForce      = 0f;
        float   velocity        = m_velocity.x;
        for (int kPlane = 0; kPlane != 4; ++kPlane)
        {
            float   min = float.MaxValue;
            for (int kVertex = 0; kVertex != numVertices; ++kVertex)
            {
                float   distance = Vector3.Dot(m_cameraPlanes[kPlane], clipped[kVertex]);
                min = Mathf.Min(min, distance);
            }
            if (min > 0.01f)
            {
                float   thisForce = boundsSpring * min * m_planeForceScale[kPlane];
                if ((kPlane & 1) == 0)
                {
                    totalForce += thisForce;
                    if (velocity < 0f)
                    {
                        velocity *= boundsDamping;
                    }
                }
                else
                {
                    totalForce -= thisForce;
                    if (velocity > 0f)
                    {
                        velocity *= boundsDamping;
                    }
                }
            }
            // After both planes of an axis, the sum and the damped velocity are stored, and the
            // accumulators are reloaded for the y axis.
            if (kPlane == 1)
            {
                output.x = totalForce;
                m_velocity.x = velocity;
                totalForce = 0f;
                velocity = m_velocity.y;
            }
            else if (kPlane == 3)
            {
                output.y = totalForce;
                m_velocity.y = velocity;
            }
        }

        return output;
    }
    
    /// <summary>
    /// Moves the corners into space relative to m_position and clips against each plane in turn,
    /// swapping buffers. o_clipped points into a shared buffer that stays valid only until the next
    /// call. A count of 0 means nothing lies inside.
    /// </summary>
    private int ClipPolygonToCameraFrustumToLS(out Vector3[] o_clipped, Vector3[] _vertices)
    {
        int numVertices = _vertices.Length;
        
        Vector3[]   buffer0 = m_clipBuffer0;
        Vector3[]   buffer1 = m_clipBuffer1;
        
        for (int i = 0; i != numVertices; ++i)
        {
            buffer0[i] = _vertices[i] - m_position;
        }

        for (int plane = 0; plane != m_cameraPlanes.Length; ++plane)
        {
            numVertices = ClipPolygonToPlane(buffer1, buffer0, numVertices, m_cameraPlanes[plane]);
            Vector3[]   t = buffer0;
            buffer0 = buffer1;
            buffer1 = t;
        }
        
        o_clipped = buffer0;
        return numVertices;
    }
    
    /// <summary>
    /// One Sutherland–Hodgman pass: with the default _dist of 0, vertices flagged currOut, where
    /// dot(v, -_normal) &lt; 0, are kept. Entering the kept side emits the crossing and then the
    /// vertex; leaving it emits only the crossing. Values 1 then -3 cross at t = 0.25.
    /// </summary>
    private int ClipPolygonToPlane(Vector3[] o_clipped, Vector3[] _vertices, int _numVertices, Vector3 _normal, float _dist = 0f)
    {
        if (_numVertices <= 0)
        {
            return 0;
        }
        
        int     uNumVertices = 0;
        Vector3 prevVertex = _vertices[_numVertices - 1];
        float   prevDist = Vector3.Dot(prevVertex, -_normal);
        bool    prevOut = prevDist < _dist;     
        
        for (int i = 0; i != _numVertices; ++i)
        {
            Vector3 currVertex = _vertices[i];
            float   currDist = Vector3.Dot(currVertex, -_normal);
            bool    currOut = currDist < _dist;
                        
            if (currOut)
            {
                if (prevOut)
                {
                    o_clipped[uNumVertices++] = currVertex;
                }
                else
                {
                    o_clipped[uNumVertices++] = Vector3.Lerp(prevVertex, currVertex, (prevDist - _dist)/(prevDist - currDist));
                    o_clipped[uNumVertices++] = currVertex;
                }
            }
            else if (prevOut)
            {
                o_clipped[uNumVertices++] = Vector3.Lerp(prevVertex, currVertex, (_dist - prevDist)/(currDist - prevDist));
            }
            
            prevOut     = currOut;
            prevVertex  = currVertex;
            prevDist    = currDist;
        }
        
        return uNumVertices;
    }
    
    // Track vehicle path projection
    private float GetDistanceAheadHub(TrackHub _hub, Vehicle _to)
    {
        // Returns 0 when _to is on this hub or the hub was already visited in this query.
        // Otherwise it returns the diameter plus the shortest distance along any outgoing spline.
        // The stamp is set before recursing, so loops in the track graph end.
        if (_hub == _to.CurrentTrackHub || _hub.TraverseStamp == m_currTraverseStamp)
        {
            return 0f;
        }
        
        _hub.TraverseStamp = m_currTraverseStamp;
        
        float     closestAhead = float.MaxValue;
        for (int kSector = 0; kSector != _hub.NumSectors; ++kSector)
        {
            if (_hub.IsSectorOutgoing(kSector))
            {
                TrackSpline trackSpline = _hub.SplineAtSector(kSector);
                float       thisAhead = GetDistanceAheadSpline(trackSpline, 0f, _to);
                closestAhead = Mathf.Min(closestAhead, thisAhead);  
            }
        }
        
        return _hub.Radius * 2f + closestAhead;
    }

    /// <summary>
    /// Returns the arc-length difference when _to is on this spline at or past _startT. Otherwise
    /// it adds the rest of this spline to the distance beyond its tail, going through the tail hub
    /// or, without one, from the start of this spline. Length 100, start at 30, and a target 20
    /// into the next spline past a radius 5 hub give 70 + 10 + 20.
    /// </summary>
    private float GetDistanceAheadSpline(TrackSpline _spline, float _startT, Vehicle _to)
    {
        if (_spline == _to.CurrentTrackSpline && _startT <= _to.CurrentT)
        {
            // It's in this spline after our start point, just return the distance different.
            return _spline.ReParamTtoS(_to.CurrentT) - _spline.ReParamTtoS(_startT); 
        }
        
        float   distAheadOfTarget = _spline.HubAtTail ? GetDistanceAheadHub(_spline.HubAtTail, _to) : GetDistanceAheadSpline(_spline, 0f, _to);
        return _spline.Length - _spline.ReParamTtoS(_startT) + distAheadOfTarget;
    }

    /// <summary>
    /// Forward track distance from _from to _to. Each call takes a fresh traverse stamp so that
    /// hubs marked earlier can be visited again. Returns 0 when _from is on neither a spline nor a
    /// hub.
    /// </summary>
    private float GetDistanceAhead(Vehicle _to, Vehicle _from)
    {
        ++m_currTraverseStamp;
        
        TrackSpline trackSpline = _from.CurrentTrackSpline;
        if (trackSpline != null)
        {
            return GetDistanceAheadSpline(trackSpline, _from.CurrentT, _to);
        }
        
        TrackHub    trackHub = _from.CurrentTrackHub;
        if (trackHub != null)
        {
            return GetDistanceAheadHub(trackHub, _to);
        }
        
        return 0f;
    }
    
    // Will be negative if _vehicle is behind _relativeTo.
    private float GetRelativeDistance(Vehicle _vehicle, Vehicle _relativeTo)
    {
        // Measures both ways round and keeps the shorter one: the forward distance if _vehicle is
        // nearer ahead, otherwise minus the distance from _vehicle forward to _relativeTo.
        float   distVC = GetDistanceAhead(_vehicle, _relativeTo);
        float   distCV = GetDistanceAhead(_relativeTo, _vehicle);
        return distVC < distCV ? distVC : -distCV;
    }

    /// <summary>
    /// Rebuilds m_pathPoints from _lookBehindDist behind the vehicle to _lookAheadDist ahead, using
    /// a step of at least 1. The start is pulled back by no more than the distance already covered.
    /// At 4 units into a spline with look-behind 10, the walk starts at 0 with path distance -4 and
    /// gains 4 units of range.
    /// </summary>
    private void ProjectVehiclePath(Vehicle _vehicle, float _lookBehindDist, float _lookAheadDist, float _step)
    {
        TrackSpline trackSpline = _vehicle.CurrentTrackSpline;
        TrackHub    trackHub = _vehicle.CurrentTrackHub;
        
        // Snap to step over points as boundaries may occur.
        _step = Mathf.Max(1f, Mathf.Floor(_step));

        // Add as many path points until we reach either end.
        m_numPathPoints = 0;
        if (trackSpline != null)
        {
            float currDist = trackSpline.ReParamTtoS(_vehicle.CurrentT);
            float corrDist = Mathf.Min(_lookBehindDist, currDist);
            HandleSpline(trackSpline, _lookBehindDist > 0f, currDist - corrDist, _step, -corrDist, _lookAheadDist + corrDist);
        }
        
        if (trackHub != null)
        {
            float currDist = _vehicle.CurrentT;
            float corrDist = Mathf.Min(_lookBehindDist, currDist);
            HandleHub(trackHub, currDist - corrDist, _step, -corrDist, _lookAheadDist + corrDist);
        }
    }
    
    /// <summary>
    /// Walks the spline, adding two edge points per step until remainingDistance is used up, and
    /// carries past the end through the tail hub or from the start of the same spline. Unless
    /// noQuantise is set for the first point, the position snaps down to a multiple of increment
    /// while more than a step remains: 23 with step 10 becomes 20, and 3 is added back. The last
    /// step shrinks to land exactly on the end.
    /// </summary>
    private void HandleSpline(TrackSpline _spline, bool noQuantise, float splineDistance, float increment, float currDistance, float remainingDistance)
    {   
        while (true)
        {
            // If we've come off the end of the current spline...
            if (splineDistance > _spline.Length)
            {
                float   oldDistance = splineDistance - _spline.Length;

                // Continue at beginning of next spline.
                if (_spline.HubAtTail != null)
                {
                    HandleHub(_spline.HubAtTail, oldDistance, increment, currDistance, remainingDistance);
                }
                else
                {
                    HandleSpline(_spline, noQuantise, oldDistance, increment, currDistance, remainingDistance);
                }
                break;
            }
    
            // Quantise distance if we're not overflowing, which prevents a segment
            // being crunched up at the end of a spline.
            if (remainingDistance > increment && !noQuantise)
            {
                float   oldDistance = splineDistance;
                float   newDistance = Mathf.Floor(splineDistance/increment) * increment;
                remainingDistance += oldDistance - newDistance;
                splineDistance = newDistance;
            }
            
            // Add a path point for the current position
            noQuantise = false;
            
            float   currT = _spline.ReParamStoT(splineDistance);
            Vector3 currPos, currBin, currTan;
            float   currWidth;
            _spline.InfoAtT(currT, out currPos, out currTan, out currBin, out currWidth);
            // Both edges sit currWidth plus m_pathExtraWidth from the centre along the binormal.
            Vector3 currOffset = currBin * (currWidth + m_pathExtraWidth);
            AddPathPoint(currPos + currOffset, currDistance);  
            AddPathPoint(currPos - currOffset, currDistance);

            // If we're done here, cut out.
            if (remainingDistance <= 0f)
            {
                break;
            }
            
            // Increment.
            increment = Mathf.Min(increment, remainingDistance);
            splineDistance += increment;
            currDistance += increment;
            remainingDistance -= increment;
        }
    }
    
    /// <summary>
    /// Treats a hub as a run of its diameter. Inside it, each step adds two corners and recurses
    /// once. Past it, the walk continues on every outgoing spline with the leftover distance, so
    /// the path branches and each branch adds its own points.
    /// </summary>
    private void HandleHub(TrackHub _hub, float _hubDistance, float _increment, float _currDistance, float _remainingDistance)
    {
        // How far along the hub are we to jump onto the spline?
        float hubDiameter = 2f * _hub.Radius;
        if (_hubDistance < hubDiameter)
        {
            // We're on the hub. Snap between distance from left -> right.
            Vector3 centre = _hub.transform.position;
            // The offset is along world X and Z, not the hub's rotation, so the corners lie
            // diagonally at ±radius.
            Vector3 delta = new Vector3(_hub.Radius, 0f, _hub.Radius);
            AddPathPoint(centre + delta, _currDistance);
            AddPathPoint(centre - delta, _currDistance);
            
            // ..and continue
            if (_remainingDistance > 0f)
            {
                float   increment = Mathf.Min(_increment, _remainingDistance);
                HandleHub(_hub, _hubDistance + increment, increment, _currDistance + increment, _remainingDistance - increment);
            }
        }
        else
        {
            // We're on the spline, so go as normal
            float   newSplineDistance = _hubDistance - hubDiameter;
            for (int i=0; i<_hub.NumSectors; i++)
            {
                if (_hub.IsSectorOutgoing(i))
                {
                    HandleSpline(_hub.SplineAtSector(i), false, newSplineDistance, _increment, _currDistance, _remainingDistance);
                }
            }
        }
    }
    
    /// <summary>
    /// Points are stored relative to the current m_position, matching the camera-relative plane
    /// tests, and marked inner by path distance. Capacity doubles when full, for example from 128
    /// to 256.
    /// </summary>
    private void AddPathPoint(Vector3 _point, float _dist)
    {
        if (m_numPathPoints >= m_pathPoints.Length)
        {
            PathPoint[] newPathPoints = new PathPoint[m_pathPoints.Length * 2];
            m_pathPoints.CopyTo(newPathPoints, 0);
            m_pathPoints = newPathPoints;
        }
        
        m_pathPoints[m_numPathPoints].position = _point - m_position;
        m_pathPoints[m_numPathPoints].inner = _dist < m_innerDist;
        ++m_numPathPoints;
    }
    
    
    // Track vehicles
    public void TrackObject(Vehicle _vehicle, bool _isPlayable)
    {
        // Find an empty slot.
        int k = m_numVehicles++;
        
        // Appends to m_vehicles, which has c_maxVehicles slots. With more than one playable
        // vehicle, the MP area and its corners are used, and FixedUpdate sees the count change and
        // rebuilds the cached state.
        m_vehicles[k].m_vehicle = _vehicle;
        m_vehicles[k].m_isPlayable = _isPlayable;

        if (_isPlayable)
        {
            ++m_numPlayableVehicles;
        }

        int playableIndex = m_numPlayableVehicles > 1 ? 1 : 0;
        m_playableArea      = m_playableAreas[playableIndex];
        m_boundingCorners   = m_boundingCorners2[playableIndex];
    }
    
    /// <summary>
    /// Finds the first slot holding the same reference, corrects the playable count and moves the
    /// last slot into it. A vehicle that is not tracked changes nothing.
    /// </summary>
    public void UntrackObject(Vehicle _vehicle)
    {
        VehicleInfoFind find = new VehicleInfoFind(_vehicle);
        int             k = Array.FindIndex(m_vehicles, find.Predicate);
        
        // Move last item to stop holes, and clear out the last index.
        if (k >= 0)
        {
            if (m_vehicles[k].m_isPlayable)
            {
                --m_numPlayableVehicles;
            }
            
            int     last = --m_numVehicles;
            m_vehicles[k]       = m_vehicles[last];
            m_vehicles[last]    = new VehicleInfo();
        }
    }

    // Vehicle tracking predicate.
    private class VehicleInfoFind
    {
        /// <summary>
        /// Carries the vehicle to match so that Array.FindIndex gets a predicate; == on the
        /// interface type compares references.
        /// </summary>
        private Vehicle     m_vehicle;
        public VehicleInfoFind(Vehicle _vehicle)
        {
            m_vehicle = _vehicle;
        }
        
        public bool Predicate(VehicleInfo _vehicleInfo)
        {
            return _vehicleInfo.m_vehicle == m_vehicle;
        }
    }

    /// <summary>
    /// With more than one human, a side's minimum border becomes m_visibleButtonSize * 2 / aspect
    /// if any human's corner mask includes a corner on that side; otherwise both stay 0. Zeroing
    /// m_cachedFov makes the next FixedUpdate run UpdateCachedState. The setter reads m_camera, so
    /// Awake must have run first.
    /// </summary>
    public TouchInputManager TouchInputManager
    {
        set
        {
            m_touchInputManager = value;

            // CALL THIS FUNCTION ONLY DURING RACE LOADING

            // Extract offscren touch information from TouchInputManager.
            m_minLeftBorder = 0f;
            m_minRightBorder = 0f;

            m_cachedFov = 0f;
            int humanCount = m_touchInputManager.NumHumans;
            if (humanCount > 1)
            {
                TouchInputManager.CornerMask allHumansMask = TouchInputManager.CornerMask.None;
                for (int i = 0; i < humanCount; i++)
                {
                    allHumansMask |= m_touchInputManager.GetCornerMask(i);
                }
                if ((allHumansMask & (TouchInputManager.CornerMask.BottomLeft | TouchInputManager.CornerMask.TopLeft)) != 0)
                {
                    m_minLeftBorder = 1f;
                }
                if ((allHumansMask & (TouchInputManager.CornerMask.BottomRight | TouchInputManager.CornerMask.TopRight)) != 0)
                {
                    m_minRightBorder = 1f;
                }
            }
            float borderScale = m_touchInputManager.m_visibleButtonSize * (2f / m_camera.aspect);
            m_minLeftBorder *= borderScale;
            m_minRightBorder *= borderScale;
        }
        get
        {
            return m_touchInputManager;
        }
    }
};
