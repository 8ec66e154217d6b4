// Stand-in for the game engine's player loop (not part of the engine's API): the registry of
// scene objects, the life cycle (Awake, OnEnable, Start, Update..., OnDisable, OnDestroy),
// deferred destruction, Invoke timers and scene loading. EngineHost drives it a frame at a time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static int s_creatingAssets;
		static int s_deferDepth;
		static readonly List<Component> s_deferred = new List<Component>();
		static List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_startPending = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly List<InvokeRecord> s_invokes = new List<InvokeRecord>();
		static readonly List<LevelRequest> s_levelRequests = new List<LevelRequest>();
		static readonly Dictionary<string, Type> s_typeCache = new Dictionary<string, Type>();

		internal static readonly List<string> s_sceneNames = new List<string>();
		internal static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
		internal static readonly List<string> s_loadedScenes = new List<string>();
		internal static string s_loadedLevelName = "";
		internal static int s_loadedLevel = -1;

		class InvokeRecord
		{
			public MonoBehaviour m_owner;
			public string m_method;
			public double m_time;
			public float m_repeat;
		}

		class LevelRequest
		{
			public string m_name;
			public bool m_additive;
			public AsyncOperation m_operation;
		}

		internal static void Reset()
		{
			foreach ( GameObject go in s_objects.ToArray() )
			{
				if ( !go.m_destroyed && go.transform.parent == null )
				{
					DestroyNow( go );
				}
			}
			s_objects = new List<GameObject>();
			s_deferDepth = 0;
			s_creatingAssets = 0;
			s_deferred.Clear();
			s_startPending.Clear();
			s_destroyQueue.Clear();
			s_invokes.Clear();
			s_levelRequests.Clear();
			s_sceneNames.Clear();
			s_sceneBuilders.Clear();
			s_executionOrder.Clear();
			s_loadedScenes.Clear();
			s_loadedLevelName = "";
			s_loadedLevel = -1;
			Coroutines.Reset();
		}

		internal static Type FindType( string _name )
		{
			Type found;
			if ( s_typeCache.TryGetValue( _name, out found ) )
			{
				return found;
			}
			foreach ( Assembly asm in AppDomain.CurrentDomain.GetAssemblies() )
			{
				found = asm.GetType( _name ) ?? asm.GetType( "UnityEngine." + _name );
				if ( found != null )
				{
					break;
				}
			}
			s_typeCache[_name] = found;
			return found;
		}

		// Scene objects

		internal static void Register( GameObject _go )
		{
			if ( !_go.m_isAsset )
			{
				s_objects.Add( _go );
			}
		}

		internal static void MarkAsset( GameObject _go )
		{
			_go.m_isAsset = true;
			_go.m_activeCached = false;
			s_objects.Remove( _go );
			foreach ( Transform child in _go.transform.m_children )
			{
				MarkAsset( child.gameObject );
			}
		}

		internal static List<GameObject> SceneObjects()
		{
			List<GameObject> live = new List<GameObject>( s_objects.Count );
			foreach ( GameObject go in s_objects )
			{
				if ( !go.m_destroyed )
				{
					live.Add( go );
				}
			}
			return live;
		}

		// Life cycle

		internal static void BeginDefer()
		{
			++s_deferDepth;
		}

		internal static void EndDefer()
		{
			if ( --s_deferDepth > 0 )
			{
				return;
			}
			while ( s_deferred.Count > 0 )
			{
				Component[] pending = s_deferred.ToArray();
				s_deferred.Clear();
				foreach ( Component c in pending )
				{
					c.m_pending = false;
					if ( c is MonoBehaviour )
					{
						Cloner.FillSerializedDefaults( c, 0 );
					}
				}
				foreach ( Component c in pending )
				{
					if ( !c.m_destroyed && c.gameObject.activeInHierarchy )
					{
						c.gameObject.m_activeCached = true;
						Activate( c );
					}
				}
			}
		}

		internal static void OnComponentAdded( Component _c )
		{
			GameObject go = _c.gameObject;
			if ( go.m_isAsset )
			{
				return;
			}
			if ( s_deferDepth > 0 )
			{
				_c.m_pending = true;
				s_deferred.Add( _c );
				return;
			}
			if ( go.activeInHierarchy )
			{
				Activate( _c );
			}
		}

		static void Activate( Component _c )
		{
			if ( _c.m_destroyed )
			{
				return;
			}
			if ( !_c.m_awoken )
			{
				_c.m_awoken = true;
				if ( _c is MonoBehaviour )
				{
					Messages.CallLifeCycle( _c, "Awake" );
				}
				else
				{
					_c.OnEngineAwake();
				}
			}
			if ( _c.m_destroyed || !_c.gameObject.activeInHierarchy )
			{
				return;
			}
			Behaviour b = _c as Behaviour;
			if ( b != null && b.m_enabled )
			{
				EnableBehaviour( b );
			}
		}

		static void EnableBehaviour( Behaviour _b )
		{
			if ( _b is MonoBehaviour )
			{
				Messages.CallLifeCycle( _b, "OnEnable" );
				MonoBehaviour mb = (MonoBehaviour)_b;
				if ( !mb.m_started && !mb.m_startPending && !mb.m_destroyed )
				{
					mb.m_startPending = true;
					s_startPending.Add( mb );
				}
			}
			else
			{
				_b.OnEngineEnable();
			}
		}

		static void DisableBehaviour( Behaviour _b )
		{
			if ( _b is MonoBehaviour )
			{
				Messages.CallLifeCycle( _b, "OnDisable" );
			}
			else
			{
				_b.OnEngineDisable();
			}
		}

		internal static void OnEnabledChanged( Behaviour _b )
		{
			if ( _b.m_pending || !_b.m_awoken || _b.gameObject == null || !_b.gameObject.activeInHierarchy )
			{
				return;
			}
			if ( _b.m_enabled )
			{
				EnableBehaviour( _b );
			}
			else
			{
				DisableBehaviour( _b );
			}
		}

		internal static void RefreshActive( GameObject _go )
		{
			if ( _go.m_isAsset || _go.m_destroyed )
			{
				return;
			}
			bool now = _go.activeInHierarchy;
			if ( now != _go.m_activeCached )
			{
				_go.m_activeCached = now;
				foreach ( Component c in _go.m_components.ToArray() )
				{
					if ( c.m_pending || c.m_destroyed )
					{
						continue;
					}
					if ( now )
					{
						Activate( c );
					}
					else
					{
						Behaviour b = c as Behaviour;
						if ( b != null && b.m_enabled && b.m_awoken )
						{
							DisableBehaviour( b );
						}
						if ( c is MonoBehaviour )
						{
							Coroutines.StopAll( (MonoBehaviour)c );
						}
					}
				}
			}
			foreach ( Transform child in _go.transform.m_children.ToArray() )
			{
				RefreshActive( child.gameObject );
			}
		}

		internal static void AwakeAsset( Object _asset )
		{
			Messages.CallLifeCycle( _asset, "Awake" );
			Messages.CallLifeCycle( _asset, "OnEnable" );
		}

		internal static void RunPendingStarts()
		{
			while ( s_startPending.Count > 0 )
			{
				MonoBehaviour[] pending = s_startPending.ToArray();
				s_startPending.Clear();
				foreach ( MonoBehaviour mb in pending )
				{
					mb.m_startPending = false;
					if ( mb.m_destroyed || mb.m_started || !mb.m_enabled || !mb.gameObject.activeInHierarchy )
					{
						continue;
					}
					mb.m_started = true;
					Messages.CallStart( mb );
				}
			}
		}

		// The project's script execution order: scripts with a lower number run their per-frame
		// messages first; the rest keep the order they were created in.
		internal static readonly Dictionary<Type, int> s_executionOrder = new Dictionary<Type, int>();

		static int ExecutionOrder( MonoBehaviour _mb )
		{
			int order;
			return s_executionOrder.TryGetValue( _mb.GetType(), out order ) ? order : 0;
		}

		// Calls a per-frame message on every started, enabled behaviour of an active object.
		internal static void CallOnAll( string _message )
		{
			List<MonoBehaviour> targets = new List<MonoBehaviour>();
			foreach ( GameObject go in SceneObjects() )
			{
				foreach ( Component c in go.m_components )
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if ( mb != null )
					{
						targets.Add( mb );
					}
				}
			}
			if ( s_executionOrder.Count > 0 )
			{
				targets = targets.OrderBy( ExecutionOrder ).ToList();
			}
			foreach ( MonoBehaviour mb in targets )
			{
				if ( mb.m_started && mb.m_enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy )
				{
					// For OnGUI this calls each script once a frame, unlike Unity, which calls it
					// at least twice (layout, then repaint) and once more for each input event.
					Messages.CallLifeCycle( mb, _message );
				}
			}
		}

		// Destruction

		internal static void ScheduleDestroy( Object _obj, float _delay )
		{
			s_destroyQueue.Add( new KeyValuePair<Object, double>( _obj, Time.s_time + _delay ) );
		}

		/// <summary>
		/// Destroys that fall due run at the end of the host's frame, after LateUpdate, the render
		/// pass and OnGUI, unlike Unity, where destruction waits for the Update loop but is always
		/// done before rendering.
		/// </summary>
		internal static void ProcessDestroys()
		{
			for ( int i = 0; i < s_destroyQueue.Count; )
			{
				KeyValuePair<Object, double> entry = s_destroyQueue[i];
				if ( entry.Value <= Time.s_time + 1e-9 )
				{
					s_destroyQueue.RemoveAt( i );
					if ( !entry.Key.m_destroyed )
					{
						DestroyNow( entry.Key );
					}
				}
				else
				{
					++i;
				}
			}
			s_objects.RemoveAll( go => go.m_destroyed );
		}

		internal static void DestroyNow( Object _obj )
		{
			if ( _obj.m_destroyed )
			{
				return;
			}
			GameObject go = _obj as GameObject;
			if ( go != null )
			{
				DestroyGameObject( go );
				if ( go.transform.parent != null )
				{
					go.transform.parent.m_children.Remove( go.transform );
				}
				return;
			}
			Component c = _obj as Component;
			if ( c != null )
			{
				if ( c is Transform )
				{
					Debug.LogError( "Destroying the transform component is not permitted. Destroy the GameObject instead." );
					return;
				}
				DestroyComponent( c, c.gameObject.activeInHierarchy );
				c.gameObject.m_components.Remove( c );
				return;
			}
			if ( _obj is ScriptableObject )
			{
				Messages.CallLifeCycle( _obj, "OnDisable" );
				Messages.CallLifeCycle( _obj, "OnDestroy" );
			}
			_obj.m_destroyed = true;
		}

		static void DestroyGameObject( GameObject _go )
		{
			bool wasActive = _go.activeInHierarchy;
			foreach ( Component c in _go.m_components.ToArray() )
			{
				DestroyComponent( c, wasActive );
			}
			foreach ( Transform child in _go.transform.m_children.ToArray() )
			{
				DestroyGameObject( child.gameObject );
			}
			_go.m_destroyed = true;
		}

		static void DestroyComponent( Component _c, bool _wasActive )
		{
			if ( _c.m_destroyed )
			{
				return;
			}
			Behaviour b = _c as Behaviour;
			if ( b != null && b.m_enabled && b.m_awoken && !b.m_pending && _wasActive )
			{
				DisableBehaviour( b );
			}
			if ( _c.m_awoken )
			{
				if ( _c is MonoBehaviour )
				{
					Messages.CallLifeCycle( _c, "OnDestroy" );
				}
				else
				{
					_c.OnEngineDestroy();
				}
			}
			MonoBehaviour mb = _c as MonoBehaviour;
			if ( mb != null )
			{
				Coroutines.StopAll( mb );
				CancelInvoke( mb, null );
			}
			_c.m_destroyed = true;
		}

		// Invoke

		internal static void AddInvoke( MonoBehaviour _owner, string _method, float _time, float _repeat )
		{
			s_invokes.Add( new InvokeRecord { m_owner = _owner, m_method = _method, m_time = Time.s_time + Math.Max( 0.0f, _time ), m_repeat = _repeat } );
		}

		internal static void CancelInvoke( MonoBehaviour _owner, string _method )
		{
			s_invokes.RemoveAll( r => r.m_owner == (object)_owner && ( _method == null || r.m_method == _method ) );
		}

		internal static bool IsInvoking( MonoBehaviour _owner, string _method )
		{
			return s_invokes.Exists( r => r.m_owner == (object)_owner && ( _method == null || r.m_method == _method ) );
		}

		internal static void ProcessInvokes()
		{
			foreach ( InvokeRecord r in s_invokes.ToArray() )
			{
				if ( !s_invokes.Contains( r ) || r.m_time > Time.s_time + 1e-9 )
				{
					continue;
				}
				if ( r.m_owner.m_destroyed )
				{
					s_invokes.Remove( r );
					continue;
				}
				if ( r.m_repeat > 0.0f )
				{
					r.m_time += r.m_repeat;
				}
				else
				{
					s_invokes.Remove( r );
				}
				if ( !Messages.Send( r.m_owner, r.m_method ) )
				{
					Debug.LogError( "Trying to Invoke method: " + r.m_owner.GetType().Name + "." + r.m_method + " couldn't be called." );
				}
			}
		}

		// Scenes

		internal static AsyncOperation RequestLevel( string _name, bool _additive )
		{
			AsyncOperation op = new AsyncOperation();
			if ( !s_sceneBuilders.ContainsKey( _name ) )
			{
				Debug.LogError( "Level '" + _name + "' (-1) couldn't be loaded because it has not been added to the build settings." );
				return op;
			}
			s_levelRequests.Add( new LevelRequest { m_name = _name, m_additive = _additive, m_operation = op } );
			return op;
		}

		/// <summary>
		/// Every queued load, async or not, completes at the end of the frame that asked for it,
		/// unlike Unity, where an async load goes on over later frames.
		/// </summary>
		internal static void ProcessLevelLoads()
		{
			while ( s_levelRequests.Count > 0 )
			{
				LevelRequest request = s_levelRequests[0];
				s_levelRequests.RemoveAt( 0 );
				LoadNow( request.m_name, request.m_additive );
				request.m_operation.m_isDone = true;
			}
		}

		internal static void LoadNow( string _name, bool _additive )
		{
			if ( !_additive )
			{
				foreach ( GameObject go in SceneObjects() )
				{
					if ( go.transform.parent == null && !go.m_dontDestroyOnLoad && !go.m_destroyed )
					{
						DestroyNow( go );
					}
				}
				s_objects.RemoveAll( go => go.m_destroyed );
				s_destroyQueue.RemoveAll( e => e.Key.m_destroyed );
				s_loadedScenes.Clear();
				s_loadedLevelName = _name;
				s_loadedLevel = s_sceneNames.IndexOf( _name );
				Time.s_levelLoadTime = Time.s_time;
			}
			s_loadedScenes.Add( _name );
			EngineHost.RaiseSceneLoaded( _name );
			BeginDefer();
			try
			{
				s_sceneBuilders[_name]();
			}
			finally
			{
				EndDefer();
			}
			int index = s_sceneNames.IndexOf( _name );
			foreach ( GameObject go in SceneObjects() )
			{
				if ( go.activeInHierarchy )
				{
					Messages.Send( go, "OnLevelWasLoaded", index );
				}
			}
		}
	}
}
