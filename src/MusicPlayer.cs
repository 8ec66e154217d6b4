using UnityEngine;

/// <summary>
/// The game's music: plays a playlist's tracks in turn at the music volume setting, fading out
/// the old music when told to change playlist, and breaks off for the end-of-race fanfare. It
/// renames its object "__MusicPlayer", the name the race looks it up by. With the in-race music
/// option off it is quiet from a race's start until the fanfare or the next playlist.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MusicPlayer : MonoBehaviour
{
	private const string c_name = "__MusicPlayer";

	public AudioClip	m_fanfare;
	public float		m_fadeOutTime = 1.0f;

	private AudioSource	m_source;
	private Playlist	m_playlist;
	private Playlist	m_nextPlaylist;
	private int			m_track;
	private bool		m_transitioning;
	private bool		m_playingFanfare;
	private float		m_fade = 1.0f;
	private float		m_lastTime;
	private bool		m_inRace;
	private RaceManager	m_raceManager;

	private void Awake()
	{
		gameObject.name = c_name;
		m_source = GetComponent<AudioSource>();
		m_source.playOnAwake = false;
		m_source.loop = false;
		// The music volume setting alone sets its level; the listener carries the sound volume.
		m_source.ignoreListenerVolume = true;
		m_lastTime = Time.realtimeSinceStartup;
	}

	private void Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if (m_raceManager != null)
		{
			m_raceManager.OnRacePrepared += OnRacePrepared;
		}
	}

	private void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRacePrepared -= OnRacePrepared;
		}
	}

	private void OnRacePrepared()
	{
		m_inRace = true;
	}

	/// <summary>
	/// Fades out what is playing and starts _playlist from its first track; nothing changes if
	/// _playlist is already playing.
	/// </summary>
	public void TransitionToPlaylist(Playlist _playlist)
	{
		m_inRace = false;
		if (_playlist == m_playlist && !m_playingFanfare && !m_transitioning)
		{
			return;
		}
		m_nextPlaylist = _playlist;
		m_transitioning = true;
	}

	/// <summary>
	/// Stops the music and plays the fanfare; false when there is no fanfare to play.
	/// </summary>
	public bool PlayFanfare()
	{
		if (m_fanfare == null)
		{
			return false;
		}
		m_transitioning = false;
		m_inRace = false;
		m_playingFanfare = true;
		m_fade = 1.0f;
		PlayClip(m_fanfare);
		return true;
	}

	private void Update()
	{
		// Real time, so the music keeps going while the game is paused or slowed.
		float now = Time.realtimeSinceStartup;
		float deltaTime = now - m_lastTime;
		m_lastTime = now;

		if (m_transitioning)
		{
			if (m_source.isPlaying && m_fadeOutTime > 0.0f)
			{
				m_fade -= deltaTime / m_fadeOutTime;
			}
			if (!m_source.isPlaying || m_fade <= 0.0f)
			{
				m_source.Stop();
				m_playlist = m_nextPlaylist;
				m_nextPlaylist = null;
				m_track = 0;
				m_transitioning = false;
				m_playingFanfare = false;
				m_fade = 1.0f;
				PlayTrack();
			}
		}
		else if (!m_source.isPlaying && !m_playingFanfare && m_playlist != null)
		{
			++m_track;
			PlayTrack();
		}

		m_source.volume = (m_inRace && !Settings.InRaceMusic) ? 0.0f : Settings.MusicVolume * Mathf.Max(0.0f, m_fade);
	}

	private void PlayTrack()
	{
		if (m_playlist != null && m_playlist.m_tracks != null && m_playlist.m_tracks.Length > 0)
		{
			m_track %= m_playlist.m_tracks.Length;
			PlayClip(m_playlist.m_tracks[m_track]);
		}
	}

	private void PlayClip(AudioClip _clip)
	{
		m_source.Stop();
		m_source.clip = _clip;
		m_source.volume = Settings.MusicVolume * m_fade;
		m_source.Play();
	}
}
