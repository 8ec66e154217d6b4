/*
 * Chooses one quality profile from the inspector list by device generation. It then copies that
 * profile's values into engine settings and into static switches read by rendering and effect
 * classes.
 */
using System;
using UnityEngine;

public class PlatformSettings : MonoBehaviour
{
	public enum Generation
	{
		Unknown,
		Unsupported,
		iOS_3rdGenPhone,
		iOS_4thGenPhone,
		iOS_1stGenTablet,
		iOS_5thGenPhone,
		iOS_2ndGenTablet,
		iOS_3rdGenTablet
	}

	private Generation m_generation = Generation.Unknown;

	[Serializable]
	public class Settings
	{
		public Generation m_generation = Generation.Unknown;

		public int m_framerate = 30;
		public int m_antiAliasing = 0;
		public int m_shaderLOD = 99999999;
		public RenderSettings.ParticleDetail m_particleDetail = RenderSettings.ParticleDetail.High;
		public RenderSettings.FillRate m_fillRate = RenderSettings.FillRate.High;
		public bool m_trailShadows = true;
		public bool m_windSnow = true;
		public bool m_nightLightEffects = true;
		public bool m_grappleSteamEffect = true;

		public bool m_slowLoading = false;

		public void Apply()
		{
			Application.targetFrameRate = m_framerate;
			QualitySettings.antiAliasing = m_antiAliasing;
			Shader.globalMaximumLOD = m_shaderLOD;
			RenderSettings.s_particleDetail = m_particleDetail;
			RenderSettings.s_fillRate = m_fillRate;
			VehicleVisuals.s_renderTrailShadows = m_trailShadows;
			WindSnow.s_windSnowEnabled = m_windSnow;
			// One flag drives the flares, the spotlight fans and the light attachments together.
			StaticLightFlare.s_staticLightFlaresEnabled = m_nightLightEffects;
			StaticSpotlightFan.s_staticSpotlightFansEnabled = m_nightLightEffects;
			LightAttachment.s_lightAttachmentsEnabled = m_nightLightEffects;
			GrappleSteamRenderer.s_enabled = m_grappleSteamEffect;
			GameManager.s_slowLoading = m_slowLoading;
		}
	}

	private Settings m_current;
	public Settings[] m_settings;

	private void Start()
	{
		// Sixty frames a second holds only when no profile matches; a matching profile's Apply
		// replaces it with its own m_framerate, 30 by default.
		Application.targetFrameRate = 60;

		// The generation is reset to Unknown just before matching, so only a profile whose
		// m_generation is Unknown is chosen, and the first such entry wins.
		m_generation = Generation.Unknown;

		foreach(Settings setting in m_settings)
		{
			if(setting.m_generation == m_generation)
			{
				m_current = setting;
				m_current.Apply();
				break;
			}
		}
	}
}
