using UnityEngine;

/// <summary>
/// Music tracks played one after another, round and round.
/// </summary>
public class Playlist : ScriptableObject
{
	public AudioClip[] m_tracks;
}
