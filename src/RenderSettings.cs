/*
 * Publishes scene-wide shader globals. Light direction, highlight and ambient colour are set once
 * in Start. Each LateUpdate sets looping wind, wind-snow and sparkle timers, the camera axes and
 * position, and a fresh random hologram noise transform. The class also owns three optional
 * particle pipelines for track snow, sparks and mini rewards. Each pipeline is an instantiated
 * legacy emitter prefab wrapped by a ParticleSys, and the Emit methods fall back to the bare
 * emitter when no ParticleSys exists. The most recently woken instance is reached through Get.
 * s_particleDetail and s_fillRate are static levels written by PlatformSettings.Apply.
 */
using System;
using UnityEngine;

/// \interface RenderSetting
/// \brief Manages scene-wide environmental effects such as Wind and the effects rendered on the in-game vehicles.
/// \ingroup Game
public class RenderSettings : MonoBehaviour
{
	private const bool c_bypassRenderTrackSnow = true;
	private const bool c_bypassRenderSparks = true;
	/// <summary>
	/// The lowest pitch, in degrees below horizontal, that the highlight direction may have.
	/// </summary>
	private const float c_minHighlightAngle = 60.0f;

	public enum FillRate
	{
		Low,
		Medium,
		High
	}

	public enum ParticleDetail
	{
		Low,
		Medium,
		High
	}

	private static RenderSettings s_this;

	private MeshBatcher m_meshBatcher;

	private Vector4 m_windTime;
	private Vector4 m_windSnowTime;
	private Vector3 m_highlightDir;
	private float m_doubleLightmapScale;
	private float m_spotlightSparkleTime;
	private GameObject m_trackSnowGO;
	private ParticleEmitter m_trackSnowEmitter;
	private GameObject m_trackSnowParticleSystemGO;
	private ParticleSys m_trackSnowParticleSystem;
	private GameObject m_sparkGO;
	private ParticleEmitter m_sparkEmitter;
	private GameObject m_sparkParticleSystemGO;
	private ParticleSys m_sparkParticleSystem;

	//Mini-Reward particle stuff
	private GameObject m_miniRewardGO;
	private ParticleEmitter m_miniRewardEmitter;
	private GameObject m_miniRewardParticleSystemGO;
	private ParticleSys m_miniRewardParticleSystem;

	public Color m_vehicleShadowColour;
	public Color m_windSnowColour = Color.white;
	public float m_sparkleUVScale = 8.0f;
	public GameObject m_trackSnowPrefab;
	public GameObject m_sparkPrefab;
	public GameObject m_miniRewardPrefab;
	public bool m_night = false;
	public Color m_spotLightAmbientColor = Color.white;
	public Color m_skyAmbientColor;
	public float m_skyAmbientIntensity = 0.0f;
	public float m_spotLightAmbientIntensity = 0.0f;

	public static ParticleDetail s_particleDetail = ParticleDetail.High;
	public static FillRate s_fillRate = FillRate.High;

	private void Awake()
	{
		// The most recently woken instance becomes the static accessor; OnDestroy clears it only
		// while it is still this one.
		s_this = this;
	}

	private void Start()
	{
		// An existing MeshBatcher on the object is reused; one is added only if none is found.
		m_meshBatcher = gameObject.GetComponent<MeshBatcher>();
		if (m_meshBatcher == null)
		{
			m_meshBatcher = gameObject.AddComponent<MeshBatcher>();
		}
		
		// Light and constant globals are read only here, so later changes to the main light or to
		// these fields are not republished.
		SetLightGlobals();
		SetConstantGlobals();

		if (m_trackSnowPrefab != null)
		{
			m_trackSnowGO = (GameObject)UnityEngine.GameObject.Instantiate(m_trackSnowPrefab, Vector3.zero, Quaternion.identity);
			m_trackSnowEmitter = m_trackSnowGO.GetComponent<ParticleEmitter>();
			
			m_trackSnowParticleSystemGO = new GameObject("TrackSnowParticleSystem");
			m_trackSnowParticleSystem = m_trackSnowParticleSystemGO.AddComponent<ParticleSys>();
			m_trackSnowParticleSystem.m_unityParticlePrefab = m_trackSnowGO;
			// Each ParticleSys is capped: 120 track snow particles, 200 sparks and 32 mini
			// rewards.
			m_trackSnowParticleSystem.m_maxParticles = 120;
			m_trackSnowParticleSystem.m_combineColours = true;
			
			m_trackSnowGO.GetComponent<ParticleAnimator>().doesAnimateColor = true;
		}

		if (m_sparkPrefab != null)
		{
			m_sparkGO = (GameObject)UnityEngine.GameObject.Instantiate(m_sparkPrefab, Vector3.zero, Quaternion.identity);
			m_sparkEmitter = m_sparkGO.GetComponent<ParticleEmitter>();
			
			m_sparkParticleSystemGO = new GameObject("SparkParticleSystem");
			m_sparkParticleSystem = m_sparkParticleSystemGO.AddComponent<ParticleSys>();
			m_sparkParticleSystem.m_unityParticlePrefab = m_sparkGO;
			m_sparkParticleSystem.m_maxParticles = 200;
			m_sparkParticleSystem.m_combineColours = true;
			
			m_sparkGO.GetComponent<ParticleAnimator>().doesAnimateColor = true;
		}

		if (m_miniRewardPrefab != null)
		{
			m_miniRewardGO = (GameObject)UnityEngine.GameObject.Instantiate(m_miniRewardPrefab, Vector3.zero, Quaternion.identity);
			m_miniRewardEmitter = m_miniRewardGO.GetComponent<ParticleEmitter>();
			
			m_miniRewardParticleSystemGO = new GameObject("MiniRewardParticleSystem");
			m_miniRewardParticleSystem = m_miniRewardParticleSystemGO.AddComponent<ParticleSys>();
			m_miniRewardParticleSystem.m_unityParticlePrefab = m_miniRewardGO;
			m_miniRewardParticleSystem.m_maxParticles = 32;
			// Unlike the other two pipelines, this one calls MaintainIds and leaves
			// m_combineColours unset; its Emit returns an int that SetMiniRewardParticleData later
			// takes back.
			m_miniRewardParticleSystem.MaintainIds();
		}
	}

	private void SetLightGlobals()
	{
		GameObject mainLightGO = GameObject.FindGameObjectWithTag("MainLight");

		// With no MainLight-tagged object, the light is treated as pointing straight down and as
		// white.
		Vector3 lightForward = (mainLightGO != null ? mainLightGO.transform.forward : Vector3.down);
		Shader.SetGlobalVector("g_lightDir", lightForward);

		Vector3 highlightEuler = Quaternion.LookRotation(lightForward).eulerAngles;
		// The pitch is clamped from below, so a light 30° down gives a 60° highlight; because
		// eulerAngles run from 0 to 360, an upward pitch such as 350 passes through unchanged.
		highlightEuler.x = Mathf.Max(c_minHighlightAngle, highlightEuler.x);
		Quaternion highlightRot = Quaternion.Euler(highlightEuler);
		m_highlightDir = highlightRot * Vector3.forward;

		// The scale is 2/1.7 divided by the highlight's vertical part; at 60° down |y| ≈ 0.866, so
		// the scale is about 1.36. It travels in the w component of g_highlightDirection.
		m_doubleLightmapScale = 2.0f / 1.7f / Mathf.Abs(m_highlightDir.y);
		Shader.SetGlobalVector("g_highlightDirection", new Vector4(m_highlightDir.x, m_highlightDir.y, m_highlightDir.z, m_doubleLightmapScale));

		// Unity's scene ambient plus the sky and spotlight ambient colours, each weighted by its
		// intensity.
		Shader.SetGlobalColor("g_ambientLight", UnityEngine.RenderSettings.ambientLight + (m_skyAmbientColor * m_skyAmbientIntensity) + (m_spotLightAmbientColor * m_spotLightAmbientIntensity));

		Light mainLight = (mainLightGO != null ? mainLightGO.GetComponent<Light>() : null);
		// The light colour is multiplied by its intensity and then by the same 2/1.7 factor used
		// for the lightmap scale.
		Color mainLightColour = mainLight != null ? mainLight.color * mainLight.intensity : Color.white;
		mainLightColour *= 2.0f / 1.7f;
		Shader.SetGlobalColor("g_mainLightColour", mainLightColour);
	}
	
	private void SetConstantGlobals()
	{
		Shader.SetGlobalColor("g_windSnowColour", m_windSnowColour);
			
		Shader.SetGlobalVector("g_sparkleData", new Vector4(m_sparkleUVScale, 0.0f, 0.0f, 1.0f));
	}

	private void LateUpdate()
	{
		float timeDelta = Time.deltaTime;
		
		// Each timer wraps into the range 0 to 1, with a period of one over its rate: 0.5 s for x,
		// about 0.56 s for y, about 2.86 s for z and 5 s for w.
		m_windTime.x += timeDelta * 2.0f;
		if (m_windTime.x >= 1.0f)
		{
			m_windTime.x -= 1.0f;
		}
		
		m_windTime.y += timeDelta * 1.8f;
		if (m_windTime.y >= 1.0f)
		{
			m_windTime.y -= 1.0f;
		}
		
		m_windTime.z += timeDelta * 0.35f;
		if (m_windTime.z >= 1.0f)
		{
			m_windTime.z -= 1.0f;
		}
		
		m_windTime.w += timeDelta * 0.2f;
		if (m_windTime.w >= 1.0f)
		{
			m_windTime.w -= 1.0f;
		}
		
		Shader.SetGlobalVector("g_windData", m_windTime);
		
		// The wind-snow periods are 10 s, 5 s and 2.5 s, and w repeats x.
		m_windSnowTime.x += timeDelta * 0.1f;
		if (m_windSnowTime.x >= 1.0f)
		{
			m_windSnowTime.x -= 1.0f;
		}
		
		m_windSnowTime.y += timeDelta * 0.2f;
		if (m_windSnowTime.y >= 1.0f)
		{
			m_windSnowTime.y -= 1.0f;
		}
		
		m_windSnowTime.z += timeDelta * 0.4f;
		if (m_windSnowTime.z >= 1.0f)
		{
			m_windSnowTime.z -= 1.0f;
		}
		
		m_windSnowTime.w = m_windSnowTime.x;
		Shader.SetGlobalVector("g_windSnowData", m_windSnowTime);

		// The sparkle timer has a 20 s period and is copied into all four components.
		m_spotlightSparkleTime += timeDelta * 0.05f;
		if (m_spotlightSparkleTime >= 1.0f)
		{
			m_spotlightSparkleTime -= 1.0f;
		}
		Shader.SetGlobalVector("g_spotlightSparkleData", new Vector4(m_spotlightSparkleTime, m_spotlightSparkleTime, m_spotlightSparkleTime, m_spotlightSparkleTime));

		// If MainCamera has no transform, the first camera in Camera.allCameras is used; with no
		// camera at all, the camera globals keep their last values.
		Transform cameraTransform = MainCamera.Transform;
		if (cameraTransform == null)
		{
			Camera[] cameras = Camera.allCameras;
			if (cameras.Length > 0)
			{
				cameraTransform = cameras[0].transform;
			}
		}

		if (cameraTransform != null)
		{
			Vector3 r = cameraTransform.right;
			Shader.SetGlobalVector("g_cameraRight", new Vector4(r.x, r.y, r.z, 0.0f));
			
			Vector3 u = cameraTransform.up;
			Shader.SetGlobalVector("g_cameraUp", new Vector4(u.x, u.y, u.z, 0.0f));
			
			Vector3 f = cameraTransform.forward;
			Shader.SetGlobalVector("g_cameraForward", new Vector4(f.x, f.y, f.z, 0.0f));
			
			// Converting the position to a Vector4 gives w = 0, so it is rebuilt with w = 1 as a
			// point.
			Vector4 cp = cameraTransform.position;
			Shader.SetGlobalVector("g_cameraPos", new Vector4(cp.x, cp.y, cp.z, 1.0f));
		}

		// Alpha is rebuilt each frame from the original alpha stored in angularVelocity. At
		// emission colourRatio is 0; at 90% energy it is min(0.99, 0.5) = 0.5; at 50% it is 0.75;
		// at zero energy it is 0. Particles therefore fade in over roughly the first fifth of
		// their life and fade out toward its end.
		if (m_trackSnowEmitter && m_trackSnowEmitter.particleCount > 0)
		{
			Particle[] particles = m_trackSnowEmitter.particles;
			for (int i = 0; i < particles.Length; ++i)
			{
				Color c = particles[i].color;

				float angularVelocity = particles[i].angularVelocity * 1000.0f;

				float energyRatio = particles[i].energy / particles[i].startEnergy;

				float colourRatio = 1.0f - Mathf.Pow(1.0f - energyRatio, 2.0f);
				colourRatio = Mathf.Min(colourRatio, (1.0f - energyRatio) * 5.0f);

				c.a = angularVelocity * colourRatio;
				particles[i].color = c;
			}
			
			m_trackSnowEmitter.particles = particles;
		}
		
		// The scale is screen size over 128, so 1280×720 gives 10 by 5.625. Each axis's sign and
		// offset are rerolled every frame.
		float noiseTexScalar = 128.0f;
		
		float noiseScaleX = Screen.width / noiseTexScalar;
		float noiseScaleY = Screen.height / noiseTexScalar;
		
		noiseScaleX *= UnityEngine.Random.value > 0.5f ? 1.0f : -1.0f;
		noiseScaleY *= UnityEngine.Random.value > 0.5f ? 1.0f : -1.0f;
		float noiseOffsetX = UnityEngine.Random.value;
		float noiseOffsetY = UnityEngine.Random.value;
		
		Vector4 hologramScaleOffset = new Vector4(noiseScaleX, noiseScaleY, noiseOffsetX, noiseOffsetY);
		Shader.SetGlobalVector("g_hologramScaleOffset", hologramScaleOffset);
	}

	private void OnDestroy()
	{
		// Only the instance still held by Get clears the globals, so a stale instance destroyed
		// later cannot zero a newer instance's values.
		if (s_this == this)
		{
			s_this = null;

			Shader.SetGlobalVector("g_windData", Vector4.zero);
			Shader.SetGlobalVector("g_highlightDirection", Vector4.zero);
		}
	}

	/// <summary>
	/// The ParticleSys path is preferred. The bare-emitter path stores alpha × 0.001 in
	/// angularVelocity, which LateUpdate multiplies by 1000 to recover.
	/// </summary>
	public void EmitTrackSnowParticle(Vector3 _position, Vector3 _velocity, float _size, float _energy, Color _colour, float _rotation)
	{
		if (m_trackSnowParticleSystem != null)
		{
			m_trackSnowParticleSystem.Emit(_position, _velocity, _size, _energy, _colour, _rotation, 0.0f);
		}
		else if (m_trackSnowEmitter)
		{
			float angularVelocity = _colour.a * 0.001f;
			m_trackSnowEmitter.Emit(_position, _velocity, _size, _energy, _colour, _rotation, angularVelocity);
		}
	}

	public void EmitSparkParticle(Vector3 _position, Vector3 _velocity)
	{
		if (m_sparkParticleSystem != null)
		{
			// Sparks default to size 0.15, 0.5 energy and white.
			m_sparkParticleSystem.Emit(_position, _velocity, 0.15f, 0.5f, Color.white, 0.0f, 0.0f);
		}
		else if (m_sparkEmitter)
		{
			m_sparkEmitter.Emit(_position, _velocity, 0.15f, 0.5f, Color.white);
		}
	}

	public void EmitSparkParticle(Vector3 _position, Vector3 _velocity, float _size, float _energy, Color _colour)
	{
		if (m_sparkParticleSystem != null)
		{
			m_sparkParticleSystem.Emit(_position, _velocity, _size, _energy, _colour, 0.0f, 0.0f);
		}
		else if (m_sparkEmitter)
		{
			m_sparkEmitter.Emit(_position, _velocity, _size, _energy, _colour);
		}
	}

	/// <summary>
	/// Returns the ParticleSys index. The bare-emitter path still emits but returns −1, as does
	/// having no pipeline, so such a particle cannot be moved later.
	/// </summary>
	public int EmitMiniRewardParticle(Vector3 _position, Vector3 _velocity, float _size, float _energy)
	{
		if (m_miniRewardParticleSystem != null)
		{
			return m_miniRewardParticleSystem.Emit(_position, _velocity, _size, _energy, Color.white, 0.0f, 0.0f);
		}
		else if (m_miniRewardEmitter)
		{
			m_miniRewardEmitter.Emit(_position, _velocity, _size, _energy, Color.white);
		}

		return -1;
	}

	/// <summary>
	/// Returns false when there is no ParticleSys; otherwise it returns whatever SetParticleData
	/// reports for that index.
	/// </summary>
	public bool SetMiniRewardParticleData(int _index, Vector3 _position)
	{
		if (m_miniRewardParticleSystem)
		{
			return m_miniRewardParticleSystem.SetParticleData(_index, _position);
		}
		
		return false;
	}

	/// <summary>
	/// A MeshBatcher is added on demand, so callers that run before Start still get one.
	/// </summary>
	public MeshBatcher MeshBatcher
	{
		get
		{ 
			if (m_meshBatcher == null)
			{
				m_meshBatcher = gameObject.AddComponent<MeshBatcher>();
			}

			return m_meshBatcher;
		}
	}

	/// <summary>
	/// Null before any instance has woken and after the current instance has been destroyed.
	/// </summary>
	public static RenderSettings Get { get { return s_this; } }
	public Vector3 HighlightDirection { get { return m_highlightDir; } }
	public float DoubleLightmapScale { get { return m_doubleLightmapScale; } }
}
