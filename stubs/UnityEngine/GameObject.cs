// Stand-in for the game engine's GameObject (UnityEngine): names, tags, layers, components,
// activation (legacy `active` and SetActiveRecursively), lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_activeCached;
		internal bool m_isAsset;
		internal int m_sceneStamp;
		Transform m_transform;
		string m_tag = "Untagged";

		public GameObject() : this( "New Game Object" )
		{
		}

		public GameObject( string _name ) : this( _name, null )
		{
		}

		public GameObject( string _name, params Type[] _components )
		{
			name = _name;
			m_isAsset = Engine.s_creatingAssets > 0;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add( m_transform );
			Engine.Register( this );
			m_activeCached = !m_isAsset;
			if ( _components != null )
			{
				foreach ( Type t in _components )
				{
					AddComponent( t );
				}
			}
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer { get; set; }

		public string tag
		{
			get { return m_tag; }
			// Unity rejects a tag not defined in its tag list with an error; this stub keeps any
			// string.
			set { m_tag = value; }
		}

		public bool CompareTag( string _tag )
		{
			// A plain string compare: an undefined tag gives false here, where Unity logs an
			// error.
			return m_tag == _tag;
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if ( m_destroyed || m_isAsset )
				{
					return false;
				}
				Transform parent = m_transform.parent;
				return m_activeSelf && ( parent == null || parent.gameObject.activeInHierarchy );
			}
		}

		// The legacy form: reads whether the object is active in the scene, writes SetActive.
		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive( value ); }
		}

		public void SetActive( bool _value )
		{
			if ( m_activeSelf == _value )
			{
				return;
			}
			m_activeSelf = _value;
			Engine.RefreshActive( this );
		}

		public void SetActiveRecursively( bool _value )
		{
			SetActiveNoRefresh( _value );
			Engine.RefreshActive( this );
		}

		void SetActiveNoRefresh( bool _value )
		{
			m_activeSelf = _value;
			foreach ( Transform child in m_transform.m_children.ToArray() )
			{
				child.gameObject.SetActiveNoRefresh( _value );
			}
		}

		public Component AddComponent( Type _type )
		{
			foreach ( RequireComponent req in _type.GetCustomAttributes( typeof( RequireComponent ), true ) )
			{
				foreach ( Type needed in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 } )
				{
					if ( needed != null && GetComponent( needed ) == null )
					{
						AddComponent( needed );
					}
				}
			}
			Component c = (Component)Activator.CreateInstance( _type, true );
			c.m_gameObject = this;
			m_components.Add( c );
			Engine.OnComponentAdded( c );
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent( typeof( T ) );
		}

		public Component AddComponent( string _className )
		{
			return AddComponent( Engine.FindType( _className ) );
		}

		public Component GetComponent( Type _type )
		{
			foreach ( Component c in m_components )
			{
				if ( !c.m_destroyed && _type.IsInstanceOfType( c ) )
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent( string _type )
		{
			Type t = Engine.FindType( _type );
			return t == null ? null : GetComponent( t );
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent( typeof( T ) );
		}

		public Component[] GetComponents( Type _type )
		{
			List<Component> found = new List<Component>();
			foreach ( Component c in m_components )
			{
				if ( !c.m_destroyed && _type.IsInstanceOfType( c ) )
				{
					found.Add( c );
				}
			}
			return found.ToArray();
		}

		public T[] GetComponents<T>()
		{
			return Array.ConvertAll( GetComponents( typeof( T ) ), c => (T)(object)c );
		}

		public Component GetComponentInChildren( Type _type )
		{
			Component[] found = GetComponentsInChildren( _type, false );
			return found.Length > 0 ? found[0] : null;
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren( typeof( T ) );
		}

		public Component[] GetComponentsInChildren( Type _type )
		{
			return GetComponentsInChildren( _type, false );
		}

		public Component[] GetComponentsInChildren( Type _type, bool _includeInactive )
		{
			List<Component> found = new List<Component>();
			CollectInChildren( _type, _includeInactive, found );
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>( false );
		}

		public T[] GetComponentsInChildren<T>( bool _includeInactive )
		{
			return Array.ConvertAll( GetComponentsInChildren( typeof( T ), _includeInactive ), c => (T)(object)c );
		}

		void CollectInChildren( Type _type, bool _includeInactive, List<Component> _found )
		{
			if ( !_includeInactive && !activeInHierarchy && !m_isAsset )
			{
				return;
			}
			if ( !_includeInactive && m_isAsset && !m_activeSelf )
			{
				return;
			}
			foreach ( Component c in m_components )
			{
				if ( !c.m_destroyed && _type.IsInstanceOfType( c ) )
				{
					_found.Add( c );
				}
			}
			foreach ( Transform child in m_transform.m_children )
			{
				child.gameObject.CollectInChildren( _type, _includeInactive, _found );
			}
		}

		public Component GetComponentInParent( Type _type )
		{
			for ( Transform t = m_transform; t != null; t = t.parent )
			{
				Component c = t.gameObject.GetComponent( _type );
				if ( c != null )
				{
					return c;
				}
			}
			return null;
		}

		public void SendMessage( string _methodName )
		{
			SendMessage( _methodName, null, SendMessageOptions.RequireReceiver );
		}

		public void SendMessage( string _methodName, object _value )
		{
			SendMessage( _methodName, _value, SendMessageOptions.RequireReceiver );
		}

		public void SendMessage( string _methodName, SendMessageOptions _options )
		{
			SendMessage( _methodName, null, _options );
		}

		public void SendMessage( string _methodName, object _value, SendMessageOptions _options )
		{
			bool received = Messages.Send( this, _methodName, _value );
			if ( !received && _options == SendMessageOptions.RequireReceiver )
			{
				Debug.LogError( "SendMessage " + _methodName + " has no receiver!" );
			}
		}

		public void SendMessageUpwards( string _methodName )
		{
			SendMessageUpwards( _methodName, null, SendMessageOptions.RequireReceiver );
		}

		public void SendMessageUpwards( string _methodName, object _value )
		{
			SendMessageUpwards( _methodName, _value, SendMessageOptions.RequireReceiver );
		}

		public void SendMessageUpwards( string _methodName, SendMessageOptions _options )
		{
			SendMessageUpwards( _methodName, null, _options );
		}

		public void SendMessageUpwards( string _methodName, object _value, SendMessageOptions _options )
		{
			bool received = false;
			for ( Transform t = m_transform; t != null; t = t.parent )
			{
				received |= Messages.Send( t.gameObject, _methodName, _value );
			}
			if ( !received && _options == SendMessageOptions.RequireReceiver )
			{
				Debug.LogError( "SendMessage " + _methodName + " has no receiver!" );
			}
		}

		public void BroadcastMessage( string _methodName )
		{
			BroadcastMessage( _methodName, null, SendMessageOptions.RequireReceiver );
		}

		public void BroadcastMessage( string _methodName, object _value )
		{
			BroadcastMessage( _methodName, _value, SendMessageOptions.RequireReceiver );
		}

		public void BroadcastMessage( string _methodName, SendMessageOptions _options )
		{
			BroadcastMessage( _methodName, null, _options );
		}

		public void BroadcastMessage( string _methodName, object _value, SendMessageOptions _options )
		{
			bool received = Broadcast( _methodName, _value );
			if ( !received && _options == SendMessageOptions.RequireReceiver )
			{
				Debug.LogError( "BroadcastMessage " + _methodName + " has no receiver!" );
			}
		}

		bool Broadcast( string _methodName, object _value )
		{
			if ( !activeInHierarchy )
			{
				return false;
			}
			bool received = Messages.Send( this, _methodName, _value );
			foreach ( Transform child in m_transform.m_children.ToArray() )
			{
				received |= child.gameObject.Broadcast( _methodName, _value );
			}
			return received;
		}

		public static GameObject Find( string _name )
		{
			if ( _name.Contains( "/" ) )
			{
				string path = _name.TrimStart( '/' );
				string first = path.Split( '/' )[0];
				foreach ( GameObject go in Engine.SceneObjects() )
				{
					if ( go.transform.parent == null && go.name == first && go.activeInHierarchy )
					{
						Transform found = path.Length == first.Length ? go.transform : go.transform.Find( path.Substring( first.Length + 1 ) );
						if ( found != null && found.gameObject.activeInHierarchy )
						{
							return found.gameObject;
						}
					}
				}
				return null;
			}
			foreach ( GameObject go in Engine.SceneObjects() )
			{
				if ( go.name == _name && go.activeInHierarchy )
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject FindWithTag( string _tag )
		{
			return FindGameObjectWithTag( _tag );
		}

		public static GameObject FindGameObjectWithTag( string _tag )
		{
			GameObject[] all = FindGameObjectsWithTag( _tag );
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// Unity throws for a tag that is not defined; this stub returns an empty array, and
		/// FindGameObjectWithTag then gives null.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag( string _tag )
		{
			List<GameObject> found = new List<GameObject>();
			foreach ( GameObject go in Engine.SceneObjects() )
			{
				if ( go.m_tag == _tag && go.activeInHierarchy )
				{
					found.Add( go );
				}
			}
			return found.ToArray();
		}

		// Legacy component shortcuts.
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }
		public NetworkView networkView { get { return GetComponent<NetworkView>(); } }
	}
}
