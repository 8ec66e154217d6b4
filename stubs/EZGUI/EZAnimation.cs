// Stand-in for the sprite UI framework's tweens (EZGUI EZAnimation, FadeSpriteAlpha, AnimateScale
// and the EZAnimator that runs them): each runs over game time on a hidden runner object, really
// changes its subject and then calls its completion delegate.
using System.Collections.Generic;
using UnityEngine;

public abstract class EZAnimation
{
	public enum ANIM_MODE
	{
		FromTo,
		To,
		By
	}

	public delegate void CompletionDelegate( EZAnimation anim );

	public delegate float Interpolator( float time, float start, float delta, float duration );

	Interpolator m_interpolator;
	float m_duration;
	float m_wait;
	float m_elapsed;
	bool m_begun;
	CompletionDelegate m_startDelegate;
	CompletionDelegate m_completedDelegate;

	public static float linear( float _time, float _start, float _delta, float _duration )
	{
		return _delta * _time / _duration + _start;
	}

	public static float cubicOut( float _time, float _start, float _delta, float _duration )
	{
		_time = _time / _duration - 1.0f;
		return _delta * ( _time * _time * _time + 1.0f ) + _start;
	}

	public static float cubicInOut( float _time, float _start, float _delta, float _duration )
	{
		_time /= _duration / 2.0f;
		if ( _time < 1.0f )
		{
			return _delta / 2.0f * _time * _time * _time + _start;
		}
		_time -= 2.0f;
		return _delta / 2.0f * ( _time * _time * _time + 2.0f ) + _start;
	}

	internal abstract Object Subject { get; }

	// Takes the start and end values from the subject as it is when the animation begins.
	protected abstract void Begin();

	// Puts the subject at this fraction of the way from start to end.
	protected abstract void Apply( float _fraction );

	internal void Run( Interpolator _interpolator, float _duration, float _delay, CompletionDelegate _startDel, CompletionDelegate _del, bool _replace )
	{
		m_interpolator = _interpolator ?? linear;
		m_duration = _duration;
		m_wait = _delay;
		m_startDelegate = _startDel;
		m_completedDelegate = _del;
		if ( m_wait <= 0.0f )
		{
			BeginNow();
		}
		EZAnimator.Add( this, _replace );
	}

	void BeginNow()
	{
		m_begun = true;
		Begin();
		Apply( 0.0f );
		if ( m_startDelegate != null )
		{
			m_startDelegate( this );
		}
	}

	// Advances by a frame; false once the animation is over.
	internal bool Step( float _deltaTime )
	{
		if ( !m_begun )
		{
			m_wait -= _deltaTime;
			if ( m_wait > 0.0f )
			{
				return true;
			}
			_deltaTime = -m_wait;
			BeginNow();
		}
		m_elapsed += _deltaTime;
		if ( m_elapsed >= m_duration )
		{
			Apply( 1.0f );
			return false;
		}
		Apply( m_interpolator( m_elapsed, 0.0f, 1.0f, m_duration ) );
		return true;
	}

	// Leaves the subject where the animation ends, without calling the completion delegate.
	internal void Finish()
	{
		if ( !m_begun )
		{
			m_begun = true;
			Begin();
		}
		Apply( 1.0f );
	}

	internal void Complete()
	{
		if ( m_completedDelegate != null )
		{
			m_completedDelegate( this );
		}
	}
}

// Fades a sprite's alpha, leaving its red, green and blue alone.
public class FadeSpriteAlpha : EZAnimation
{
	SpriteRoot m_sprite;
	ANIM_MODE m_mode;
	float m_dest;
	float m_start;
	float m_end;

	internal override Object Subject
	{
		get { return m_sprite; }
	}

	public static FadeSpriteAlpha Do( SpriteRoot _sprite, ANIM_MODE _mode, Color _dest, Interpolator _interp, float _dur )
	{
		return Do( _sprite, _mode, _dest, _interp, _dur, 0.0f, null, null );
	}

	public static FadeSpriteAlpha Do( SpriteRoot _sprite, ANIM_MODE _mode, Color _dest, Interpolator _interp, float _dur, float _delay, CompletionDelegate _startDel, CompletionDelegate _del )
	{
		FadeSpriteAlpha anim = Create( _sprite, _mode, _dest.a );
		anim.Run( _interp, _dur, _delay, _startDel, _del, true );
		return anim;
	}

	internal static FadeSpriteAlpha Create( SpriteRoot _sprite, ANIM_MODE _mode, float _alpha )
	{
		FadeSpriteAlpha anim = new FadeSpriteAlpha();
		anim.m_sprite = _sprite;
		anim.m_mode = _mode;
		anim.m_dest = _alpha;
		return anim;
	}

	protected override void Begin()
	{
		m_start = m_sprite.Color.a;
		m_end = m_mode == ANIM_MODE.By ? m_start + m_dest : m_dest;
	}

	protected override void Apply( float _fraction )
	{
		Color colour = m_sprite.Color;
		colour.a = m_start + ( m_end - m_start ) * _fraction;
		m_sprite.SetColor( colour );
	}
}

// Scales an object (its local scale): To the destination, or By adding it to the start.
public class AnimateScale : EZAnimation
{
	GameObject m_subject;
	ANIM_MODE m_mode;
	bool m_hasBegin;
	Vector3 m_begin;
	Vector3 m_dest;
	Vector3 m_start;
	Vector3 m_end;

	internal override Object Subject
	{
		get { return m_subject; }
	}

	public static AnimateScale Do( GameObject _sub, ANIM_MODE _mode, Vector3 _dest, Interpolator _interp, float _dur )
	{
		AnimateScale anim = Create( _sub, _mode, false, Vector3.zero, _dest );
		anim.Run( _interp, _dur, 0.0f, null, null, true );
		return anim;
	}

	public static AnimateScale Do( GameObject _sub, ANIM_MODE _mode, Vector3 _begin, Vector3 _dest, Interpolator _interp, float _dur, float _delay, CompletionDelegate _startDel, CompletionDelegate _del )
	{
		AnimateScale anim = Create( _sub, _mode, true, _begin, _dest );
		anim.Run( _interp, _dur, _delay, _startDel, _del, true );
		return anim;
	}

	internal static AnimateScale Create( GameObject _sub, ANIM_MODE _mode, bool _hasBegin, Vector3 _begin, Vector3 _dest )
	{
		AnimateScale anim = new AnimateScale();
		anim.m_subject = _sub;
		anim.m_mode = _mode;
		anim.m_hasBegin = _hasBegin;
		anim.m_begin = _begin;
		anim.m_dest = _dest;
		return anim;
	}

	protected override void Begin()
	{
		m_start = m_hasBegin ? m_begin : m_subject.transform.localScale;
		m_end = m_mode == ANIM_MODE.By ? m_start + m_dest : m_dest;
	}

	protected override void Apply( float _fraction )
	{
		m_subject.transform.localScale = m_start + ( m_end - m_start ) * _fraction;
	}
}

// The hidden runner: steps every running animation once a frame with the game's delta time.
internal sealed class EZAnimator : MonoBehaviour
{
	static EZAnimator s_instance;
	readonly List<EZAnimation> m_running = new List<EZAnimation>();

	static EZAnimator Get()
	{
		if ( s_instance == null )
		{
			GameObject go = new GameObject( "EZAnimator" );
			go.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad( go );
			s_instance = go.AddComponent<EZAnimator>();
		}
		return s_instance;
	}

	// A new animation of a kind replaces the one of that kind already running on its subject.
	internal static void Add( EZAnimation _anim, bool _replace )
	{
		List<EZAnimation> running = Get().m_running;
		if ( _replace )
		{
			running.RemoveAll( a => a.GetType() == _anim.GetType() && (object)a.Subject == _anim.Subject );
		}
		running.Add( _anim );
	}

	internal static bool IsRunning( EZAnimation _anim )
	{
		return s_instance != null && s_instance.m_running.Contains( _anim );
	}

	internal static void Stop( EZAnimation _anim )
	{
		if ( s_instance != null )
		{
			s_instance.m_running.Remove( _anim );
		}
	}

	void Update()
	{
		foreach ( EZAnimation anim in m_running.ToArray() )
		{
			if ( !m_running.Contains( anim ) )
			{
				continue;
			}
			if ( anim.Subject == null )
			{
				m_running.Remove( anim );
			}
			else if ( !anim.Step( Time.deltaTime ) )
			{
				m_running.Remove( anim );
				anim.Complete();
			}
		}
	}
}
