/*
 * Drives the cosmetic side of one Vehicle: paint tint, shadows, player highlight, grapple rope and
 * steam, a ribbon trail with a shadow copy, snow spray, skid and oil-slick marks, and collision
 * and reward particles and sounds. After Awake has cached the transform, the owner calls Init with
 * the Vehicle; Init builds each enabled sub-system and subscribes to the vehicle's events, which
 * OnDestroy unsubscribes. VehicleFixedUpdate advances step-rate state such as the rope length
 * proportion, snow spray force and lightmap sampling. VehicleUpdate reads that state each frame,
 * blending the rope by the interpolation factor, to rebuild the rope, trail, spray and mark
 * meshes. Emitters, the skid mark pool, the skid mixer and the steam renderer come from static Get
 * calls and are shared with other vehicles.
 */
using UnityEngine;
using System;
using System.Collections;

public class VehicleVisuals : MonoBehaviour
{
	private const float c_minorCollisionVelocity = 2.0f;
	/// <summary>
	/// Squared so CollisionEnter can compare against sqrMagnitude without a square root;
	/// SurroundCollisionEnter uses the unsquared values against a projected speed.
	/// </summary>
	private const float c_minorCollisionVelocitySq = c_minorCollisionVelocity*c_minorCollisionVelocity;
	
	private const float c_majorCollisionVelocity = 4.0f;
	private const float c_majorCollisionVelocitySq = c_majorCollisionVelocity*c_majorCollisionVelocity;
	
	/// <summary>
	/// m_snowSprayForce moves toward its target by at most 2.5 per second, so a full swing between
	/// 0 and 1 takes 0.4 s.
	/// </summary>
	private const float c_snowSprayFadeRate = 2.5f;
	/// <summary>
	/// Grapple force below 10 gives no spray; the 1/60 scale maps forces 10..70 onto 0..1 before
	/// the result is squared.
	/// </summary>
	private const float c_snowSprayForceClip = 10.0f;
	private const float c_snowSprayForceScale = 1.0f/60.0f;
	private const float c_snowSprayAlphaScale = 1.2f;
	private const float c_snowSpraySegmentTime = 0.02f;
	private const float c_snowSprayAlphaThreshold = 0.01f;
	private const float c_snowSprayWidth = 1.75f;
	private const float c_snowSprayUpOffset = 0.1f;
	private const float c_snowSpraySideOffset = 2.0f;
	private const int c_snowSpraySegmentCount = 20;
	
	/// <summary>
	/// Hysteresis: a new skid mark starts only when spray force exceeds 0.25, but an existing mark
	/// carries on until the force drops to 0.1.
	/// </summary>
	private const float c_skidMarkAlphaThreshold = 0.25f;
	private const float c_skidMarkAlphaThresholdSkidding = 0.1f;
	private const float c_skidMarkFadeTime = 10.0f;
	private const float c_skidMarkWidth = 0.4f;
	private const float c_skidMarkUpOffset = 0.05f;
	private const float c_skidMarkSegmentSize = 1.0f;
	
	/// <summary>
	/// Also sets the segment count of the rope line mesh.
	/// </summary>
	private const int c_numRopeParticles = 16;
	private const bool c_ropeSimEnabled = true;
	
	private const float c_humanVolumeScale = 1.0f;
	private const float c_nonHumanVolumeScale = 0.3f;

	/// <summary>
	/// During the deploy animation the trail grows to 1% of its full length over 0.5 s, drawn with
	/// alpha 0.
	/// </summary>
	private const float c_trailDeployTime = 0.5f;
	private const float c_trailDeployAmount = 0.01f;
	private const float c_trailDeployAlpha = 0.0f;
	
	/// <summary>
	/// Read through RenderTrailShadow only inside Init, so a change affects visuals initialised
	/// afterwards.
	/// </summary>
	public static bool s_renderTrailShadows = true;
	
	private static Color c_miniRewardColour = new Color(0.4f, 0.6f, 1.0f, 1.0f);
	
	// Public Varibles
	public float m_trailEmissiveAmount = 0.5f;
	public Vector3 m_grappleGunOffset = Vector3.zero;
	/// <summary>
	/// x is a vertical lift and y an offset along the vehicle's forward axis; the Vector3
	/// initialiser's z is dropped.
	/// </summary>
	public Vector2 m_trailOffset = new Vector3(0.1f, -1.5f);
	public float m_trailSegmentSize = 0.5f;
	public float m_trailWidth = 1.0f;
	public int m_trailSegmentCount = 20;
	public bool m_enableTrailColour = true;
	/// <summary>
	/// When false, VehicleUpdate skips the rope frustum test and passes a null camera to the mesh
	/// updates.
	/// </summary>
	private bool m_enableFrustumCulling = true;
	/// <summary>
	/// Set by SetTrailAlpha and used as the alpha of each new trail head.
	/// </summary>
	private float m_trailAlpha = 1.0f;
	
	// Component reference data
	private Transform m_transform;
	private Vehicle m_vehicle;
	private int m_trackParticleDistributorMask;
	private LightmapSampler m_lightmapSampler;
	private Shadow m_shadow;
	private ShadowBlob m_shadowBlob;
	/// <summary>
	/// Eased toward 0 or 1 at 5 per second in VehicleUpdate; drives the player highlight fade.
	/// </summary>
	private float m_proximityAlpha;
	private PlayerIdentifier m_playerIdentifier;

	// Trail data
	private TrailMesh m_trail;
	private TrailMesh m_trailShadow;
	/// <summary>
	/// Stays false until DeployTrailAnim finishes; until then VehicleUpdate leaves the trail to the
	/// deploy animation.
	/// </summary>
	private bool m_trailDeployed = false;
	private Color m_trailShadowColour;
	private Vector3 m_trailShadowOffset;
	
	// Grapple data
	private Vector3 m_grapplePointPos = Vector3.zero;
	private float m_grapplePointRadius = 0.0f;
	/// <summary>
	/// Visible rope proportion in 0..1; the old value lets VehicleUpdate blend between the last two
	/// fixed steps.
	/// </summary>
	private float m_grappleLengthProp = 0.0f;
	private float m_grappleLengthPropOld = 0.0f;
	private Rope m_rope;
	private LineMesh m_ropeLine;
	private GameObject m_ropeLineGO;
	
	// Prefab instances references
	private ParticleEmitter m_collisionParticleEmitter;
	private ParticleEmitter m_sparksParticleEmitter;
	private ParticleEmitter m_miniRewardSparksParticleEmitter;
	private ParticleEmitter m_miniRewardSparksReversedParticleEmitter;

	public AudioBank m_grappleBank;
	public AudioBank m_crashBank;
	public AudioBank m_recoilBank;
	public AudioBank m_wallCrashBank;
	public AudioBank m_miniRewardAcquiredBank;
	public AudioBank m_miniRewardReleasedBank;
	public AudioBank m_boostBank;
	
	public GameObject m_explosionPrefab;
	public GameObject m_collisionPrefab;
	public GameObject m_sparksPrefab;
	public GameObject m_miniRewardSparksPrefab;
	public GameObject m_miniRewardSparksReversedPrefab;
	public GameObject m_headlightPrefab;
	
	public GameObject m_launchSteamPrefab;
	private ParticleEmitter m_launchSteamEmitter;
	private ParticleSys m_launchSteamParticleSys;
	
	public GameObject m_snowBlastPrefab;
	private ParticleEmitter m_snowBlastParticleEmitter;
	private ParticleSys m_snowBlastParticleSys;
	
	// Snow spray
	public Rect m_trailUVRect;
	public Rect m_grappleUVRect;
	
	private TrailMesh m_snowSpray;
	private SimpleAtlas m_snowSprayAtlas;
	/// <summary>
	/// 0..1; eased in VehicleFixedUpdate, then used as spray alpha, as the skid mark threshold and
	/// as input to the skid mixer.
	/// </summary>
	private float m_snowSprayForce;
	/// <summary>
	/// The front wheel on the grapple side, which the spray and its skid mark come from.
	/// </summary>
	private VehicleTypes.Wheel m_snowSpraySide;
	
	// Skidmarks
	private SkidMarkManager m_skidMarkManager;
	private SkidMark m_currentSkidMark;
	private SkidMark m_currentOilSlickMark;
	private VehicleTypes.Wheel m_currentOilSlickSide;
	
	// Audio
	private AudioPlayer m_audioPlayer;
	private SkidMixer m_skidMixer;
	private float m_volumeScale;
	
	// Grapple steam
	private GrappleSteamRenderer m_grappleSteamRenderer;
	
	// Mini rewards
	private float m_miniRewardTime = 0.0f;
	/// <summary>
	/// Seconds of boost sparks left, counted down in VehicleFixedUpdate.
	/// </summary>
	private float m_miniRewardBoostReleaseTime = 0.0f;
	/// <summary>
	/// -1 means no shock particle is alive, which lets TriggerMiniReward emit a new one.
	/// </summary>
	private int m_miniRewardParticleId = -1;
	
	// Stealth
	private ObscuredRenderer m_obscuredRenderer;

#region MonoBehaviour
	void Awake()
	{
	    // Init reads m_transform, so Awake has to run before Init is called.
	    m_transform = transform;
		m_audioPlayer = gameObject.AddComponent<AudioPlayer>();

		m_obscuredRenderer = gameObject.GetComponentInChildren<ObscuredRenderer>();
	}
	
	/// <summary>
	/// Must be called once after Awake; every sub-system below exists only when its Render property
	/// and the listed conditions hold at this moment.
	/// </summary>
	public void Init(Vehicle _vehicle, bool _enableShadowBlob = true)
	{
		m_vehicle = _vehicle;
		
		if (renderer != null)
		{
			renderer.material.color = m_vehicle.Colour;
		}
		
		Renderer vehicleRenderer = null;
		
		// The first child with a renderer becomes the Shadow's renderer; children tagged
		// PlayerColour get their first two materials tinted, so such a child needs at least two
		// materials.
		for (int i = 0; i < m_transform.GetChildCount(); i++)
		{
			Transform child = m_transform.GetChild(i);
			
			if (child.renderer != null)
			{
				if (vehicleRenderer == null)
				{
					vehicleRenderer = child.renderer;
				}
				
				if (child.tag == "PlayerColour")
				{
					child.renderer.materials[0].color = m_vehicle.Colour;
					child.renderer.materials[1].color = m_vehicle.Colour;
				}
			}
		}
		
		// At low particle detail the mask is 1, so track snow particles are emitted only when the
		// distributor is even; a mask of 0 lets every call emit.
		m_trackParticleDistributorMask = (RenderSettings.s_particleDetail == RenderSettings.ParticleDetail.Low) ? 1 : 0;
		
		if (RenderShadow)
		{
			m_shadow = gameObject.AddComponent<Shadow>();
			// Mathf.Max turns a negative ColourIndex into 0.
			m_shadow.Index = Mathf.Max(m_vehicle.ColourIndex, 0);
			m_shadow.Renderer = vehicleRenderer;
		}
		if (RenderShadowBlob && _enableShadowBlob)
		{
			m_shadowBlob = gameObject.AddComponent<ShadowBlob>();
			m_shadowBlob.Index = Mathf.Max(m_vehicle.ColourIndex, 0);
		}
		
		if (m_vehicle.IsLocalHuman && Settings.HighlightPlayer)
		{
			m_playerIdentifier = gameObject.AddComponent<PlayerIdentifier>();
			m_playerIdentifier.Index = Mathf.Max(m_vehicle.ColourIndex, 0);
		}
		
		if (RenderTrail)
		{
			m_trail = TrailMesh.Create(m_transform.position, m_trailUVRect, m_enableTrailColour ? m_vehicle.Colour : Color.white, m_trailSegmentCount);
			m_trail.renderer.sharedMaterial = (Material)Resources.Load("Materials/TrailGrapple");
			
			if (RenderTrailShadow)
			{
				// Shadow colour is the inverse of the scene's vehicle shadow colour times 0.7;
				// e.g. (0.2, 0.3, 0.4) becomes (0.8, 0.7, 0.6), then (0.56, 0.49, 0.42), with
				// alpha scaled by 0.7 as well. Without RenderSettings it is white times 0.7.
				m_trailShadowColour = Color.white;
				RenderSettings renderSettings = SceneSettings.RenderSettings;
				if (renderSettings)
				{
					m_trailShadowColour = renderSettings.m_vehicleShadowColour;
					m_trailShadowColour.r = 1.0f-m_trailShadowColour.r;
					m_trailShadowColour.g = 1.0f-m_trailShadowColour.g;
					m_trailShadowColour.b = 1.0f-m_trailShadowColour.b;
				}
				m_trailShadowColour *= 0.7f;
				
				const float c_trailShadowUVSize = 0.90625f;
				// The 0.90625-high UV band is centred vertically, starting at (1 - 0.90625) * 0.5
				// = 0.046875.
				Rect trailUVRect = new Rect(0.0f, (1.0f-c_trailShadowUVSize)*0.5f, 0.2266f, c_trailShadowUVSize);
				m_trailShadow = TrailMesh.Create(m_transform.position, trailUVRect, m_trailShadowColour, m_trailSegmentCount);
				m_trailShadow.renderer.sharedMaterial = (Material)Resources.Load("Materials/TrailGrappleShadow");
				
				m_trailShadowOffset = new Vector3(0.5f, -0.05f, -0.5f);
				
				GameObject mainLight = GameObject.FindGameObjectWithTag("MainLight");
				if (mainLight != null)
				{
					// The main light's forward direction, 1.25 long and flattened to the ground
					// plane, so a steep light gives a shorter offset.
					m_trailShadowOffset = mainLight.transform.forward*1.25f;
					m_trailShadowOffset.y = 0.0f;
				}
			}
		}
		
		if (RenderSnowSpray)
		{
			m_snowSprayAtlas = (SimpleAtlas)Resources.Load("Atlases/SnowSprayAtlas");
			m_snowSpray = TrailMesh.Create(m_transform.position, m_snowSprayAtlas.GetFrameUVRect(0), Color.white, c_snowSpraySegmentCount);
			m_snowSpray.renderer.sharedMaterial = (Material)Resources.Load("Materials/SnowSpray");
			LineMeshAnimator snowSprayAnim = m_snowSpray.gameObject.AddComponent<LineMeshAnimator>();
			snowSprayAnim.SetAtlas(m_snowSprayAtlas);
			snowSprayAnim.PlayAnimation(0);
		}

		if (RenderSkidmarks)
		{
			m_skidMarkManager = SkidMarkManager.Get();
		}
		
		if (RenderRope)
		{
			m_rope = new Rope(c_numRopeParticles);
			// m_rope was just created, so the line gets one segment per rope particle;
			// VehicleUpdate draws a straight two-point line via SetLine when there is no rope.
			int ropeLineNumSegments = ((m_rope == null) ? 2 : c_numRopeParticles);
			m_ropeLine = LineMesh.Create(m_transform.position, m_grappleUVRect, Color.white, ropeLineNumSegments);
			m_ropeLine.renderer.sharedMaterial = (Material)Resources.Load("Materials/TrailGrapple");
			m_ropeLineGO = m_ropeLine.gameObject;
		}
		
		if (RenderCollisions)
		{
			SharedParticles sharedParticles = SharedParticles.Get();
			m_collisionParticleEmitter = sharedParticles.GetEmitter(m_collisionPrefab);
			m_sparksParticleEmitter = sharedParticles.GetEmitter(m_sparksPrefab);
			m_miniRewardSparksParticleEmitter = sharedParticles.GetEmitter(m_miniRewardSparksPrefab);
			m_miniRewardSparksReversedParticleEmitter = sharedParticles.GetEmitter(m_miniRewardSparksReversedPrefab);
			
			m_launchSteamEmitter = sharedParticles.GetEmitter(m_launchSteamPrefab);
			// Launch steam and snow blast are emitted through the ParticleSys on the shared
			// emitters' objects, not through the emitters themselves.
			m_launchSteamParticleSys = m_launchSteamEmitter.gameObject.GetComponent<ParticleSys>();
			
			m_snowBlastParticleEmitter = sharedParticles.GetEmitter(m_snowBlastPrefab);
			m_snowBlastParticleSys = m_snowBlastParticleEmitter.gameObject.GetComponent<ParticleSys>();
		}
		
		// Headlight flares
		if (SceneSettings.RenderSettings.m_night && m_headlightPrefab != null && m_vehicle.IsLocalHuman)
		{
			GameObject headlight0 = UnityEngine.Object.Instantiate(m_headlightPrefab) as GameObject;
			if (headlight0 != null)
			{
				headlight0.transform.parent = this.transform;
				headlight0.transform.localPosition = new Vector3(-0.5f, 0.3f, 1.2f);
				headlight0.transform.localRotation = Quaternion.identity;
			}
			GameObject headlight1 = UnityEngine.Object.Instantiate(m_headlightPrefab) as GameObject;
			if (headlight1 != null)
			{
				headlight1.transform.parent = this.transform;
				headlight1.transform.localPosition = new Vector3(0.5f, 0.3f, 1.2f);
				headlight1.transform.localRotation = Quaternion.identity;
			}
		}
		
		m_lightmapSampler = gameObject.AddComponent<LightmapSampler>();
		
		m_grappleSteamRenderer = GrappleSteamRenderer.Get();
		
		// don't deploy trail in racing mode, race control will deploy when countdown finishes
		if(GameObject.FindWithTag("RaceControl") == null)
		{
			DeployTrail(c_trailDeployTime, c_trailDeployAmount);
		}

		
		// Unity calls OnEnable before Init, when m_vehicle is still null, so the first skid mixer
		// registration happens here; the null check prevents a second one.
		if (m_skidMixer == null)
		{
			m_skidMixer = SkidMixer.Get();
			m_skidMixer.AddClient(this, m_vehicle.IsLocalHuman);
		}

		// Vehicles flagged ScaleAudioVolume play at 0.3 volume, the rest at full volume.
		m_volumeScale = (m_vehicle.ScaleAudioVolume) ? c_nonHumanVolumeScale : c_humanVolumeScale;
		
		// These handlers stay subscribed until OnDestroy removes them.
		m_vehicle.OnGrappleEvent += OnGrapple;
		m_vehicle.OnGrappleReleaseEvent += OnGrappleRelease;
		m_vehicle.OnOilSlickEvent += OnOilSlick;
		m_vehicle.OnDeathEvent += OnDeath;
		m_vehicle.OnBoostEvent += OnBoost;
	}
	
	void OnEnable()
	{
		// The mesh objects are switched to match this component's enabled state.
		if (m_trail != null)
		{
			m_trail.gameObject.active = true;
		}
		if (m_trailShadow != null)
		{
			m_trailShadow.gameObject.active = true;
		}
		if (m_snowSpray != null)
		{
			m_snowSpray.gameObject.active = true;
		}
		
		if (m_ropeLineGO != null)
		{
			m_ropeLineGO.active = true;
		}
		
		// Re-registers after OnDisable removed the client, but only once Init has set m_vehicle.
		if (m_vehicle != null && m_skidMixer == null)
		{
			m_skidMixer = SkidMixer.Get();
			m_skidMixer.AddClient(this, m_vehicle.IsLocalHuman);
		}
	}
	
	void OnDisable()
	{	
		if (m_trail != null)
		{
			m_trail.gameObject.active = false;
		}
		if (m_trailShadow != null)
		{
			m_trailShadow.gameObject.active = false;
		}
		if (m_snowSpray != null)
		{
			m_snowSpray.gameObject.active = false;
		}
		
		if (m_ropeLineGO != null)
		{
			m_ropeLineGO.active = false;
		}
		
		if (m_skidMixer != null)
		{
			m_skidMixer.RemoveClient(this);
			m_skidMixer = null;
		}
		
		// Open marks are ended so they fade over c_skidMarkFadeTime instead of being left
		// half-drawn while disabled.
		if (m_currentSkidMark != null)
		{
			m_currentSkidMark.End(c_skidMarkFadeTime);
			m_currentSkidMark = null;
		}
		
		if (m_currentOilSlickMark != null)
		{
			m_currentOilSlickMark.End(c_skidMarkFadeTime);
			m_currentOilSlickMark = null;
		}
	}
	
	void OnDestroy()
	{
		// Guards against destroy without Init, when no events were subscribed.
		if (m_vehicle != null)
		{
			m_vehicle.OnGrappleEvent -= OnGrapple;
			m_vehicle.OnGrappleReleaseEvent -= OnGrappleRelease;
			m_vehicle.OnOilSlickEvent -= OnOilSlick;
			m_vehicle.OnDeathEvent -= OnDeath;
			m_vehicle.OnBoostEvent -= OnBoost;
		}
		
	    if (m_skidMixer)
		{
			m_skidMixer.RemoveClient(this);
			m_skidMixer = null;
		}
		
		if (m_trail != null)
		{
			m_trail.Destroy();
			m_trail = null;
		}
		if (m_trailShadow != null)
		{
			m_trailShadow.Destroy();
			m_trailShadow = null;
		}
		if (m_snowSpray != null)
		{
			m_snowSpray.Destroy();
			m_snowSpray = null;
		}
		m_snowSprayAtlas = null;
		
		// Marks are ended rather than destroyed, so they still fade out after this vehicle is
		// gone.
		if (m_currentSkidMark != null)
		{
			m_currentSkidMark.End(c_skidMarkFadeTime);
			m_currentSkidMark = null;
		}
		
		if (m_currentOilSlickMark != null)
		{
			m_currentOilSlickMark.End(c_skidMarkFadeTime);
			m_currentOilSlickMark = null;
		}
		
		m_skidMarkManager = null;
		
		if (m_ropeLine != null)
		{
			m_ropeLine.Destroy();
			m_ropeLine = null;
		}
		
		m_lightmapSampler = null;
		
		m_grappleSteamRenderer = null;
		
		m_vehicle = null;
	}
#endregion
	
	/// <summary>
	/// _distributor spreads work over calls: the skid mixer updates when its lowest bit is clear,
	/// and track snow particles follow m_trackParticleDistributorMask.
	/// </summary>
	public void VehicleFixedUpdate(int _distributor)
	{
		// Per-step rates: the rope reaches full length in 4 steps while grappling and takes 20
		// steps to retract.
		const float c_grappleLengthInRate = 0.25f;
		const float c_grappleLengthOutRate = 0.05f;
		
		TrackSpline trackSpline = m_vehicle.CurrentTrackSpline;
		TrackHub trackHub = m_vehicle.CurrentTrackHub;
		if (m_lightmapSampler != null)
		{
			if (trackSpline != null)
			{
				m_lightmapSampler.UpdateForTrackSpline(trackSpline, m_vehicle.CurrentT, m_vehicle.TrackPoint, m_vehicle.TrackNormal, m_vehicle.TrackTangent, m_vehicle.TrackWidth);
			}
			else if (trackHub != null)
			{
				m_lightmapSampler.UpdateForTrackHub(trackHub);
			}
		}
		
		// Boost sparks are emitted every call while the release timer set by
		// ReleaseMiniRewardBoost is positive.
		m_miniRewardBoostReleaseTime -= Time.deltaTime;
		if (m_miniRewardBoostReleaseTime > 0.0f)
		{
			MiniRewardBoostUpdate();
		}
		else
		{
			m_miniRewardBoostReleaseTime = 0.0f;
		}
		
		if (m_shadowBlob != null)
		{
			// Passes the cross product of track tangent and track normal plus the vehicle's
			// forward direction.
			m_shadowBlob.SetTrackData(Vector3.Cross(m_vehicle.TrackTangent, m_vehicle.TrackNormal), m_vehicle.Forward);
		}
		
		if (m_skidMixer != null && (_distributor & 1) == 0)
		{
			m_skidMixer.UpdateClient(this, m_transform.position, m_vehicle.Velocity.magnitude, m_snowSprayForce);
		}
		
		if ((_distributor & m_trackParticleDistributorMask) == 0)
		{
			Vector3 trackPoint = m_vehicle.TrackPoint;
			// The snow emit point is raised to the track centre height plus 1.
			trackPoint.y += m_vehicle.TrackCentreHeight + 1.0f;
			this.ApplyTrackSnowParticles(m_vehicle.Position, m_vehicle.Velocity, trackPoint, m_vehicle.TrackTangent, m_vehicle.TrackNormal, m_vehicle.TrackWidth);
		}
		
		GrapplePoint grapplePoint = m_vehicle.GrapplePoint;
		float grappleForce = m_vehicle.GrappleForce;
		Vector3 grappleFrontPos = m_vehicle.GrappleFrontPos;
		
		// Rope
		if (m_rope != null)
		{
			// Stored before the change so VehicleUpdate can interpolate between the two values.
			m_grappleLengthPropOld = m_grappleLengthProp;
			m_grappleLengthProp += (grapplePoint != null) ? c_grappleLengthInRate : -c_grappleLengthOutRate;
			m_grappleLengthProp = Mathf.Clamp01(m_grappleLengthProp);
			// The rope keeps simulating after release until its proportion has run down to zero.
			if (grapplePoint != null || m_grappleLengthProp > 0.0f)
			{
				m_rope.Update(grappleForce, grappleFrontPos, ref m_grapplePointPos, m_grapplePointRadius);
			}
		}
		
		if (grapplePoint != null)
		{
			// Sparks start 1.4 units from the rope end toward the grapple gun and fly that way at
			// 14 plus a random ±6 on x and z, with no vertical speed.
			Vector3 sparkPosition = m_grapplePointPos;
			Vector3 sparkDirection = (grappleFrontPos-sparkPosition);
			sparkDirection.Normalize();
			sparkPosition += sparkDirection*1.4f;
			float sparkForwardSpeed = 14.0f;
			float sparkRandomSpeed = 6.0f;
			Vector3 sparkVelocity = Vector3.zero;
			sparkVelocity.x = UnityEngine.Random.Range(-sparkRandomSpeed, sparkRandomSpeed);
			sparkVelocity.z = UnityEngine.Random.Range(-sparkRandomSpeed, sparkRandomSpeed);
			sparkVelocity.x += sparkDirection.x*sparkForwardSpeed;
			sparkVelocity.z += sparkDirection.z*sparkForwardSpeed;
			
			RenderSettings rs = SceneSettings.RenderSettings;
			rs.EmitSparkParticle(sparkPosition, sparkVelocity);
		}
		
		// Snow spray
		if (m_snowSpray != null)
		{
			if (grapplePoint != null)
			{
				float grapplePointSide = Vector3.Dot(grapplePoint.Position-m_vehicle.Position, m_vehicle.Right);
				// A positive dot with Right means the grapple point is on the right, so the right
				// front wheel sprays.
				VehicleTypes.Wheel snowSpraySide = (grapplePointSide > 0.0f) ? VehicleTypes.Wheel.FR : VehicleTypes.Wheel.FL;
				if (snowSpraySide != m_snowSpraySide)
				{
					// The open skid mark belongs to the old side, so it is ended to keep the mark
					// from jumping across the vehicle.
					if (m_currentSkidMark != null)
					{
						m_currentSkidMark.End(c_skidMarkFadeTime);
						m_currentSkidMark = null;
					}
					
					m_snowSpraySide = snowSpraySide;
				}
				
				float n = 0.0f;
				// Spray only builds while visible and with the spraying wheel grounded; e.g.
				// grapple force 40 gives (40 - 10) / 60 = 0.5, squared to 0.25, while 10 or less
				// gives 0 and 70 or more gives 1.
				if (IsVisible && m_vehicle.IsWheelGrounded(m_snowSpraySide))
				{
					n = Mathf.Abs(grappleForce);
					n = Mathf.Clamp01((n-c_snowSprayForceClip)*c_snowSprayForceScale);
					n = Mathf.Clamp01(n*n);
				}
				
				// Moves toward n without overshooting; with deltaTime 0.02 each step changes the
				// force by at most 0.05.
				if (m_snowSprayForce > n)
				{
					m_snowSprayForce = Mathf.Max(n, m_snowSprayForce-Time.deltaTime*c_snowSprayFadeRate);
				}
				else
				{
					m_snowSprayForce = Mathf.Min(n, m_snowSprayForce+Time.deltaTime*c_snowSprayFadeRate);
				}
			}
			else
			{
				// Without a grapple the spray fades to zero at the same rate.
				m_snowSprayForce = Mathf.Max(0.0f, m_snowSprayForce-Time.deltaTime*c_snowSprayFadeRate);
			}
		}
		
	}
	
	/// <summary>
	/// _interpolation blends rope length between the previous and current fixed steps; Mathf.Lerp
	/// clamps it to 0..1.
	/// </summary>
	public void VehicleUpdate(float _interpolation)
	{
		if (m_shadowBlob != null)
		{
			m_shadowBlob.SetPosition(m_transform.position);
		}
		
		Color trackUsedLightColour;
		if (m_lightmapSampler != null)
		{
			trackUsedLightColour = m_lightmapSampler.CoarseLighting;
		}
		else
		{
			trackUsedLightColour = Color.white;
		}
		DynamicCamera dynamicCamera = m_enableFrustumCulling ? DynamicCamera.Get : null;
		
		// Rope
		if (m_ropeLine != null)
		{	
			bool grappling = m_vehicle.GrapplePoint != null;
			
			float grappleLengthProp = Mathf.Lerp(m_grappleLengthPropOld, m_grappleLengthProp, _interpolation);
			if (grappling || grappleLengthProp > 0.0f)
			{
				Vector3 grappleFrontPos = m_transform.TransformPoint(m_grappleGunOffset);
				
				bool ropeVisible = true;
				if (dynamicCamera != null)
				{
					// The rope's bounding sphere is centred between gun and rope end with half
					// their distance as radius; when it is outside the frustum the rope object is
					// switched off and not rebuilt.
					Vector3 ropeCenter = (grappleFrontPos+m_grapplePointPos)*0.5f;
					float ropeRadius = (grappleFrontPos-m_grapplePointPos).magnitude*0.5f;
					ropeVisible = dynamicCamera.IsSphereInClipFrustum(ropeCenter, ropeRadius);
				}
				m_ropeLineGO.active = ropeVisible;
				if (ropeVisible)
				{
					if (m_rope != null)
					{
						m_rope.AddToLineMesh(m_ropeLine, _interpolation, grappleFrontPos.y, m_grapplePointPos.y, grappleLengthProp, grappling, grappleFrontPos, trackUsedLightColour);
					}
					else
					{
						m_ropeLine.SetLine(grappleFrontPos, m_grapplePointPos, 0.15f, trackUsedLightColour, Color.white);
					}
				}
				
				// Steam
				if (m_grappleSteamRenderer != null && m_grappleSteamRenderer.IsActive(m_vehicle.PlayerIndex))
				{
					const float steamHeight = 0.2f;
					
					Vector3 emitPosition = grappleFrontPos;
					Vector3 emitDirection = (m_grapplePointPos-emitPosition).normalized;
					emitPosition.y += steamHeight;
					
					m_grappleSteamRenderer.SetData(m_vehicle.PlayerIndex, emitPosition, emitDirection, trackUsedLightColour);
				}
			}
			else
			{
				m_ropeLineGO.active = false;
			}
		}
		
		// Trail
		if (m_trail != null && m_trailDeployed)
		{
			Color colour = m_enableTrailColour ? m_vehicle.Colour : Color.white;
			// Each channel is scaled by emissive + light * (1 - emissive); with emissive 0.5 and
			// red light 0.4 the red factor is 0.5 + 0.2 = 0.7.
			float trailLitAmount = 1.0f - m_trailEmissiveAmount;
			colour.r *= m_trailEmissiveAmount + trackUsedLightColour.r*trailLitAmount;
			colour.g *= m_trailEmissiveAmount + trackUsedLightColour.g*trailLitAmount;
			colour.b *= m_trailEmissiveAmount + trackUsedLightColour.b*trailLitAmount;
			colour.a = m_trailAlpha;
			
			Vector3 forward = m_transform.forward;
			Vector3 start = m_transform.position + forward*m_trailOffset.y;
			start.y += m_trailOffset.x;
			// Horizontal vector perpendicular to forward, giving the trail width across the
			// vehicle.
			Vector3 sideways = Vector3.Cross(Vector3.up, forward).normalized;
			m_trail.UpdateHeadSpatial(dynamicCamera, start, sideways*m_trailWidth, colour, m_trailSegmentSize);
			
			if (m_trailShadow != null)
			{
				start += m_trailShadowOffset;
				
				Color shadowColour = m_trailShadowColour;
				// With both track edges of type Air the trail shadow head is drawn black; the
				// vehicle Shadow below is switched off under the same condition.
				if (m_vehicle.InnerEdgeType == TrackEdgeType.Air &&
					m_vehicle.OuterEdgeType == TrackEdgeType.Air)
				{
					shadowColour = Color.black;
				}
				
				m_trailShadow.UpdateHeadSpatial(dynamicCamera, start, sideways*m_trailWidth, shadowColour, m_trailSegmentSize);
			}
		}
		
		// Snow spray
		if (m_snowSpray != null)
		{
			// The spray points sideways away from the vehicle on the spraying side: along Right
			// for FR, flipped for FL, with height removed.
			Vector3 sprayForward = m_transform.right;
			sprayForward.y = 0.0f;
			if (m_snowSpraySide == VehicleTypes.Wheel.FL)
			{
				sprayForward = -sprayForward;
			}
			Vector3 start = m_vehicle.GetWheelHitPosition(m_snowSpraySide);
			Vector3 end = start + sprayForward*c_snowSpraySideOffset;
			end.y += c_snowSprayUpOffset;
			PackedColour sprayColour;
			// Below 0.01 force the spray is transparent with zero direction, and the head is added
			// with no width.
			bool draw = m_snowSprayForce > c_snowSprayAlphaThreshold;
			if (draw)
			{
				sprayColour = trackUsedLightColour;
				sprayColour.a = m_snowSprayForce;
			}
			else
			{
				sprayColour = PackedColour.transparentBlack;
				sprayForward = Vector3.zero;
			}
			
			if (m_skidMarkManager != null)
			{
				// Start threshold for a new mark, lower continue threshold for an open one (see
				// c_skidMarkAlphaThreshold).
				if ((m_currentSkidMark == null && m_snowSprayForce > c_skidMarkAlphaThreshold) || (m_currentSkidMark != null && m_snowSprayForce > c_skidMarkAlphaThresholdSkidding))
				{
					Vector3 skidMarkPos = start;
					skidMarkPos.y += c_skidMarkUpOffset;
					
					if (m_currentSkidMark == null)
					{
						// The pool can be empty and return null; the next frame tries again.
						m_currentSkidMark = m_skidMarkManager.GetFreeSkidMark();
						if (m_currentSkidMark != null)
						{
							m_currentSkidMark.Begin(skidMarkPos, sprayForward*c_skidMarkWidth, sprayColour);
						}
					}
					else
					{
						// When NextPoint reports the mark is full, it is ended and a new one
						// starts on a later frame if force is still above the start threshold.
						bool needsNew = m_currentSkidMark.NextPoint(skidMarkPos, sprayForward*c_skidMarkWidth, c_skidMarkSegmentSize, sprayColour);
						if (needsNew)
						{
							m_currentSkidMark.End(c_skidMarkFadeTime);
							m_currentSkidMark = null;
						}
					}
				}
				else if (m_currentSkidMark != null)
				{
					m_currentSkidMark.End(c_skidMarkFadeTime);
					m_currentSkidMark = null;
				}
			}
			
			float sprayAlphaFade = Time.deltaTime;
			// Scaled after the skid marks have used the colour, so marks get the unscaled force as
			// alpha.
			sprayColour.a *= c_snowSprayAlphaScale;
			if (draw)
			{
				m_snowSpray.UpdateHeadTemporal(dynamicCamera, end, sprayForward*c_snowSprayWidth, sprayColour, c_snowSpraySegmentTime, sprayAlphaFade);
			}
			else
			{
				m_snowSpray.UpdateHeadTemporalNoWidth(dynamicCamera, end, sprayColour, c_snowSpraySegmentTime, sprayAlphaFade);
			}
		}
		
		// An oil slick mark is taken from the pool by OnOilSlick and drawn under the chosen wheel
		// until OilSlickTime runs out.
		if (m_currentOilSlickMark != null)
		{
			Vector3 skidMarkForward = m_transform.right;
			Vector3 skidMarkPos = m_vehicle.GetWheelHitPosition(m_currentOilSlickSide);
			skidMarkPos.y += c_skidMarkUpOffset;
			
			float oilSlickTime = m_vehicle.OilSlickTime;
			// Mark alpha follows the remaining slick time, e.g. 0.5 s left gives 0.5 and anything
			// over 1 s gives full alpha; at 0 the mark ends.
			float curOilSlickAlpha = Mathf.Clamp01(oilSlickTime);
			bool endMark = (curOilSlickAlpha == 0.0f);
			// A freshly pooled mark is not yet active, so its first point is placed here with a
			// transparent colour.
			if (!m_currentOilSlickMark.IsActive)
			{
				m_currentOilSlickMark.Begin(skidMarkPos, skidMarkForward*c_skidMarkWidth, new Color(0.0f, 0.0f, 0.0f, 0.0f));
			}
			else
			{
				bool needsNew = m_currentOilSlickMark.NextPoint(skidMarkPos, skidMarkForward*c_skidMarkWidth, c_skidMarkSegmentSize, new Color(0.0f, 0.0f, 0.0f, curOilSlickAlpha));
				if (needsNew)
				{
					endMark = true;
				}
			}
			
			if (endMark)
			{
				m_currentOilSlickMark.End(c_skidMarkFadeTime);
				m_currentOilSlickMark = null;
			}
		}
		
		
		if (m_shadow != null)
		{
			m_shadow.SetTrackData(m_vehicle.CurrentTrackSpline, m_vehicle.CurrentT, m_vehicle.CurrentTrackHub, m_vehicle.CurrentHubSector);
			if (m_vehicle.InnerEdgeType == TrackEdgeType.Air &&
				m_vehicle.OuterEdgeType == TrackEdgeType.Air)
			{
				m_shadow.RenderEnable = false;
			}
			else
			{
				m_shadow.RenderEnable = true;
			}
		}
		
		if (m_vehicle.EnableMiniRewards)
		{
			if (m_miniRewardTime > 0.0f)
			{
				float deltaTime = Time.deltaTime;
				m_miniRewardTime -= deltaTime;
			}
			
			// Shock particle
			if (m_miniRewardParticleId != -1)
			{
				// Returns false once the shock particle is gone; resetting the id lets
				// TriggerMiniReward emit a new one.
				bool exists = SceneSettings.RenderSettings.SetMiniRewardParticleData(m_miniRewardParticleId, m_transform.position);
				if (!exists)
				{
					m_miniRewardParticleId = -1;
				}
			}
			
			// Glow
			if (m_shadowBlob != null)
			{
				float glowStrength = 0.0f;
				// With g = 1 - time / 0.75, strength is min(8g, 1 - g^1.5): time 0.75 gives 0, 0.6
				// gives about 0.91, 0.15 gives about 0.28, so the glow rises fast and fades
				// slowly.
				if (m_miniRewardTime > 0.0f)
				{
					glowStrength = m_miniRewardTime/0.75f;
					glowStrength = 1.0f-glowStrength;
					glowStrength = Mathf.Min(glowStrength*8.0f, 1.0f - Mathf.Pow(glowStrength, 1.5f));
				}
				m_shadowBlob.SetGlowData(glowStrength);
			}
		}
		
		// Highlight
		if (m_playerIdentifier != null)
		{
			// Highlight fades in when ProximityWeight exceeds 0.2; it steps by 5 * deltaTime and
			// snaps to the target once within one step.
			float targetAlpha = (m_vehicle.ProximityWeight > 0.2f) ? 1.0f : 0.0f;
			float deltaAlpha = m_proximityAlpha - targetAlpha;
			float delta = Time.deltaTime*5.0f;
			if (deltaAlpha > delta)
			{
				m_proximityAlpha -= delta;
			}
			else if (deltaAlpha < -delta)
			{
				m_proximityAlpha += delta;
			}
			else
			{
				m_proximityAlpha = targetAlpha;
			}
			
			Transform camTransform = MainCamera.Transform;
			if (camTransform != null)
			{
				m_playerIdentifier.SetData(m_transform.position, camTransform.transform.up, -camTransform.transform.forward);
				
				// forwardAlpha is 1 when the vehicle points along the camera's right axis and 0
				// when it faces toward or away from the camera; the arrow scales swap between 4.5
				// and 5.0 accordingly.
				float forwardAlpha = Vector3.Dot(m_vehicle.Forward, camTransform.transform.right);
				forwardAlpha = Mathf.Abs(forwardAlpha);
				
				float arrowScaleMin = forwardAlpha*0.5f + 4.5f;
				float arrowScaleMax = (1.0f-forwardAlpha)*0.5f + 4.5f;
				
				m_playerIdentifier.SetExtraData(m_proximityAlpha, arrowScaleMin, arrowScaleMax);
			}
			else
			{
				m_playerIdentifier.SetData(m_transform.position);
			}
		}
	}
	
	// Events
	public void EmitLaunchParticles(float _emitTime)
	{
		// The launch steam coroutine starts only when the shared emitter exists.
		if (m_launchSteamEmitter != null)
		{
			StartCoroutine(LaunchParticles(_emitTime));
		}
	}
	
	/// <summary>
	/// Runs once per fixed update until _emitTime is used up, emitting one steam particle 2 units
	/// behind the vehicle.
	/// </summary>
	IEnumerator LaunchParticles(float _emitTime)
	{
		while(_emitTime > 0.0f)
		{
			yield return YieldCache.WaitForFixedUpdate;
			
			float deltaTime = Time.deltaTime;
			_emitTime -= deltaTime;
			
			// Work out where to emit the particle from
			Vector3 vehiclePosition = m_vehicle.Position + (m_vehicle.Forward * -2f);
			
			// Emit some particles in the direction of travel
			Vector3 vehicleVelocity = m_vehicle.Velocity;
			// Steam spread grows with speed and is full from speed 10; e.g. speed 5 gives 0.5, so
			// the random velocity is scaled by 0.75 before 75% of the vehicle velocity is
			// subtracted.
			float vehicleSpeedScale = Mathf.Clamp01((vehicleVelocity.magnitude)*0.1f);
			
			Color colour = Color.white;
			if (m_lightmapSampler != null)
				colour = m_lightmapSampler.CoarseLighting;
			
			vehicleVelocity *= 0.75f;
			for(int i = 0; i < 1; ++i)
			{
				float lerp = i / 1.0f;
				
				Vector3 position = vehiclePosition;
				position += UnityEngine.Random.insideUnitSphere * 0.05f;
				position += vehicleVelocity * (lerp * deltaTime);
				
				Vector3 velocity = UnityEngine.Random.insideUnitSphere;
				velocity.y += 1.0f;
				velocity *= vehicleSpeedScale * 1.5f;
				velocity -= vehicleVelocity;
				
				float size = UnityEngine.Random.Range(m_launchSteamEmitter.minSize, m_launchSteamEmitter.maxSize);
				float energy = UnityEngine.Random.Range(m_launchSteamEmitter.minEnergy, m_launchSteamEmitter.maxEnergy);
				
				m_launchSteamParticleSys.Emit(position, velocity, size, energy, colour, 0.0f, 0.0f);
			}
		}
	}
	
	/// <summary>
	/// Does nothing without a rope; otherwise resets the visible length to zero so the rope grows
	/// out again.
	/// </summary>
	public void StartGrapple(GrapplePoint _grapplePoint, Vector3 _pos0, Vector3 _vel0)
	{
		if (m_rope != null)
		{
			m_grapplePointPos = _grapplePoint.Position;
			m_grapplePointRadius = _grapplePoint.radius;
			m_grappleLengthProp = 0.0f;
			m_grappleLengthPropOld = m_grappleLengthProp;
			// The rope end sits on the grapple point's surface facing _pos0; e.g. point (10,0,0),
			// radius 2 and _pos0 at the origin give (8,0,0).
			m_rope.Init(_pos0, _vel0, m_grapplePointPos - (m_grapplePointPos-_pos0).normalized*m_grapplePointRadius);
		}
	}
	
	public void SurroundCollisionEnter(Collision _collision)
	{
		// Only speed along the track normal counts; above 2 the wall crash plays, at half volume
		// unless above 4.
		float speed = Mathf.Abs(Vector3.Dot(_collision.relativeVelocity, m_vehicle.TrackNormal));
		if (speed > c_minorCollisionVelocity && m_wallCrashBank != null)
		{
			bool major = speed > c_majorCollisionVelocity;
			float volumeScale = VolumeScale;
			if (!major)
				volumeScale *= 0.5f;
			
			m_audioPlayer.PlayRandomClip(m_wallCrashBank, volumeScale);
		}
	}
	
	public void CollisionEnter(Collision _collision, Vector3 _rigidbodyVelocity, Vehicle _otherVehicle)
	{
		float relativeVelocitySqr = _collision.relativeVelocity.sqrMagnitude;
		// Particles need the other body to have a rigidbody and a relative speed above 2, using
		// squared values.
		if (RenderCollisions && _collision.rigidbody != null && relativeVelocitySqr > c_minorCollisionVelocitySq)
		{
			bool major = relativeVelocitySqr > c_majorCollisionVelocitySq;
			
			Color emitColour = Color.white;
			if (m_lightmapSampler != null)
			{
				emitColour = m_lightmapSampler.CoarseLighting;
			}
			ColourPaletteComponent emitColourPalette = m_collisionParticleEmitter.GetComponent<ColourPaletteComponent>();
			
			// Collision particles move at one eighth of the summed velocities, 5 per contact or 10
			// on a major hit, which also adds sparks.
			Vector3 emitVelocity = (_collision.rigidbody.velocity + _rigidbodyVelocity)*0.125f;
			foreach (ContactPoint contact in _collision.contacts)
			{
				for (int i = 0; i < ((major) ? 10 : 5); i++)
				{
					Vector3 emitPositionOffset = RandomTables.InsideUnitSphere;
					Vector3 emitVelocityOffset = RandomTables.InsideUnitSphere;
					float emitCircleAngle = RandomTables.Value*360.0f;
					float emitSphereAngle = RandomTables.Value*90.0f;
					Color emitParticleColour = emitColour;
					if (emitColourPalette != null)
					{
						emitParticleColour *= emitColourPalette.RandomColour;
					}
					m_collisionParticleEmitter.Emit(contact.point + emitPositionOffset, emitVelocity + emitVelocityOffset, 1.0f, 1.0f, emitParticleColour, emitCircleAngle, emitSphereAngle);
				}
				if (major)
				{
					Vector3 emitVelocity2 = (_collision.rigidbody.velocity + _rigidbodyVelocity)*0.4f;
					float emitCircleAngle = MathUtils.AngleOnXZ(contact.normal);
					m_sparksParticleEmitter.Emit(contact.point, emitVelocity2, 3.0f, 0.35f, new Color(1.0f, 1.0f, 1.0f, 0.75f), emitCircleAngle, 0.0f);
				}
			}
			
			if (m_crashBank != null && _otherVehicle != null && _otherVehicle.Visuals != null)
			{
				// If both vehicles handle the same collision, this parity test lets exactly one
				// play the crash: offset 1 plays on the higher index, offset 2 on the lower,
				// because -d and d share their lowest bit.
				int playerOffset = m_vehicle.PlayerIndex - _otherVehicle.PlayerIndex;
				bool playerOffsetPositive = playerOffset > 0;
				bool playerOffsetOdd = (playerOffset & 1) == 1;
				if (playerOffsetPositive == playerOffsetOdd)
				{
					// The louder of the two vehicles' volume scales is used.
					float volumeScale = Mathf.Max(VolumeScale, _otherVehicle.Visuals.VolumeScale);
					if (!major)
						volumeScale *= 0.5f;
					
					m_audioPlayer.PlayRandomClip(m_crashBank, volumeScale);
				}
			}
		}
		
		// A hit on a body without a rigidbody with upward impact force above 5 plays a half-volume
		// crash and a snow blast.
		if (_collision.rigidbody == null)
		{
			if (_collision.impactForceSum.y > 5.0f)
			{
				if (m_crashBank != null)
				{
					m_audioPlayer.PlayRandomClip(m_crashBank, VolumeScale*0.5f);
				}
				
				Vector2 velocity2d;
				Vector3 velocity3d = m_vehicle.Velocity;
				velocity2d.x = velocity3d.x;
				velocity2d.y = velocity3d.z;
				this.EmitSnowBlast(velocity2d);
			}
		}
	}
	
	public void DeployTrail(float _deployTime, float _deployAmount)
	{
		// Nothing is deployed when no trail was created in Init.
		if (m_trail != null)
		{
			StartCoroutine(DeployTrailAnim(_deployTime, _deployAmount));
		}
	}
	
	/// <summary>
	/// Each frame redraws the whole trail as a straight strip from the trail start backward;
	/// deployProp reaches _deployAmount at the end, e.g. 20 points, 0.5 segment size and 0.01 give
	/// 0.1 units of length.
	/// </summary>
	IEnumerator DeployTrailAnim(float _deployTime, float _deployAmount)
	{
		float timer = 0.0f;
		while (timer < _deployTime)
    	{
    	    yield return null;
			
			timer += Time.deltaTime;
			float deployProp = timer * _deployAmount / _deployTime;
			
			Color colour = m_enableTrailColour ? m_vehicle.Colour : Color.white;
			if (m_lightmapSampler != null)
			{
				float trailLitAmount = 1.0f - m_trailEmissiveAmount;
				Color lightColour = m_lightmapSampler.CoarseLighting;
				colour.r *= m_trailEmissiveAmount + lightColour.r*trailLitAmount;
				colour.g *= m_trailEmissiveAmount + lightColour.g*trailLitAmount;
				colour.b *= m_trailEmissiveAmount + lightColour.b*trailLitAmount;
			}
			colour.a = c_trailDeployAlpha;
			
			Vector3 forward = m_transform.forward;
			Vector3 start = m_transform.position + forward*m_trailOffset.y;
			Vector3 end = m_transform.position + forward*(m_trailOffset.y-(float)m_trail.PointCount*m_trailSegmentSize*deployProp);
			start.y += m_trailOffset.x;
			end.y += m_trailOffset.x;
			
			m_trail.Set(start, end, m_trailWidth, colour);
			
			if (m_trailShadow != null)
			{
				start += m_trailShadowOffset;
				end += m_trailShadowOffset;
				m_trailShadow.Set(start, end, m_trailWidth, m_trailShadowColour);
			}
		}
		
		// Only now does VehicleUpdate start adding heads to the trail.
		m_trailDeployed = true;
	}
	
	/// <summary>
	/// Emits one snow or grass particle at the nearer track edge when the vehicle is visible,
	/// moving fast along the track and off the track centre.
	/// </summary>
	private void ApplyTrackSnowParticles(Vector3 _position, Vector3 _velocity, Vector3 _trackPoint, Vector3 _trackTangent, Vector3 _trackNormal, float _trackWidth)
	{
		if (!IsVisible)
			return;
			
		Vector3 trackVelocity = Vector3.Dot(_velocity, _trackTangent)*_trackTangent;
		float trackMag = trackVelocity.magnitude;
		
		const float c_minSpeed = 20.0f;
		const float c_maxSpeed = 40.0f;

		if (trackMag > c_minSpeed)
		{
			Vector3 particlePosition = _trackPoint;
			Vector3 particleVelocity = trackVelocity*0.05f;
			
			// Alpha ramps from 0 at speed 20 to 0.7 at speed 40 and above.
			float alpha = (trackMag-c_minSpeed)/(c_maxSpeed-c_minSpeed);
			alpha = Mathf.Min(alpha, 1.0f);
			alpha *= 0.7f;
			
			float tracMagPos = Vector3.Dot(_trackPoint, _trackNormal);
			float posMagPos = Vector3.Dot(_position, _trackNormal);
			// The lateral offset is measured along _trackNormal, the axis along which the track
			// width is applied below.
			float posMagOffset = posMagPos-tracMagPos;
			float blendWidth = _trackWidth*0.2f;
			// Alpha grows from the blend edge at 0.2 width to 0.4 width.
			float halfTrackWidth = _trackWidth*0.4f;
			
			TrackEdgeType particleEdgeType;
			// e.g. width 10 and offset -3: blend 2, half 4, so the factor is (3 - 2) / (4 - 2) =
			// 0.5; at speed 30 alpha becomes 0.35 * 0.5 = 0.175 and a particle is emitted.
			if (posMagOffset < -blendWidth)
			{
				// The particle is placed at the edge on the vehicle's side and pushed back toward
				// the centre.
				particlePosition -= _trackNormal*_trackWidth;
				particleVelocity += _trackNormal;
				alpha *= Mathf.Min((-posMagOffset-blendWidth)/(halfTrackWidth-blendWidth), 1.0f);
				particleEdgeType = m_vehicle.InnerEdgeType;
			}
			else if (posMagOffset > blendWidth)
			{
				particlePosition += _trackNormal*_trackWidth;
				particleVelocity -= _trackNormal;
				alpha *= Mathf.Min((posMagOffset-blendWidth)/(halfTrackWidth-blendWidth), 1.0f);
				particleEdgeType = m_vehicle.OuterEdgeType;
			}
			else
			{
				particleEdgeType = TrackEdgeType.None;
			}
			
			// Centre positions, Air edges and alpha of 0.1 or less emit nothing.
			if (particleEdgeType != TrackEdgeType.None && particleEdgeType != TrackEdgeType.Air && alpha > 0.1f)
			{
				particleVelocity *= 4.0f;
				
				Color colour;
				switch (particleEdgeType)
				{
					// Any edge type besides Grass is coloured as snow.
					default:
					case TrackEdgeType.Snow:
					{
						colour = Color.white;
					}
					break;
					
					case TrackEdgeType.Grass:
					{
						colour = Color.grey;
					}
					break;
				}
				if (m_lightmapSampler != null)
				{
					colour *= m_lightmapSampler.CoarseLighting;
				}
				colour.a = alpha;
				
				float angle = UnityEngine.Random.Range(0.0f, 360.0f);
			
				RenderSettings rs = SceneSettings.RenderSettings;
				rs.EmitTrackSnowParticle(particlePosition, particleVelocity, 3.5f, 1.0f, colour, angle);
			}
		}
	}
	
	/// <summary>
	/// The acquired sound always plays when a bank is set; the flags add a 0.75 s glow, a shock
	/// particle, inward sparks and outward sparks.
	/// </summary>
	public void TriggerMiniReward(float _strength=1.0f, bool _sparks=false, bool _extra=false, bool _inwardSparks=false, bool _shockParticle=false)
	{
		if (m_miniRewardAcquiredBank != null)
		{
			m_audioPlayer.PlayRandomClip(m_miniRewardAcquiredBank, VolumeScale);
		}
		
		if (_extra)
		{
			m_miniRewardTime = 0.75f;
		}
		
		// Only one shock particle at a time; a new one waits until VehicleUpdate finds the old one
		// gone.
		if (_shockParticle && m_miniRewardParticleId == -1)
		{
			float miniRewardSize = 0.2f;
			float miniRewardStrength = _strength * 3.0f;
			m_miniRewardParticleId = SceneSettings.RenderSettings.EmitMiniRewardParticle(m_vehicle.Position+m_vehicle.Up*-0.75f, Vector3.zero, miniRewardStrength, miniRewardSize);
		}
		
		if (_inwardSparks)
		{
			Vector3 pos = m_vehicle.Position;
			Vector3 vel = m_vehicle.Velocity;
			vel *= 1.0f;
			
			Color colour = c_miniRewardColour;
			
			// 30 sparks start on a 4-unit ring around the vehicle and fly inward at 20 plus the
			// vehicle velocity.
			for (int i = 0; i < 30; i++)
			{
				Vector2 dir = RandomTables.InsideUnitCircle.normalized;
				Vector3 emitPos = pos;
				emitPos.x += dir.x*4.0f;
				emitPos.z += dir.y*4.0f;
				
				Vector2 emitVel2d = dir*-20.0f;
				Vector3 emitVel = vel;
				emitVel.x += emitVel2d.x;
				emitVel.z += emitVel2d.y;
				
				m_miniRewardSparksReversedParticleEmitter.Emit(emitPos, emitVel, 4.0f, 0.25f, colour, RandomTables.Value * 360.0f, RandomTables.Value*10.0f);
			}
		}
		
		if (_sparks)
		{
			Vector3 pos = m_vehicle.Position;
			
			Vector3 vel = m_vehicle.Velocity;
			vel *= 0.8f;
			
			
			Color colour = c_miniRewardColour;
			
			for (int i = 0; i < 10; i++)
			{
				Vector3 emitPos = pos;
				Vector2 emitVel2d = RandomTables.InsideUnitCircle*5.0f;
				Vector3 emitVel = vel;
				emitVel.x += emitVel2d.x;
				emitVel.z += emitVel2d.y;
				float radialAngle = UnityEngine.Random.Range(0.0f, 360.0f);
				m_miniRewardSparksParticleEmitter.Emit(emitPos, emitVel, 5.0f, 0.35f, colour, radialAngle, 0.0f);
			}
		}
	}
	
	/// <summary>
	/// Holds the glow timer at 0.15 or more, so calling it every frame keeps a steady glow of about
	/// 0.28.
	/// </summary>
	public void MaintainMiniReward()
	{
		if (m_miniRewardTime < 0.15f)
		{
			m_miniRewardTime = 0.15f;
		}
	}
	
	public void ShowMiniReward(float _scale)
	{
		Vector3 pos = m_vehicle.Position + m_vehicle.Forward*-1.5f;
		Vector3 vel = m_vehicle.Velocity;
		vel *= 0.2f;
		
		Color colour = c_miniRewardColour;
		
		for (int i = 0; i < 4; i++)
		{
			// Each of the 4 chances passes with probability _scale, so 0.5 emits about two sparks
			// and 1 emits all four.
			if (UnityEngine.Random.Range(0.0f, 1.0f) <= _scale)
			{
				Vector2 offset2d = RandomTables.InsideUnitCircle*0.5f;
				Vector3 emitPos = pos;
				emitPos.x += offset2d.x;
				emitPos.z += offset2d.y;
				
				Vector2 emitVel2d = RandomTables.InsideUnitCircle*1.0f;
				Vector3 emitVel = vel;
				emitVel.x += emitVel2d.x;
				emitVel.z += emitVel2d.y;
				
				float radialAngle = RandomTables.Value*360.0f;
				
				m_miniRewardSparksParticleEmitter.Emit(emitPos, emitVel, 4.0f, 0.35f, colour, radialAngle, 0.0f);
			}
		}
	}
	
	public void DropMiniReward(float _scale)
	{
		// The release sound plays only for a positive scale.
		if (_scale > 0.0f && m_miniRewardReleasedBank != null)
		{
			m_audioPlayer.PlayRandomClip(m_miniRewardReleasedBank, VolumeScale);
		}
		
		Vector3 pos = m_vehicle.Position;
		Vector3 vel = m_vehicle.Velocity;
		vel *= 0.4f;
		
		Color colour = c_miniRewardColour;
		
		// e.g. _scale 0.3 gives ceil(12) = 12 sparks, starting on a 1.5-unit ring and moving
		// outward at 1 to 4 plus 40% of the vehicle velocity.
		int count = Mathf.CeilToInt(40.0f*_scale);
		for (int i = 0; i < count; i++)
		{
			Vector2 dir = RandomTables.InsideUnitCircle.normalized;
			Vector3 emitPos = pos;
			emitPos.x += dir.x*1.5f;
			emitPos.z += dir.y*1.5f;
			
			Vector2 emitVel2d = dir*(RandomTables.Value*3.0f + 1.0f);
			Vector3 emitVel = vel;
			emitVel.x += emitVel2d.x;
			emitVel.z += emitVel2d.y;
			
			m_miniRewardSparksParticleEmitter.Emit(emitPos, emitVel, 4.0f, 0.65f, colour, RandomTables.Value * 360.0f, RandomTables.Value*10.0f);
		}
	}
	
	public void ReleaseMiniRewardBoost(float _scale)
	{
		// e.g. _scale 1 gives 0.5 s of boost sparks, emitted by VehicleFixedUpdate.
		m_miniRewardBoostReleaseTime = _scale*0.5f;
	}
	
	/// <summary>
	/// Six sparks at the vehicle position, each with 5% to 10% of the vehicle velocity.
	/// </summary>
	public void MiniRewardBoostUpdate()
	{
		Vector3 pos = m_vehicle.Position;
		Vector3 vel = m_vehicle.Velocity;
		vel *= 0.1f;
		
		Color colour = c_miniRewardColour;
		
		const int c_count = 6;
		for (int i = 0; i < c_count; i++)
		{
			Vector3 emitPos = pos;
			Vector3 emitVel = vel*(RandomTables.Value*0.5f + 0.5f);
			m_miniRewardSparksParticleEmitter.Emit(emitPos, emitVel, 4.0f, 0.4f, colour, RandomTables.Value * 360.0f, RandomTables.Value*10.0f);
		}
	}
	
	public void EmitSnowBlast( Vector2 _vel2 )
	{		
		Vector3 pos = m_vehicle.Position;
		// Particles start 0.5 below the vehicle and 0.05 of their velocity outward, about 0.6 to
		// 0.75 units from the centre, rising at speed 2.
		pos.y -= 0.5f;
		
		Color colour = Color.white;
		if (m_lightmapSampler != null)
		{
			colour = m_lightmapSampler.CoarseLighting;
		}

		for (int i = 0; i < 10; i++)
		{
			// The incoming velocity is multiplied by zero, so the blast is radial only at speed
			// 12.5 to 15.
			Vector2 vel2d = _vel2*0.0f + RandomTables.OnUnitCircle * (RandomTables.Value * 2.5f + 12.5f);
			Vector3 vel = new Vector3(vel2d.x, 2.0f, vel2d.y);
			
			Vector3 emitPos = pos;
			emitPos.x += vel.x*0.05f;
			emitPos.z += vel.z*0.05f;
			
			Color particleColour = colour;
			m_snowBlastParticleSys.Emit(emitPos, vel, 1.5f, 0.35f, particleColour, 0.0f, 0.0f);
		}
	}
	
	public void SetShadowAlpha(float _alpha)
	{
		if (m_shadow != null)
		{
			m_shadow.SetAlpha(_alpha);
		}
		
		// Rebuilds the trail shadow colour like Init but scaled by 1 - Lerp(1, 0.3, alpha): alpha
		// 0 gives black, alpha 1 gives the Init factor 0.7; only later trail heads pick it up.
		if (m_trailShadow != null)
		{
			m_trailShadowColour = Color.white;
			RenderSettings renderSettings = SceneSettings.RenderSettings;
			if (renderSettings)
			{
				m_trailShadowColour = renderSettings.m_vehicleShadowColour;
				m_trailShadowColour.r = 1.0f-m_trailShadowColour.r;
				m_trailShadowColour.g = 1.0f-m_trailShadowColour.g;
				m_trailShadowColour.b = 1.0f-m_trailShadowColour.b;
			}
			float scale = Mathf.Lerp(1.0f, 0.3f, _alpha);
			m_trailShadowColour *= (1.0f-scale);
		}
	}
	
	/// <summary>
	/// Head-only changes affect new trail heads; otherwise the whole existing trail is set too.
	/// </summary>
	public void SetTrailAlpha(float _alpha, bool _headOnly)
	{
		m_trailAlpha = _alpha;
		if (!_headOnly && m_trail != null)
		{
			m_trail.SetAlpha(_alpha);
		}
	}
	
#region Event handlers
	private void OnGrapple(GrapplePoint _grapplePoint)
	{
		if (m_grappleBank != null)
		{
			m_audioPlayer.PlayRandomClip(m_grappleBank, VolumeScale);
		}
		
		if (m_grappleSteamRenderer != null)
		{
			const float steamHeight = 0.2f;
			
			Vector3 emitPosition = m_transform.TransformPoint(m_grappleGunOffset);
			// Direction uses m_grapplePointPos as stored at the time the event fires.
			Vector3 emitDirection = (m_grapplePointPos-emitPosition).normalized;
			emitPosition.y += steamHeight;
			
			m_grappleSteamRenderer.Emit(m_vehicle.PlayerIndex);
			m_grappleSteamRenderer.SetData(m_vehicle.PlayerIndex, emitPosition, emitDirection, Color.white);
		}
	}
	
	private void OnGrappleRelease(GrapplePoint _grapplePoint)
	{
		if (m_recoilBank != null)
		{
			m_audioPlayer.PlayRandomClip(m_recoilBank, VolumeScale);
		}
	}

	private void OnOilSlick(OilSlick _oilSlick)
	{
		if (m_skidMarkManager != null)
		{
			Vector3 right = m_transform.right;
			Vector3 sideOffset = _oilSlick.transform.position-m_transform.position;
			// The wheel is picked from which side of the vehicle the slick lies on.
			VehicleTypes.Wheel wheel = (Vector3.Dot(sideOffset, right) > 0.0f) ? VehicleTypes.Wheel.FL : VehicleTypes.Wheel.FR;
			m_currentOilSlickSide = wheel;
			
			// A mark still drawn from an earlier slick is ended, so it fades and goes back to the pool.
			if (m_currentOilSlickMark != null)
			{
				m_currentOilSlickMark.End(c_skidMarkFadeTime);
			}
			m_currentOilSlickMark = m_skidMarkManager.GetFreeSkidMark();
		}
	}
#endregion
	
#region Sub-system data
	/// <summary>
	/// These switches are read in Init; RenderTrail turns the trail off for non-competitive
	/// vehicles.
	/// </summary>
	private bool RenderSnowSpray
	{
		get { return true; }
	}
	
	private bool RenderSkidmarks
	{
		get { return true; }
	}
	
	private bool RenderRope
	{
		get { return true; }
	}
	
	private bool RenderCollisions
	{
		get { return true; }
	}
	
	private bool RenderTrail
	{
		get { return !m_vehicle.NonCompetitive; }
	}
	
	private bool RenderShadow
	{
		get { return true; }
	}
	
	private bool RenderShadowBlob
	{
		get { return true; }
	}
	
	private bool RenderTrailShadow
	{
		get { return s_renderTrailShadows; }
	}
#endregion
	
	public float VolumeScale
	{
		get { return m_volumeScale; }
	}
	
	public bool EnableFrustumCulling
	{
		set { m_enableFrustumCulling = value; }
	}
	
	/// <summary>
	/// Visibility follows the last child callback; it gates snow spray build-up and track snow
	/// particles.
	/// </summary>
	public void OnChildBecameVisible(UnityEngine.Object _child)
	{
		IsVisible = true;
	}
	
	public void OnChildBecameInvisible(UnityEngine.Object _child)
	{
		IsVisible = false;
	}
	
	/// <summary>
	/// False until a child reports that it became visible.
	/// </summary>
	public bool IsVisible
	{
		get;
		private set;
	}

	public void EnterObscuredZone()
	{
		if (m_obscuredRenderer != null)
		{
			m_obscuredRenderer.EnterObscuredZone();
		}
	}

	public void ExitObscuredZone()
	{
		if (m_obscuredRenderer != null)
		{
			m_obscuredRenderer.ExitObscuredZone();
		}
	}

    public void RaceEvent_Launch()
    {
        // Starts the trail at race launch, matching Init's skip when a RaceControl object exists.
        DeployTrail(c_trailDeployTime, c_trailDeployAmount);
    }

	void OnDeath(GameObject _vehicleGO)
	{
		if (m_explosionPrefab != null)
		{
	        // The explosion faces up and is destroyed once its particle system's duration has
	        // passed.
	        GameObject explosion = UnityEngine.Object.Instantiate(m_explosionPrefab, m_transform.position, Quaternion.LookRotation(Vector3.up)) as GameObject;
	        ParticleSystem system = explosion.GetComponent<ParticleSystem>();
	        UnityEngine.Object.Destroy (explosion, system.duration);
		}
	}
	
	void OnBoost()
	{
		if (m_boostBank != null)
		{
			m_audioPlayer.PlayRandomClip(m_boostBank, VolumeScale);
		}
	}
}
