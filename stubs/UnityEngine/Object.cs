// Stand-in for the game engine's Object (UnityEngine): destroyed objects compare equal to null,
// Destroy is deferred to the end of the frame, Instantiate deep-copies with remapped references.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		static int s_nextInstanceID = 1;

		internal readonly int m_instanceID;
		internal bool m_destroyed;
		internal bool m_dontDestroyOnLoad;
		string m_name = "";

		public Object()
		{
			m_instanceID = s_nextInstanceID++;
		}

		public string name
		{
			get { return GetName(); }
			set { SetName( value ); }
		}

		internal virtual string GetName()
		{
			return m_name;
		}

		internal virtual void SetName( string _name )
		{
			m_name = _name ?? "";
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID()
		{
			return m_instanceID;
		}

		public override string ToString()
		{
			// ToString gives the short type name, as in "Cube (GameObject)". The engine writes the
			// full name with its namespace, as in "Cube (UnityEngine.GameObject)".
			return name + " (" + GetType().Name + ")";
		}

		public override int GetHashCode()
		{
			return m_instanceID;
		}

		public override bool Equals( object _other )
		{
			return ReferenceEquals( this, _other ) || ( _other == null && m_destroyed );
		}

		static bool IsNull( Object _obj )
		{
			return ReferenceEquals( _obj, null ) || _obj.m_destroyed;
		}

		public static bool operator ==( Object _a, Object _b )
		{
			bool aNull = IsNull( _a );
			bool bNull = IsNull( _b );
			if ( aNull || bNull )
			{
				return aNull && bNull;
			}
			return ReferenceEquals( _a, _b );
		}

		public static bool operator !=( Object _a, Object _b )
		{
			return !( _a == _b );
		}

		public static implicit operator bool( Object _obj )
		{
			return !IsNull( _obj );
		}

		public static void Destroy( Object _obj )
		{
			Destroy( _obj, 0.0f );
		}

		public static void Destroy( Object _obj, float _delay )
		{
			if ( !IsNull( _obj ) )
			{
				Engine.ScheduleDestroy( _obj, _delay );
			}
		}

		public static void DestroyObject( Object _obj )
		{
			Destroy( _obj, 0.0f );
		}

		public static void DestroyObject( Object _obj, float _delay )
		{
			Destroy( _obj, _delay );
		}

		public static void DestroyImmediate( Object _obj )
		{
			if ( !IsNull( _obj ) )
			{
				Engine.DestroyNow( _obj );
			}
		}

		public static void DontDestroyOnLoad( Object _obj )
		{
			if ( IsNull( _obj ) )
			{
				return;
			}
			GameObject go = _obj as GameObject;
			if ( _obj is Component )
			{
				go = ( (Component)_obj ).gameObject;
			}
			if ( go != null )
			{
				// A child object, or a component on one, marks its hierarchy root to survive a
				// load, and the object itself too. The engine accepts only root objects and
				// components on them, and logs a warning for any other.
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
			}
			_obj.m_dontDestroyOnLoad = true;
		}

		public static Object FindObjectOfType( Type _type )
		{
			Object[] all = FindObjectsOfType( _type );
			return all.Length > 0 ? all[0] : null;
		}

		public static Object[] FindObjectsOfType( Type _type )
		{
			List<Object> found = new List<Object>();
			foreach ( GameObject go in Engine.SceneObjects() )
			{
				if ( !go.activeInHierarchy )
				{
					continue;
				}
				if ( _type.IsAssignableFrom( typeof( GameObject ) ) && _type != typeof( Object ) )
				{
					found.Add( go );
				}
				foreach ( Component c in go.m_components )
				{
					if ( _type.IsInstanceOfType( c ) && !c.m_destroyed )
					{
						found.Add( c );
					}
				}
			}
			// The array is of the type asked for, so callers may cast it to T[].
			Array typed = Array.CreateInstance( _type.IsValueType ? typeof( Object ) : _type, found.Count );
			for ( int i = 0; i < found.Count; ++i )
			{
				typed.SetValue( found[i], i );
			}
			return (Object[])typed;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType( typeof( T ) );
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Array.ConvertAll( FindObjectsOfType( typeof( T ) ), o => (T)o );
		}

		public static Object Instantiate( Object _original )
		{
			return Cloner.Clone( _original, null, null );
		}

		public static Object Instantiate( Object _original, Vector3 _position, Quaternion _rotation )
		{
			return Cloner.Clone( _original, _position, _rotation );
		}

		public static T Instantiate<T>( T _original ) where T : Object
		{
			return (T)Cloner.Clone( _original, null, null );
		}
	}
}
