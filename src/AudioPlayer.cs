using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays random clips from sound banks on its object, each on a source of its own so sounds
/// overlap and keep their own pitch. Game sounds go through the listener, which carries the sound
/// volume setting and is muted by pausing; GUI sounds bypass the listener so menus stay audible
/// while paused, and take the sound volume setting themselves.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
	private List<AudioSource>	m_sources = new List<AudioSource>();
	private List<AudioSource>	m_guiSources = new List<AudioSource>();
	private float				m_guiVolume = 1.0f;

	private void Awake()
	{
		Refresh();
		Settings.OnSettingsUpdated += OnSettingsUpdated;
	}

	private void OnDestroy()
	{
		Settings.OnSettingsUpdated -= OnSettingsUpdated;
	}

	private void OnSettingsUpdated(object _sender, System.EventArgs _args)
	{
		Refresh();
	}

	/// <summary>
	/// Takes the sound volume setting again for the GUI sounds played from now on.
	/// </summary>
	public void Refresh()
	{
		m_guiVolume = Settings.SoundVolume;
	}

	public void PlayRandomClip(AudioBank _bank, float _volumeScale)
	{
		PlayRandomClip(_bank, _volumeScale, 1.0f);
	}

	public void PlayRandomClip(AudioBank _bank, float _volumeScale, float _pitch)
	{
		Play(FreeSource(m_sources, false), _bank, _volumeScale, _pitch);
	}

	public void PlayRandomGUIClip(AudioBank _bank, float _volumeScale, float _pitch)
	{
		Play(FreeSource(m_guiSources, true), _bank, _volumeScale * m_guiVolume, _pitch);
	}

	private static void Play(AudioSource _source, AudioBank _bank, float _volumeScale, float _pitch)
	{
		AudioClip clip = _bank.RandomClip();
		if (clip != null)
		{
			_source.clip = clip;
			_source.volume = _bank.m_volume * _volumeScale;
			_source.pitch = _pitch;
			_source.Play();
		}
	}

	/// <summary>
	/// A source that has finished playing, or a new one.
	/// </summary>
	private AudioSource FreeSource(List<AudioSource> _sources, bool _gui)
	{
		foreach (AudioSource source in _sources)
		{
			if (!source.isPlaying)
			{
				return source;
			}
		}

		AudioSource newSource = gameObject.AddComponent<AudioSource>();
		newSource.playOnAwake = false;
		newSource.ignoreListenerVolume = _gui;
		newSource.ignoreListenerPause = _gui;
		_sources.Add(newSource);
		return newSource;
	}
}
