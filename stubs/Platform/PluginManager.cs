// Stand-in for a native plug-in's manager object, shared by the game-service, turn-based and store
// stand-ins: the object that receives the native side's answers and runs them a frame after the
// request (or once the delay the stand-in gives has passed), as the native side answers.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class PluginManager<T> : MonoBehaviour where T : PluginManager<T>
{
	private static T s_instance;
	// the answers and the (unscaled) time each is due
	private readonly List<KeyValuePair<float, Action>> m_answers = new List<KeyValuePair<float, Action>>();

	internal static void Answer( Action _answer )
	{
		Answer( _answer, 0.0f );
	}

	// an answer is lost when no manager is there to receive it, as a native message to a missing object is
	internal static void Answer( Action _answer, float _delay )
	{
		if( s_instance != null )
		{
			s_instance.m_answers.Add( new KeyValuePair<float, Action>( Time.realtimeSinceStartup + _delay, _answer ) );
		}
	}

	protected virtual void Awake()
	{
		s_instance = (T)this;
	}

	private void OnDestroy()
	{
		if( s_instance == this )
		{
			s_instance = null;
		}
	}

	private void Update()
	{
		// the answers due, in order; those queued while these run wait for the next frame
		float now = Time.realtimeSinceStartup;
		for( int i = 0, count = m_answers.Count; i < count; )
		{
			Action answer = m_answers[i].Value;
			if( m_answers[i].Key > now )
			{
				++i;
				continue;
			}
			m_answers.RemoveAt( i );
			--count;
			answer();
		}
	}
}
