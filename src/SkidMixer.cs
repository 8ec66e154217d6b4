using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one looping skid sound for all the vehicles: each frame it follows the vehicle whose
/// spray is loudest, local humans at full volume and the others quieter, and pitches it by that
/// vehicle's speed. A SkidMixer placed in the scene brings the clip; Get adds a silent one
/// otherwise.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class SkidMixer : MonoBehaviour
{
	private const string c_name = "__SkidMixer";
	private const float c_nonHumanVolumeScale = 0.3f;
	private const float c_speedAtMaxPitch = 40.0f;

	private class Client
	{
		public bool		m_isLocalHuman;
		public Vector3	m_position;
		public float	m_speed;
		public float	m_sprayForce;
	}

	private static SkidMixer s_this;

	public AudioClip m_skidClip;
	public float m_minPitch = 0.8f;
	public float m_maxPitch = 1.2f;

	private Dictionary<VehicleVisuals, Client> m_clients = new Dictionary<VehicleVisuals, Client>();
	private AudioSource m_audioSource;

	public static SkidMixer Get()
	{
		if (s_this == null)
		{
			s_this = (SkidMixer)Object.FindObjectOfType(typeof(SkidMixer));
			if (s_this == null)
			{
				s_this = new GameObject(c_name).AddComponent<SkidMixer>();
			}
		}
		return s_this;
	}

	public void AddClient(VehicleVisuals _visuals, bool _isLocalHuman)
	{
		Client client = new Client();
		client.m_isLocalHuman = _isLocalHuman;
		m_clients[_visuals] = client;
	}

	public void RemoveClient(VehicleVisuals _visuals)
	{
		m_clients.Remove(_visuals);
	}

	public void UpdateClient(VehicleVisuals _visuals, Vector3 _position, float _speed, float _sprayForce)
	{
		Client client;
		if (m_clients.TryGetValue(_visuals, out client))
		{
			client.m_position = _position;
			client.m_speed = _speed;
			client.m_sprayForce = _sprayForce;
		}
	}

	private void Awake()
	{
		m_audioSource = GetComponent<AudioSource>();
		m_audioSource.loop = true;
	}

	private void Start()
	{
		m_audioSource.clip = m_skidClip;
	}

	private void Update()
	{
		Client loudest = null;
		float volume = 0.0f;
		foreach (Client client in m_clients.Values)
		{
			float clientVolume = client.m_sprayForce * (client.m_isLocalHuman ? 1.0f : c_nonHumanVolumeScale);
			if (clientVolume > volume)
			{
				volume = clientVolume;
				loudest = client;
			}
		}

		if (loudest == null || m_audioSource.clip == null)
		{
			if (m_audioSource.isPlaying)
			{
				m_audioSource.Stop();
			}
			return;
		}

		transform.position = loudest.m_position;
		m_audioSource.volume = volume;
		m_audioSource.pitch = Mathf.Lerp(m_minPitch, m_maxPitch, loudest.m_speed / c_speedAtMaxPitch);
		if (!m_audioSource.isPlaying)
		{
			m_audioSource.Play();
		}
	}

	private void OnDestroy()
	{
		if (s_this == this)
		{
			s_this = null;
		}
	}
}
