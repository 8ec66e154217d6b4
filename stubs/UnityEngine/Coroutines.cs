// Stand-in for the game engine's coroutines and yield instructions (UnityEngine): a coroutine
// runs to its first yield when started, then resumes from the frame loop when what it waits on
// is over (a frame, scaled seconds, a fixed step, the end of the frame, another coroutine, a load).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds( float _seconds )
		{
			m_seconds = _seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;

		public bool isDone
		{
			get { return m_isDone; }
		}

		public float progress
		{
			// Gives only 0 or 1 in this stub, unlike Unity, which reports progress in between and
			// holds a load at 0.9 while scene activation is off.
			get { return m_isDone ? 1.0f : 0.0f; }
		}

		/// <summary>
		/// The level loads here run in request order whatever this holds, unlike Unity, where it
		/// orders pending async operations.
		/// </summary>
		public int priority { get; set; }

		/// <summary>
		/// The level loads here finish regardless of this flag, unlike Unity, where false holds a
		/// scene load back from completing.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal IEnumerator m_routine;
		internal string m_methodName;
		internal bool m_done;
		internal object m_waitOn;
		internal double m_resumeTime;
		internal int m_yieldFrame;
	}

	internal static class Coroutines
	{
		enum Phase
		{
			Fixed,
			Frame,
			EndOfFrame
		}

		static List<Coroutine> s_running = new List<Coroutine>();

		internal static void Reset()
		{
			s_running = new List<Coroutine>();
		}

		internal static Coroutine Start( MonoBehaviour _owner, IEnumerator _routine, string _methodName )
		{
			if ( _routine == null )
			{
				return null;
			}
			if ( !_owner.gameObject.activeInHierarchy )
			{
				Debug.LogError( "Coroutine couldn't be started because the the game object '" + _owner.name + "' is inactive!" );
				return null;
			}
			Coroutine co = new Coroutine { m_owner = _owner, m_routine = _routine, m_methodName = _methodName };
			co.m_stack.Push( _routine );
			s_running.Add( co );
			Advance( co );
			return co;
		}

		internal static void Stop( MonoBehaviour _owner, string _methodName, IEnumerator _routine )
		{
			foreach ( Coroutine co in s_running )
			{
				if ( co.m_owner == (object)_owner && ( ( _methodName != null && co.m_methodName == _methodName ) || ( _routine != null && co.m_routine == _routine ) ) )
				{
					co.m_done = true;
				}
			}
		}

		internal static void Stop( MonoBehaviour _owner, Coroutine _co )
		{
			if ( _co != null && _co.m_owner == (object)_owner )
			{
				_co.m_done = true;
			}
		}

		internal static void StopAll( MonoBehaviour _owner )
		{
			foreach ( Coroutine co in s_running )
			{
				if ( co.m_owner == (object)_owner )
				{
					co.m_done = true;
				}
			}
		}

		static void Advance( Coroutine _co )
		{
			while ( !_co.m_done )
			{
				if ( _co.m_owner.m_destroyed )
				{
					_co.m_done = true;
					return;
				}
				IEnumerator top = _co.m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch ( Exception e )
				{
					Messages.LogException( e );
					_co.m_done = true;
					return;
				}
				if ( !more )
				{
					_co.m_stack.Pop();
					if ( _co.m_stack.Count == 0 )
					{
						_co.m_done = true;
						return;
					}
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if ( nested != null )
				{
					_co.m_stack.Push( nested );
					continue;
				}
				_co.m_waitOn = current;
				_co.m_yieldFrame = Time.frameCount;
				WaitForSeconds wait = current as WaitForSeconds;
				if ( wait != null )
				{
					_co.m_resumeTime = Time.s_time + wait.m_seconds;
				}
				return;
			}
		}

		static bool Ready( Coroutine _co, Phase _phase )
		{
			object w = _co.m_waitOn;
			if ( w is WaitForFixedUpdate )
			{
				return _phase == Phase.Fixed;
			}
			if ( w is WaitForEndOfFrame )
			{
				return _phase == Phase.EndOfFrame;
			}
			if ( _phase != Phase.Frame )
			{
				return false;
			}
			if ( w is WaitForSeconds )
			{
				return Time.s_time + 1e-9 >= _co.m_resumeTime;
			}
			if ( w is Coroutine )
			{
				return ( (Coroutine)w ).m_done;
			}
			if ( w is AsyncOperation )
			{
				return ( (AsyncOperation)w ).isDone;
			}
			return Time.frameCount > _co.m_yieldFrame;
		}

		static void Resume( Phase _phase )
		{
			foreach ( Coroutine co in s_running.ToArray() )
			{
				if ( co.m_done )
				{
					continue;
				}
				if ( co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy )
				{
					co.m_done = true;
					continue;
				}
				if ( Ready( co, _phase ) )
				{
					Advance( co );
				}
			}
			s_running.RemoveAll( co => co.m_done );
		}

		internal static void ResumeFixed()
		{
			Resume( Phase.Fixed );
		}

		internal static void ResumeFrame()
		{
			Resume( Phase.Frame );
		}

		internal static void ResumeEndOfFrame()
		{
			Resume( Phase.EndOfFrame );
		}
	}
}
