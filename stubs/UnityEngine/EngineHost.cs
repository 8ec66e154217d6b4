// The host's side of the engine stand-in: NOT part of the engine's API. The example program and
// the tests use it to register scenes, prefabs and resources, load the first scene, step frames,
// inject touches, keys and immediate-mode GUI clicks, read the log, and reset everything.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	// Other parts of the stand-in join the frame loop by implementing these partial methods.
	internal static partial class EngineHooks
	{
		static partial void FrameStart();
		static partial void FixedStep();
		static partial void Render();
		static partial void ResetRendering();
		static partial void ResetAudio();
		static partial void ResetPhysics();
		static partial void ResetNetwork();
		static partial void ResetServices();

		internal static void RunFrameStart()
		{
			FrameStart();
		}

		internal static void RunFixedStep()
		{
			FixedStep();
		}

		// After LateUpdate, before OnGUI: where the engine renders the frame.
		internal static void RunRender()
		{
			Render();
		}

		internal static void RunReset()
		{
			ResetRendering();
			ResetAudio();
			ResetPhysics();
			ResetNetwork();
			ResetServices();
		}
	}

	public static class EngineHost
	{
		sealed class AssetScope : IDisposable
		{
			public void Dispose()
			{
				--Engine.s_creatingAssets;
			}
		}

		static int s_nextFingerId;

		public static float FrameTime = 1.0f / 30.0f;
		public static string PersistentDataPath = Path.Combine( Path.GetTempPath(), "racing-game-data" );
		public static string ResourcesPath = Path.Combine( AppContext.BaseDirectory, "Resources" );
		public static NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		// whether the device's graphics run image effects
		public static bool SupportsImageEffects = true;
		public static string[] LayerNames = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "", "GUI", "Popup", "Track", "Vehicle" };
		public static bool QuitRequested;
		// Tests may ask for an exception inside a script to fail them rather than only be logged.
		public static bool ThrowOnException;
		public static readonly List<string> Log = new List<string>();
		public static event Action<LogType, string> OnLog;
		public static event Action<string> OnSceneLoaded;

		internal static void Write( LogType _type, object _message )
		{
			string text = _message == null ? "Null" : _message.ToString();
			if ( _type != LogType.Log )
			{
				text = _type + ": " + text;
			}
			Log.Add( text );
			if ( OnLog != null )
			{
				OnLog( _type, text );
			}
		}

		internal static void RaiseSceneLoaded( string _name )
		{
			if ( OnSceneLoaded != null )
			{
				OnSceneLoaded( _name );
			}
		}

		public static void RegisterScene( string _name, Action _build )
		{
			if ( !Engine.s_sceneBuilders.ContainsKey( _name ) )
			{
				Engine.s_sceneNames.Add( _name );
			}
			Engine.s_sceneBuilders[_name] = _build;
		}

		// The project's script execution order (a setting of the project, not of its scripts)
		public static void SetExecutionOrder( Type _script, int _order )
		{
			Engine.s_executionOrder[_script] = _order;
		}

		public static bool HasScene( string _name )
		{
			return Engine.s_sceneBuilders.ContainsKey( _name );
		}

		public static void RegisterResource( string _path, Object _asset )
		{
			Resources.s_registered[_path] = _asset;
		}

		// While the returned scope is open, new GameObjects are assets (prefabs): outside every
		// scene, with no life cycle, until Instantiate copies them into the scene.
		public static IDisposable CreatingAssets()
		{
			++Engine.s_creatingAssets;
			return new AssetScope();
		}

		public static GameObject NewPrefab( string _path )
		{
			GameObject prefab;
			using ( CreatingAssets() )
			{
				prefab = new GameObject( Path.GetFileName( _path ) );
			}
			RegisterResource( _path, prefab );
			return prefab;
		}

		public static IList<string> LoadedScenes
		{
			get { return Engine.s_loadedScenes.AsReadOnly(); }
		}

		public static List<GameObject> SceneObjects()
		{
			return Engine.SceneObjects();
		}

		// Loads a scene at once, as the first scene of a run.
		public static void LoadScene( string _name )
		{
			Engine.RequestLevel( _name, false );
			Engine.ProcessLevelLoads();
		}

		public static void SetScreen( int _width, int _height )
		{
			Screen.width = _width;
			Screen.height = _height;
		}

		public static void Step()
		{
			Step( FrameTime );
		}

		public static void Step( float _realDeltaTime )
		{
			Time.frameCount++;
			float dt = Time.captureFramerate > 0 ? 1.0f / Time.captureFramerate : _realDeltaTime;
			Time.s_realtime += dt;
			Time.s_frameDeltaTime = Math.Min( dt, Time.maximumDeltaTime );
			Time.s_deltaTime = Time.s_frameDeltaTime * Time.timeScale;
			Time.s_time += Time.s_deltaTime;

			EngineHooks.RunFrameStart();
			Engine.RunPendingStarts();
			while ( Time.fixedDeltaTime > 0.0f && Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-7 )
			{
				Time.s_fixedTime += Time.fixedDeltaTime;
				Time.s_inFixedStep = true;
				try
				{
					Engine.CallOnAll( "FixedUpdate" );
					EngineHooks.RunFixedStep();
					Coroutines.ResumeFixed();
				}
				finally
				{
					Time.s_inFixedStep = false;
				}
				Engine.RunPendingStarts();
			}
			Engine.CallOnAll( "Update" );
			Engine.ProcessInvokes();
			Coroutines.ResumeFrame();
			Engine.CallOnAll( "LateUpdate" );
			EngineHooks.RunRender();
			DrawnGUI.Clear();
			Engine.CallOnAll( "OnGUI" );
			PendingGUIClick = s_pendingGUIText = null;
			Coroutines.ResumeEndOfFrame();
			Engine.ProcessDestroys();
			Engine.ProcessLevelLoads();
			Input.EndFrame();
		}

		// Runs frames for the given game-independent (real) time.
		public static void Run( float _seconds )
		{
			int frames = Math.Max( 1, (int)Math.Round( _seconds / FrameTime ) );
			for ( int i = 0; i < frames && !QuitRequested; ++i )
			{
				Step();
			}
		}

		// Input

		public static void TouchBegin( float _x, float _y )
		{
			Vector2 p = new Vector2( _x, _y );
			Input.s_touches.Add( new Touch { fingerId = s_nextFingerId++, position = p, phase = TouchPhase.Began, tapCount = 1 } );
			Input.s_mousePosition = new Vector3( _x, _y, 0.0f );
		}

		public static void TouchMove( float _x, float _y )
		{
			for ( int i = 0; i < Input.s_touches.Count; ++i )
			{
				Touch t = Input.s_touches[i];
				if ( t.phase != TouchPhase.Ended )
				{
					Vector2 p = new Vector2( _x, _y );
					t.deltaPosition = p - t.position;
					t.position = p;
					t.phase = t.phase == TouchPhase.Began ? TouchPhase.Began : TouchPhase.Moved;
					Input.s_touches[i] = t;
				}
			}
			Input.s_mousePosition = new Vector3( _x, _y, 0.0f );
		}

		public static void TouchEnd()
		{
			for ( int i = 0; i < Input.s_touches.Count; ++i )
			{
				Touch t = Input.s_touches[i];
				t.phase = TouchPhase.Ended;
				Input.s_touches[i] = t;
			}
		}

		public static void PressKey( KeyCode _key )
		{
			Input.s_keysDown.Add( _key );
		}

		// Immediate-mode GUI: the button or toggle showing this label (the Nth of those that show
		// it) answers true in the next OnGUI pass. What the last pass drew is kept for the host.
		public static string PendingGUIClick;
		internal static int s_pendingGUIClickSkip;
		public static readonly List<string> DrawnGUI = new List<string>();

		public static void ClickGUI( string _label )
		{
			ClickGUI( _label, 1 );
		}

		public static void ClickGUI( string _label, int _occurrence )
		{
			PendingGUIClick = _label;
			s_pendingGUIClickSkip = _occurrence - 1;
		}

		// The text field showing this label holds the value instead after the next OnGUI pass.
		internal static string s_pendingGUIText;
		internal static string s_pendingGUITextValue;

		public static void SetGUIText( string _label, string _value )
		{
			s_pendingGUIText = _label;
			s_pendingGUITextValue = _value;
		}

		public static void Reset()
		{
			Engine.Reset();
			Resources.Reset();
			PlayerPrefs.Unload();
			Input.Reset();
			Time.Reset();
			Log.Clear();
			DrawnGUI.Clear();
			PendingGUIClick = s_pendingGUIText = null;
			QuitRequested = false;
			ThrowOnException = false;
			SupportsImageEffects = true;
			s_nextFingerId = 0;
			EngineHooks.RunReset();
		}

		// Writes what must outlive the program (PlayerPrefs) as the engine does on quit.
		public static void Shutdown()
		{
			foreach ( GameObject go in Engine.SceneObjects() )
			{
				Messages.Send( go, "OnApplicationQuit", null );
			}
			PlayerPrefs.Save();
		}

		public static void SendApplicationPause( bool _paused )
		{
			foreach ( GameObject go in Engine.SceneObjects() )
			{
				Messages.Send( go, "OnApplicationPause", _paused );
			}
		}
	}
}
