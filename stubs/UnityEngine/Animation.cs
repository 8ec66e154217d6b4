// Stand-in for the game engine's legacy animation (UnityEngine): Animation (its clips and their
// states, playing, stopping and mixing by name; states advance with game time and stop at the end
// of a clip that does not loop), AnimationClip (length from its curves), AnimationState, WrapMode,
// PlayMode and AnimationPlayMode. The curves are held, not applied to the objects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum AnimationPlayMode
	{
		Stop = 0,
		Queue = 1,
		Mix = 2
	}

	public sealed class AnimationClip : Object
	{
		readonly List<KeyValuePair<string, AnimationCurve>> m_curves = new List<KeyValuePair<string, AnimationCurve>>();

		public AnimationClip()
		{
		}

		public float frameRate { get; set; } = 60.0f;

		public WrapMode wrapMode { get; set; }

		// The time of the last key of its curves.
		public float length
		{
			get
			{
				float length = 0.0f;
				foreach ( KeyValuePair<string, AnimationCurve> c in m_curves )
				{
					if ( c.Value != null && c.Value.length > 0 )
					{
						length = Math.Max( length, c.Value.keys[c.Value.length - 1].time );
					}
				}
				return length;
			}
		}

		public void SetCurve( string _relativePath, Type _type, string _propertyName, AnimationCurve _curve )
		{
			string key = _relativePath + "|" + ( _type == null ? "" : _type.Name ) + "|" + _propertyName;
			m_curves.RemoveAll( c => c.Key == key );
			if ( _curve != null )
			{
				m_curves.Add( new KeyValuePair<string, AnimationCurve>( key, _curve ) );
			}
		}

		public void ClearCurves()
		{
			m_curves.Clear();
		}
	}

	public sealed class AnimationState
	{
		internal Animation m_animation;
		internal bool m_queued;
		float m_time;

		internal AnimationState( Animation _animation, AnimationClip _clip, string _name )
		{
			m_animation = _animation;
			clip = _clip;
			name = _name;
		}

		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; } = 1.0f;
		public float speed { get; set; } = 1.0f;
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }

		public float length
		{
			get { return clip == null ? 0.0f : clip.length; }
		}

		public float time
		{
			get { return m_time; }
			set { m_time = value; }
		}

		public float normalizedTime
		{
			get { return length > 0.0f ? m_time / length : 0.0f; }
			set { m_time = value * length; }
		}

		internal void Advance( float _dt )
		{
			m_time += _dt * speed;
			WrapMode mode = wrapMode == WrapMode.Default ? ( clip.wrapMode == WrapMode.Default ? m_animation.wrapMode : clip.wrapMode ) : wrapMode;
			float len = length;
			if ( mode == WrapMode.Loop || mode == WrapMode.PingPong )
			{
				if ( len > 0.0f && m_time >= len && mode == WrapMode.Loop )
				{
					m_time %= len;
				}
				return;
			}
			if ( mode == WrapMode.ClampForever )
			{
				m_time = Math.Min( m_time, len );
				return;
			}
			if ( m_time >= len || m_time < 0.0f )
			{
				enabled = false;
				m_time = 0.0f;
			}
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		internal static readonly List<Animation> s_all = new List<Animation>();

		List<AnimationClip> m_clips = new List<AnimationClip>();
		List<string> m_clipNames = new List<string>();
		List<AnimationState> m_states;
		bool m_played;

		internal override void OnEngineAwake()
		{
			s_all.Add( this );
			m_states = null;
			m_played = false;
		}

		internal override void OnEngineDestroy()
		{
			s_all.Remove( this );
		}

		internal override void OnEngineEnable()
		{
			if ( playAutomatically && !m_played && clip != null )
			{
				m_played = true;
				Play();
			}
		}

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public bool animatePhysics { get; set; }

		// The states belong to this animation (a copied animation builds its own).
		List<AnimationState> States
		{
			get
			{
				if ( m_states == null || ( m_states.Count > 0 && m_states[0].m_animation != this ) )
				{
					m_states = new List<AnimationState>();
					for ( int i = 0; i < m_clips.Count; ++i )
					{
						m_states.Add( new AnimationState( this, m_clips[i], m_clipNames[i] ) );
					}
				}
				return m_states;
			}
		}

		public AnimationState this[string _name]
		{
			get { return States.Find( s => s.name == _name ); }
		}

		public IEnumerator GetEnumerator()
		{
			return States.ToArray().GetEnumerator();
		}

		public bool isPlaying
		{
			get { return States.Exists( s => s.enabled ); }
		}

		public bool IsPlaying( string _name )
		{
			AnimationState state = this[_name];
			return state != null && state.enabled;
		}

		public void AddClip( AnimationClip _clip, string _name )
		{
			RemoveClip( _name );
			m_clips.Add( _clip );
			m_clipNames.Add( _name );
			States.Add( new AnimationState( this, _clip, _name ) );
			if ( clip == null )
			{
				clip = _clip;
			}
		}

		public void RemoveClip( string _name )
		{
			int index = m_clipNames.IndexOf( _name );
			if ( index >= 0 )
			{
				States.RemoveAt( index );
				m_clips.RemoveAt( index );
				m_clipNames.RemoveAt( index );
			}
		}

		public int GetClipCount()
		{
			return m_clips.Count;
		}

		public AnimationClip GetClip( string _name )
		{
			int index = m_clipNames.IndexOf( _name );
			return index >= 0 ? m_clips[index] : null;
		}

		public bool Play()
		{
			if ( clip == null )
			{
				return false;
			}
			int index = m_clips.IndexOf( clip );
			if ( index < 0 )
			{
				AddClip( clip, clip.name );
				index = m_clips.IndexOf( clip );
			}
			return Play( m_clipNames[index] );
		}

		public bool Play( string _name )
		{
			return Play( _name, PlayMode.StopSameLayer );
		}

		// Other states are stopped; a state already playing carries on without rewinding.
		public bool Play( string _name, PlayMode _mode )
		{
			AnimationState state = Find( _name );
			if ( state == null )
			{
				return false;
			}
			foreach ( AnimationState other in States )
			{
				if ( other != state && ( _mode == PlayMode.StopAll || other.layer == state.layer ) )
				{
					other.enabled = false;
					other.time = 0.0f;
				}
			}
			Start( state );
			return true;
		}

		public bool Play( string _name, AnimationPlayMode _mode )
		{
			if ( _mode == AnimationPlayMode.Stop )
			{
				return Play( _name );
			}
			AnimationState state = Find( _name );
			if ( state == null )
			{
				return false;
			}
			if ( _mode == AnimationPlayMode.Queue && isPlaying )
			{
				state.m_queued = true;
			}
			else
			{
				Start( state );
			}
			return true;
		}

		/// <summary>
		/// Unity fades over 0.3 seconds here by default, but this stub switches at once.
		/// </summary>
		public void CrossFade( string _name )
		{
			Play( _name );
		}

		/// <summary>
		/// The fade length is ignored in this stub, and the state switches in at once while the
		/// others in its layer stop, unlike Unity, which fades the others out over _fadeLength
		/// seconds.
		/// </summary>
		public void CrossFade( string _name, float _fadeLength )
		{
			Play( _name );
		}

		public void Blend( string _name )
		{
			Play( _name, AnimationPlayMode.Mix );
		}

		public void Stop()
		{
			foreach ( AnimationState state in States )
			{
				state.enabled = false;
				state.m_queued = false;
				state.time = 0.0f;
			}
		}

		public void Stop( string _name )
		{
			AnimationState state = this[_name];
			if ( state != null )
			{
				state.enabled = false;
				state.m_queued = false;
				state.time = 0.0f;
			}
		}

		public void Rewind()
		{
			foreach ( AnimationState state in States )
			{
				state.time = 0.0f;
			}
		}

		/// <summary>
		/// Nothing is sampled in this stub, unlike Unity, which applies the enabled states at their
		/// current times to the animated object right away.
		/// </summary>
		public void Sample()
		{
		}

		AnimationState Find( string _name )
		{
			AnimationState state = this[_name];
			if ( state == null )
			{
				Debug.LogWarning( "The animation state " + _name + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + _name + "' or call this function only for existing animations." );
			}
			return state;
		}

		static void Start( AnimationState _state )
		{
			if ( !_state.enabled )
			{
				_state.time = _state.speed < 0.0f ? _state.length : 0.0f;
			}
			_state.enabled = true;
			_state.m_queued = false;
		}

		internal static void TickAll( float _dt )
		{
			foreach ( Animation a in s_all.ToArray() )
			{
				if ( !a.m_destroyed && a.isActiveAndEnabled )
				{
					a.Tick( _dt );
				}
			}
		}

		void Tick( float _dt )
		{
			foreach ( AnimationState state in States )
			{
				if ( state.enabled )
				{
					state.Advance( _dt );
				}
			}
			if ( !isPlaying )
			{
				AnimationState next = States.Find( s => s.m_queued );
				if ( next != null )
				{
					Start( next );
				}
			}
		}
	}
}
