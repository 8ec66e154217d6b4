// Stand-in for the game engine's audio (UnityEngine): AudioClip (name and length), AudioSource
// (holds what it plays, at what volume and pitch; a clip that does not loop stops after its length
// of game time, scaled by the pitch), AudioListener (global volume and pause), AudioRolloffMode.
// Nothing is heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}

	public sealed class AudioClip : Object
	{
		[SerializeField]
		int m_samples;
		[SerializeField]
		int m_channels = 1;
		[SerializeField]
		int m_frequency = 44100;
		[SerializeField]
		bool m_3D = true;

		AudioClip()
		{
		}

		/// <summary>
		/// _stream is ignored in this stub, so the clip is never streamed, unlike Unity, where a
		/// streamed clip is created when it is set.
		/// </summary>
		public static AudioClip Create( string _name, int _lengthSamples, int _channels, int _frequency, bool _3D, bool _stream )
		{
			AudioClip clip = new AudioClip();
			clip.name = _name;
			clip.m_samples = Math.Max( 0, _lengthSamples );
			clip.m_channels = Math.Max( 1, _channels );
			clip.m_frequency = Math.Max( 1, _frequency );
			clip.m_3D = _3D;
			return clip;
		}

		public float length
		{
			get { return m_frequency > 0 ? (float)m_samples / m_frequency : 0.0f; }
		}

		public int samples
		{
			get { return m_samples; }
		}

		public int channels
		{
			get { return m_channels; }
		}

		public int frequency
		{
			get { return m_frequency; }
		}

		/// <summary>
		/// This stub always gives true, while Unity gives false until the clip's audio data has
		/// loaded.
		/// </summary>
		public bool isReadyToPlay
		{
			get { return true; }
		}
	}

	public sealed class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1.0f;

		public static bool pause { get; set; }

		internal static void Reset()
		{
			volume = 1.0f;
			pause = false;
		}
	}

	public sealed class AudioSource : Behaviour
	{
		internal struct OneShot
		{
			public AudioClip m_clip;
			public float m_volumeScale;
			public float m_time;
		}

		internal static readonly List<AudioSource> s_all = new List<AudioSource>();

		bool m_playing;
		bool m_paused;
		float m_time;
		float m_delay;
		bool m_playedOnAwake;
		List<OneShot> m_oneShots = new List<OneShot>();

		internal override void OnEngineAwake()
		{
			s_all.Add( this );
			m_playing = false;
			m_paused = false;
			m_oneShots.Clear();
			m_playedOnAwake = false;
		}

		internal override void OnEngineDestroy()
		{
			s_all.Remove( this );
		}

		internal override void OnEngineEnable()
		{
			if ( playOnAwake && !m_playedOnAwake && clip != null )
			{
				m_playedOnAwake = true;
				Play();
			}
		}

		internal override void OnEngineDisable()
		{
			m_playing = false;
			m_paused = false;
			m_oneShots.Clear();
		}

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1.0f;
		public float pitch { get; set; } = 1.0f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;
		public bool ignoreListenerVolume { get; set; }
		public bool ignoreListenerPause { get; set; }
		public bool bypassEffects { get; set; }
		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
		public float minDistance { get; set; } = 1.0f;
		public float maxDistance { get; set; } = 500.0f;
		public float panLevel { get; set; } = 1.0f;
		public float pan { get; set; }
		public float spread { get; set; }
		public float dopplerLevel { get; set; } = 1.0f;

		public bool isPlaying
		{
			get { return ( m_playing && !m_paused ) || m_oneShots.Count > 0; }
		}

		// The playing position in the clip, in seconds.
		public float time
		{
			get { return m_time; }
			set { m_time = clip == null ? 0.0f : Mathf.Clamp( value, 0.0f, clip.length ); }
		}

		// The volume heard: the source's, muted, scaled by the listener's.
		internal float EffectiveVolume
		{
			get { return mute ? 0.0f : volume * ( ignoreListenerVolume ? 1.0f : AudioListener.volume ); }
		}

		public void Play()
		{
			Play( 0 );
		}

		// The delay is in samples at 44.1 kHz, as the engine counts it.
		public void Play( ulong _delay )
		{
			if ( clip == null )
			{
				return;
			}
			if ( !isActiveAndEnabled )
			{
				Debug.LogWarning( "Can not play a disabled audio source" );
				return;
			}
			m_playing = true;
			m_paused = false;
			m_time = 0.0f;
			m_delay = _delay / 44100.0f;
		}

		public void PlayDelayed( float _delay )
		{
			Play( (ulong)( Math.Max( 0.0f, _delay ) * 44100.0f ) );
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_time = 0.0f;
		}

		public void Pause()
		{
			if ( m_playing )
			{
				m_paused = true;
			}
		}

		public void PlayOneShot( AudioClip _clip )
		{
			PlayOneShot( _clip, 1.0f );
		}

		public void PlayOneShot( AudioClip _clip, float _volumeScale )
		{
			if ( _clip == null || !isActiveAndEnabled )
			{
				return;
			}
			m_oneShots.Add( new OneShot { m_clip = _clip, m_volumeScale = _volumeScale } );
		}

		// A temporary object holding a playing source, destroyed once the clip has played.
		public static void PlayClipAtPoint( AudioClip _clip, Vector3 _position )
		{
			PlayClipAtPoint( _clip, _position, 1.0f );
		}

		public static void PlayClipAtPoint( AudioClip _clip, Vector3 _position, float _volume )
		{
			if ( _clip == null )
			{
				return;
			}
			GameObject go = new GameObject( "One shot audio" );
			go.transform.position = _position;
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = _clip;
			source.volume = _volume;
			source.Play();
			Destroy( go, _clip.length );
		}

		internal static void TickAll( float _dt )
		{
			foreach ( AudioSource s in s_all.ToArray() )
			{
				if ( !s.m_destroyed && s.isActiveAndEnabled && ( !AudioListener.pause || s.ignoreListenerPause ) )
				{
					s.Tick( _dt );
				}
			}
		}

		void Tick( float _dt )
		{
			float advance = _dt * Math.Abs( pitch );
			for ( int i = m_oneShots.Count - 1; i >= 0; --i )
			{
				OneShot shot = m_oneShots[i];
				shot.m_time += advance;
				if ( shot.m_time >= shot.m_clip.length )
				{
					m_oneShots.RemoveAt( i );
				}
				else
				{
					m_oneShots[i] = shot;
				}
			}
			if ( !m_playing || m_paused )
			{
				return;
			}
			if ( m_delay > 0.0f )
			{
				float wait = Math.Min( m_delay, _dt );
				m_delay -= wait;
				advance = ( _dt - wait ) * Math.Abs( pitch );
			}
			if ( clip == null )
			{
				m_playing = false;
				return;
			}
			m_time += advance;
			if ( m_time >= clip.length )
			{
				if ( loop && clip.length > 0.0f )
				{
					m_time %= clip.length;
				}
				else
				{
					m_playing = false;
					m_time = 0.0f;
				}
			}
		}
	}
}
