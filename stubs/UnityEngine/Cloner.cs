// Stand-in for the game engine's object copying (not part of the engine's API): Instantiate
// deep-copies a GameObject hierarchy, copying each component's serialized fields (public or
// [SerializeField], nested [Serializable] data, arrays and lists) and pointing references to
// objects inside the copied hierarchy at their copies, then runs Awake/OnEnable on the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags c_fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Clone( Object _original, Vector3? _position, Quaternion? _rotation )
		{
			if ( _original == null )
			{
				throw new ArgumentException( "The Object you want to instantiate is null." );
			}
			Component comp = _original as Component;
			GameObject source = _original as GameObject ?? ( comp != null ? comp.gameObject : null );
			if ( source == null )
			{
				Object copy = (Object)Activator.CreateInstance( _original.GetType(), true );
				CopyFields( _original, copy, new Dictionary<object, object>() );
				copy.name = _original.name + "(Clone)";
				if ( copy is ScriptableObject )
				{
					Engine.AwakeAsset( copy );
				}
				return copy;
			}

			Dictionary<object, object> map = new Dictionary<object, object>( ReferenceEqualityComparer.Instance );
			Engine.BeginDefer();
			GameObject root;
			try
			{
				root = CloneHierarchy( source, null, map );
				root.name = source.name + "(Clone)";
				foreach ( KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>( map ) )
				{
					if ( kv.Key is Component && !( kv.Key is Transform ) )
					{
						CopyFields( kv.Key, kv.Value, map );
					}
				}
				if ( _position.HasValue )
				{
					root.transform.position = _position.Value;
					root.transform.rotation = _rotation.Value;
				}
				else
				{
					root.transform.localPosition = source.transform.position;
					root.transform.localRotation = source.transform.rotation;
				}
				root.transform.localScale = source.transform.localScale;
			}
			finally
			{
				Engine.EndDefer();
			}
			return comp != null ? (Object)map[comp] : root;
		}

		static GameObject CloneHierarchy( GameObject _source, Transform _parent, Dictionary<object, object> _map )
		{
			GameObject copy = new GameObject( _source.name );
			Map( _map, _source, copy );
			Map( _map, _source.transform, copy.transform );
			copy.tag = _source.tag;
			copy.layer = _source.layer;
			copy.m_activeSelf = _source.m_activeSelf;
			if ( _parent != null )
			{
				copy.transform.SetParent( _parent, false );
			}
			copy.transform.localPosition = _source.transform.localPosition;
			copy.transform.localRotation = _source.transform.localRotation;
			copy.transform.localScale = _source.transform.localScale;
			foreach ( Component c in _source.m_components )
			{
				if ( c is Transform || c.m_destroyed )
				{
					continue;
				}
				Component cc = (Component)Activator.CreateInstance( c.GetType(), true );
				cc.m_gameObject = copy;
				Behaviour b = c as Behaviour;
				if ( b != null )
				{
					( (Behaviour)cc ).m_enabled = b.m_enabled;
				}
				copy.m_components.Add( cc );
				Map( _map, c, cc );
				Engine.OnComponentAdded( cc );
			}
			foreach ( Transform child in _source.transform.m_children )
			{
				CloneHierarchy( child.gameObject, copy.transform, _map );
			}
			return copy;
		}

		static void Map( Dictionary<object, object> _map, object _from, object _to )
		{
			_map[_from] = _to;
		}

		static bool IsEngineType( Type _t )
		{
			return _t.Assembly == typeof( Object ).Assembly;
		}

		internal static bool IsSerialized( FieldInfo _f )
		{
			if ( _f.IsStatic || _f.IsInitOnly || _f.IsLiteral || _f.IsNotSerialized )
			{
				return false;
			}
			if ( typeof( Delegate ).IsAssignableFrom( _f.FieldType ) )
			{
				return false;
			}
			return _f.IsPublic || _f.IsDefined( typeof( SerializeField ), true );
		}

		// What the engine's serialization gives a field that the data leaves out: an empty array,
		// list or string, and a new instance of a [Serializable] class; references to Objects stay
		// null. Applied to data assets and to scripts loaded with a scene or instantiated.
		internal static void FillSerializedDefaults( object _target, int _depth )
		{
			for ( Type t = _target.GetType(); t != null && t != typeof( MonoBehaviour ) && t != typeof( ScriptableObject ) && t != typeof( object ) && t != typeof( ValueType ); t = t.BaseType )
			{
				if ( IsEngineType( t ) )
				{
					return;
				}
				foreach ( FieldInfo f in t.GetFields( c_fields ) )
				{
					if ( !IsSerialized( f ) || f.GetValue( _target ) != null )
					{
						continue;
					}
					Type type = f.FieldType;
					if ( type == typeof( string ) )
					{
						f.SetValue( _target, "" );
					}
					else if ( type.IsArray && type.GetArrayRank() == 1 )
					{
						f.SetValue( _target, Array.CreateInstance( type.GetElementType(), 0 ) );
					}
					else if ( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( List<> ) )
					{
						f.SetValue( _target, Activator.CreateInstance( type ) );
					}
					else if ( _depth < 4 && type.IsClass && !type.IsAbstract && !typeof( Object ).IsAssignableFrom( type ) && type.IsDefined( typeof( SerializableAttribute ), false ) && type.GetConstructor( Type.EmptyTypes ) != null )
					{
						object inner = Activator.CreateInstance( type );
						FillSerializedDefaults( inner, _depth + 1 );
						f.SetValue( _target, inner );
					}
				}
			}
		}

		internal static void CopyFields( object _from, object _to, Dictionary<object, object> _map )
		{
			for ( Type t = _from.GetType(); t != null && t != typeof( MonoBehaviour ) && t != typeof( Behaviour ) && t != typeof( Component ) && t != typeof( Object ) && t != typeof( ScriptableObject ); t = t.BaseType )
			{
				bool engine = IsEngineType( t );
				foreach ( FieldInfo f in t.GetFields( c_fields ) )
				{
					if ( engine ? f.IsLiteral || typeof( Delegate ).IsAssignableFrom( f.FieldType ) : !IsSerialized( f ) )
					{
						continue;
					}
					f.SetValue( _to, CopyValue( f.GetValue( _from ), _map, engine, 0 ) );
				}
			}
		}

		static object CopyValue( object _value, Dictionary<object, object> _map, bool _engine, int _depth )
		{
			if ( _value == null || _depth > 8 )
			{
				return _value;
			}
			if ( _value is Object )
			{
				object mapped;
				return _map.TryGetValue( _value, out mapped ) ? mapped : _value;
			}
			Type type = _value.GetType();
			if ( type.IsPrimitive || type.IsEnum || _value is string || _value is Delegate )
			{
				return _value;
			}
			Array array = _value as Array;
			if ( array != null )
			{
				Array copy = Array.CreateInstance( type.GetElementType(), array.Length );
				for ( int i = 0; i < array.Length; ++i )
				{
					copy.SetValue( CopyValue( array.GetValue( i ), _map, _engine, _depth + 1 ), i );
				}
				return copy;
			}
			if ( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( List<> ) )
			{
				IList list = (IList)Activator.CreateInstance( type );
				foreach ( object item in (IList)_value )
				{
					list.Add( CopyValue( item, _map, _engine, _depth + 1 ) );
				}
				return list;
			}
			if ( _engine && _value is IDictionary )
			{
				IDictionary dict = (IDictionary)Activator.CreateInstance( type );
				foreach ( DictionaryEntry e in (IDictionary)_value )
				{
					dict[e.Key] = e.Value;
				}
				return dict;
			}
			// The same reference is handed back for any class not marked [Serializable], so the
			// clone shares that object with the original. The engine does not serialize fields of
			// such types, so its clone keeps whatever the new script's own field initializers
			// give.
			if ( !type.IsDefined( typeof( SerializableAttribute ), false ) )
			{
				return _value;
			}
			object inner = type.IsValueType ? _value : Activator.CreateInstance( type, true );
			for ( Type t = type; t != null && t != typeof( object ) && t != typeof( ValueType ); t = t.BaseType )
			{
				foreach ( FieldInfo f in t.GetFields( c_fields ) )
				{
					if ( IsSerialized( f ) )
					{
						f.SetValue( inner, CopyValue( f.GetValue( _value ), _map, false, _depth + 1 ) );
					}
				}
			}
			return inner;
		}
	}
}
