// Stand-in for the sprite UI framework's transition (EZGUI EZTransition): a named set of tweens
// played together on MainSubject over game time.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EZTransition
{
	public enum ANIM_TYPE
	{
		Scale,
		FadeSpriteAlpha
	}

	// One tween: a scale (vec, To or By) or a fade of the subject's sprite alpha (color.a).
	[Serializable]
	public class AnimParams
	{
		public ANIM_TYPE type;
		public EZAnimation.ANIM_MODE mode = EZAnimation.ANIM_MODE.To;
		public Vector3 vec;
		public Color color;
		public float duration;
		public float delay;
		public EZAnimation.Interpolator easing;
	}

	public string name = "";
	public AnimParams[] animParams = new AnimParams[0];
	GameObject m_mainSubject;
	readonly List<EZAnimation> m_anims = new List<EZAnimation>();

	public EZTransition()
	{
	}

	public EZTransition( string _name )
	{
		name = _name;
	}

	public GameObject MainSubject
	{
		get { return m_mainSubject; }
		set { m_mainSubject = value; }
	}

	public void Start()
	{
		StopSafe();
		if ( m_mainSubject == null )
		{
			return;
		}
		foreach ( AnimParams p in animParams )
		{
			EZAnimation anim = null;
			if ( p.type == ANIM_TYPE.Scale )
			{
				anim = AnimateScale.Create( m_mainSubject, p.mode, false, Vector3.zero, p.vec );
			}
			else
			{
				SpriteRoot sprite = m_mainSubject.GetComponent<SpriteRoot>();
				if ( sprite != null )
				{
					anim = FadeSpriteAlpha.Create( sprite, p.mode, p.color.a );
				}
			}
			if ( anim != null )
			{
				m_anims.Add( anim );
				anim.Run( p.easing, p.duration, p.delay, null, null, false );
			}
		}
	}

	public bool IsRunning()
	{
		foreach ( EZAnimation anim in m_anims )
		{
			if ( EZAnimator.IsRunning( anim ) )
			{
				return true;
			}
		}
		return false;
	}

	// Stops at once, leaving the subject where each tween still running would have ended.
	public void StopSafe()
	{
		foreach ( EZAnimation anim in m_anims )
		{
			if ( EZAnimator.IsRunning( anim ) )
			{
				EZAnimator.Stop( anim );
				if ( anim.Subject != null )
				{
					anim.Finish();
				}
			}
		}
		m_anims.Clear();
	}
}
