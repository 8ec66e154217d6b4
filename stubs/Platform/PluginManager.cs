// Stand-in for a native plug-in's manager object, shared by the game-service, turn-based and store
// stand-ins: the object that receives the native side's answers and runs them a frame after the
// request, as the native side answers.
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class PluginManager<T> : MonoBehaviour where T : PluginManager<T>
{
	private static T s_instance;
	private readonly Queue<Action> m_answers = new Queue<Action>();

	// an answer is lost when no manager is there to receive it, as a native message to a missing object is
	internal static void Answer( Action _answer )
	{
		if( s_instance != null )
		{
			s_instance.m_answers.Enqueue( _answer );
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
		// answers queued while these run wait for the next frame
		for( int count = m_answers.Count; count > 0; --count )
		{
			m_answers.Dequeue()();
		}
	}
}
