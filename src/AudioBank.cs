using UnityEngine;

/// <summary>
/// A set of interchangeable clips for one kind of sound; each play picks one at random.
/// </summary>
public class AudioBank : ScriptableObject
{
	public AudioClip[]	m_clips;
	public float		m_volume = 1.0f;

	/// <summary>
	/// Null when the bank is empty.
	/// </summary>
	internal AudioClip RandomClip()
	{
		if (m_clips == null || m_clips.Length == 0)
		{
			return null;
		}
		return m_clips[Random.Range(0, m_clips.Length)];
	}

	/// <summary>
	/// Plays a random clip on _source in place of whatever it was playing.
	/// </summary>
	public void PlayRandomClip(AudioSource _source)
	{
		AudioClip clip = RandomClip();
		if (clip != null)
		{
			_source.clip = clip;
			_source.volume = m_volume;
			_source.Play();
		}
	}
}
