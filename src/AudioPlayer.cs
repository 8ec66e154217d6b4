using UnityEngine;

/// <summary>
/// Plays random clips from sound banks on its object, sounds overlapping. Game sounds go through
/// the listener, which carries the sound volume setting and is muted by pausing; GUI sounds bypass
/// the listener so menus stay audible while paused, and take the sound volume setting themselves.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
	private AudioSource m_source;
	private AudioSource m_guiSource;

	private void Awake()
	{
		m_source = gameObject.AddComponent<AudioSource>();
		m_source.playOnAwake = false;

		m_guiSource = gameObject.AddComponent<AudioSource>();
		m_guiSource.playOnAwake = false;
		m_guiSource.ignoreListenerVolume = true;
		m_guiSource.ignoreListenerPause = true;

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
	/// Takes the volume settings again.
	/// </summary>
	public void Refresh()
	{
		m_guiSource.volume = Settings.SoundVolume;
	}

	public void PlayRandomClip(AudioBank _bank, float _volumeScale)
	{
		PlayRandomClip(_bank, _volumeScale, 1.0f);
	}

	public void PlayRandomClip(AudioBank _bank, float _volumeScale, float _pitch)
	{
		Play(m_source, _bank, _volumeScale, _pitch);
	}

	public void PlayRandomGUIClip(AudioBank _bank, float _volumeScale, float _pitch)
	{
		Play(m_guiSource, _bank, _volumeScale, _pitch);
	}

	private static void Play(AudioSource _source, AudioBank _bank, float _volumeScale, float _pitch)
	{
		AudioClip clip = _bank.RandomClip();
		if (clip != null)
		{
			_source.pitch = _pitch;
			_source.PlayOneShot(clip, _bank.m_volume * _volumeScale);
		}
	}
}
