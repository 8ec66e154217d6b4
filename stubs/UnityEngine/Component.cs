// Stand-in for the game engine's Component, Behaviour, MonoBehaviour and ScriptableObject
// (UnityEngine): components live on a GameObject; behaviours are enabled or not; MonoBehaviours
// get the life-cycle messages, Invoke and coroutines from the frame loop (Engine.cs).
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;
		internal bool m_pending;

		// Hooks for the engine's own components (cameras, colliders, ...), called where a script
		// would get Awake and OnDestroy.
		internal virtual void OnEngineAwake()
		{
		}

		internal virtual void OnEngineDestroy()
		{
		}

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject == null ? null : m_gameObject.transform; }
		}

		internal override string GetName()
		{
			return m_gameObject == null ? base.GetName() : m_gameObject.name;
		}

		internal override void SetName( string _name )
		{
			if ( m_gameObject != null )
			{
				m_gameObject.name = _name;
			}
			else
			{
				base.SetName( _name );
			}
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public bool CompareTag( string _tag )
		{
			return m_gameObject.CompareTag( _tag );
		}

		public Component GetComponent( Type _type ) { return m_gameObject.GetComponent( _type ); }
		public Component GetComponent( string _type ) { return m_gameObject.GetComponent( _type ); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component[] GetComponents( Type _type ) { return m_gameObject.GetComponents( _type ); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public Component GetComponentInChildren( Type _type ) { return m_gameObject.GetComponentInChildren( _type ); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren( Type _type ) { return m_gameObject.GetComponentsInChildren( _type ); }
		public Component[] GetComponentsInChildren( Type _type, bool _includeInactive ) { return m_gameObject.GetComponentsInChildren( _type, _includeInactive ); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>( bool _includeInactive ) { return m_gameObject.GetComponentsInChildren<T>( _includeInactive ); }

		public void SendMessage( string _methodName ) { m_gameObject.SendMessage( _methodName ); }
		public void SendMessage( string _methodName, object _value ) { m_gameObject.SendMessage( _methodName, _value ); }
		public void SendMessage( string _methodName, SendMessageOptions _options ) { m_gameObject.SendMessage( _methodName, _options ); }
		public void SendMessage( string _methodName, object _value, SendMessageOptions _options ) { m_gameObject.SendMessage( _methodName, _value, _options ); }
		public void SendMessageUpwards( string _methodName ) { m_gameObject.SendMessageUpwards( _methodName ); }
		public void SendMessageUpwards( string _methodName, object _value ) { m_gameObject.SendMessageUpwards( _methodName, _value ); }
		public void SendMessageUpwards( string _methodName, SendMessageOptions _options ) { m_gameObject.SendMessageUpwards( _methodName, _options ); }
		public void SendMessageUpwards( string _methodName, object _value, SendMessageOptions _options ) { m_gameObject.SendMessageUpwards( _methodName, _value, _options ); }
		public void BroadcastMessage( string _methodName ) { m_gameObject.BroadcastMessage( _methodName ); }
		public void BroadcastMessage( string _methodName, object _value ) { m_gameObject.BroadcastMessage( _methodName, _value ); }
		public void BroadcastMessage( string _methodName, SendMessageOptions _options ) { m_gameObject.BroadcastMessage( _methodName, _options ); }
		public void BroadcastMessage( string _methodName, object _value, SendMessageOptions _options ) { m_gameObject.BroadcastMessage( _methodName, _value, _options ); }

		// Legacy component shortcuts.
		public Renderer renderer { get { return m_gameObject.renderer; } }
		public Rigidbody rigidbody { get { return m_gameObject.rigidbody; } }
		public Camera camera { get { return m_gameObject.camera; } }
		public AudioSource audio { get { return m_gameObject.audio; } }
		public Animation animation { get { return m_gameObject.animation; } }
		public Collider collider { get { return m_gameObject.collider; } }
		public Light light { get { return m_gameObject.light; } }
		public ParticleSystem particleSystem { get { return m_gameObject.particleSystem; } }
		public ParticleEmitter particleEmitter { get { return m_gameObject.particleEmitter; } }
		public NetworkView networkView { get { return m_gameObject.networkView; } }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		internal virtual void OnEngineEnable()
		{
		}

		internal virtual void OnEngineDisable()
		{
		}

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if ( m_enabled != value )
				{
					m_enabled = value;
					Engine.OnEnabledChanged( this );
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;
		internal bool m_startPending;

		public bool useGUILayout { get; set; } = true;

		public static void print( object _message )
		{
			Debug.Log( _message );
		}

		public void Invoke( string _methodName, float _time )
		{
			Engine.AddInvoke( this, _methodName, _time, -1.0f );
		}

		public void InvokeRepeating( string _methodName, float _time, float _repeatRate )
		{
			// A repeat rate of zero or less makes this a one-shot Invoke here (see
			// Engine.ProcessInvokes). Unity throws for a repeat rate that small instead.
			Engine.AddInvoke( this, _methodName, _time, _repeatRate );
		}

		public void CancelInvoke()
		{
			Engine.CancelInvoke( this, null );
		}

		public void CancelInvoke( string _methodName )
		{
			Engine.CancelInvoke( this, _methodName );
		}

		public bool IsInvoking( string _methodName )
		{
			return Engine.IsInvoking( this, _methodName );
		}

		public bool IsInvoking()
		{
			return Engine.IsInvoking( this, null );
		}

		public Coroutine StartCoroutine( IEnumerator _routine )
		{
			return Coroutines.Start( this, _routine, null );
		}

		public Coroutine StartCoroutine( string _methodName )
		{
			return StartCoroutine( _methodName, null );
		}

		public Coroutine StartCoroutine( string _methodName, object _value )
		{
			IEnumerator routine = Messages.InvokeForEnumerator( this, _methodName, _value );
			if ( routine == null )
			{
				Debug.LogError( "Coroutine '" + _methodName + "' couldn't be started!" );
				return null;
			}
			return Coroutines.Start( this, routine, _methodName );
		}

		public Coroutine StartCoroutine_Auto( IEnumerator _routine )
		{
			return StartCoroutine( _routine );
		}

		public void StopCoroutine( string _methodName )
		{
			Coroutines.Stop( this, _methodName, null );
		}

		public void StopCoroutine( IEnumerator _routine )
		{
			Coroutines.Stop( this, null, _routine );
		}

		public void StopCoroutine( Coroutine _routine )
		{
			Coroutines.Stop( this, _routine );
		}

		public void StopAllCoroutines()
		{
			Coroutines.StopAll( this );
		}
	}

	public class ScriptableObject : Object
	{
		public ScriptableObject()
		{
		}

		public static ScriptableObject CreateInstance( Type _type )
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance( _type, true );
			Cloner.FillSerializedDefaults( so, 0 );
			Engine.AwakeAsset( so );
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance( typeof( T ) );
		}

		public static ScriptableObject CreateInstance( string _className )
		{
			// An unknown class name gives a null Type here, so Activator throws. Unity logs a
			// warning and returns null instead.
			return CreateInstance( Engine.FindType( _className ) );
		}
	}
}
