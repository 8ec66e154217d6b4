// Stand-in for the game engine's Input (UnityEngine): touches, the mouse and keys are injected by
// the host (EngineHost.Touch*, EngineHost.PressKey); a touch begins, is held and ends over frames.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public float deltaTime { get; internal set; }
		public int tapCount { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	public static class Input
	{
		internal static readonly List<Touch> s_touches = new List<Touch>();
		internal static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
		internal static Vector3 s_mousePosition;

		internal static void Reset()
		{
			s_touches.Clear();
			s_keysDown.Clear();
			s_mousePosition = Vector3.zero;
		}

		// After a frame: a begun touch is held, an ended one is gone, pressed keys are released.
		internal static void EndFrame()
		{
			for ( int i = s_touches.Count - 1; i >= 0; --i )
			{
				Touch t = s_touches[i];
				if ( t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled )
				{
					s_touches.RemoveAt( i );
					continue;
				}
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				s_touches[i] = t;
			}
			s_keysDown.Clear();
		}

		public static int touchCount
		{
			get { return s_touches.Count; }
		}

		public static Touch GetTouch( int _index )
		{
			return s_touches[_index];
		}

		public static Touch[] touches
		{
			get { return s_touches.ToArray(); }
		}

		public static bool multiTouchEnabled { get; set; } = true;

		public static Vector3 mousePosition
		{
			get { return s_mousePosition; }
		}

		public static bool GetMouseButton( int _button )
		{
			return _button == 0 && s_touches.Count > 0 && s_touches[0].phase != TouchPhase.Ended;
		}

		public static bool GetMouseButtonDown( int _button )
		{
			return _button == 0 && s_touches.Count > 0 && s_touches[0].phase == TouchPhase.Began;
		}

		public static bool GetMouseButtonUp( int _button )
		{
			return _button == 0 && s_touches.Count > 0 && s_touches[0].phase == TouchPhase.Ended;
		}

		public static bool GetKeyDown( KeyCode _key )
		{
			return s_keysDown.Contains( _key );
		}

		/// <summary>
		/// Unlike Unity, where GetKey stays true while a key is held, this reads the same set as
		/// GetKeyDown, which EndFrame clears, so a key counts only in the frame it was pressed.
		/// </summary>
		public static bool GetKey( KeyCode _key )
		{
			return s_keysDown.Contains( _key );
		}
	}
}
