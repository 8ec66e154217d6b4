// Stand-in for the game engine's Resources (UnityEngine): an object the host registered under the
// path, else the data asset <ResourcesPath>/<path>.json read into a new instance of the type asked
// for (or of its "$type"): public and [SerializeField] fields, nested data, arrays and lists; a
// string where an Object is expected is the resource path of that Object. Loaded assets are kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();

		internal static void Reset()
		{
			s_registered.Clear();
			s_loaded.Clear();
		}

		public static Object Load( string _path )
		{
			return Load( _path, typeof( Object ) );
		}

		public static T Load<T>( string _path ) where T : Object
		{
			return Load( _path, typeof( T ) ) as T;
		}

		public static Object Load( string _path, Type _type )
		{
			Object found;
			if ( s_registered.TryGetValue( _path, out found ) || s_loaded.TryGetValue( _path, out found ) )
			{
				return _type.IsInstanceOfType( found ) ? found : null;
			}
			string file = Path.Combine( EngineHost.ResourcesPath, _path + ".json" );
			if ( !File.Exists( file ) )
			{
				return null;
			}
			using ( JsonDocument doc = JsonDocument.Parse( File.ReadAllText( file ), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true } ) )
			{
				Type type = _type;
				JsonElement typeName;
				if ( doc.RootElement.TryGetProperty( "$type", out typeName ) )
				{
					type = Engine.FindType( typeName.GetString() );
				}
				if ( type == null || type.IsAbstract || !typeof( Object ).IsAssignableFrom( type ) )
				{
					Debug.LogError( "Resources.Load: no type for " + _path );
					return null;
				}
				Object asset = (Object)Activator.CreateInstance( type, true );
				asset.name = Path.GetFileName( _path );
				s_loaded[_path] = asset;
				Fill( asset, doc.RootElement, _path );
				if ( asset is ScriptableObject )
				{
					Engine.AwakeAsset( asset );
				}
				return _type.IsInstanceOfType( asset ) ? asset : null;
			}
		}

		/// <summary>
		/// No asset is unloaded: everything stays in s_loaded until Reset, and the operation comes
		/// back already done, whereas the engine frees assets that nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { m_isDone = true };
		}

		static void Fill( object _target, JsonElement _json, string _where )
		{
			Type type = _target.GetType();
			foreach ( JsonProperty p in _json.EnumerateObject() )
			{
				if ( p.Name == "$type" )
				{
					continue;
				}
				FieldInfo f = null;
				for ( Type t = type; t != null && f == null; t = t.BaseType )
				{
					f = t.GetField( p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
				}
				if ( f == null || f.IsStatic )
				{
					Debug.LogWarning( "Resources: " + _where + ": " + type.Name + " has no field " + p.Name );
					continue;
				}
				f.SetValue( _target, Read( f.FieldType, p.Value, _where ) );
			}
			Cloner.FillSerializedDefaults( _target, 0 );
		}

		static object Read( Type _type, JsonElement _json, string _where )
		{
			if ( _json.ValueKind == JsonValueKind.Null )
			{
				return _type.IsValueType ? Activator.CreateInstance( _type ) : null;
			}
			if ( typeof( Object ).IsAssignableFrom( _type ) )
			{
				if ( _json.ValueKind == JsonValueKind.String )
				{
					return Load( _json.GetString(), _type );
				}
				Type t = _type;
				JsonElement typeName;
				if ( _json.TryGetProperty( "$type", out typeName ) )
				{
					t = Engine.FindType( typeName.GetString() );
				}
				Object inline = (Object)Activator.CreateInstance( t, true );
				Fill( inline, _json, _where );
				if ( inline is ScriptableObject )
				{
					Engine.AwakeAsset( inline );
				}
				return inline;
			}
			if ( _type == typeof( string ) )
			{
				return _json.ValueKind == JsonValueKind.String ? _json.GetString() : _json.GetRawText();
			}
			if ( _type.IsEnum )
			{
				return _json.ValueKind == JsonValueKind.String ? Enum.Parse( _type, _json.GetString() ) : Enum.ToObject( _type, _json.GetInt64() );
			}
			if ( _type == typeof( bool ) )
			{
				return _json.GetBoolean();
			}
			if ( _type.IsPrimitive || _type == typeof( decimal ) )
			{
				return Convert.ChangeType( _json.GetDouble(), _type );
			}
			if ( _type.IsArray )
			{
				Type element = _type.GetElementType();
				Array array = Array.CreateInstance( element, _json.GetArrayLength() );
				int i = 0;
				foreach ( JsonElement item in _json.EnumerateArray() )
				{
					array.SetValue( Read( element, item, _where ), i++ );
				}
				return array;
			}
			if ( _type.IsGenericType && _type.GetGenericTypeDefinition() == typeof( List<> ) )
			{
				IList list = (IList)Activator.CreateInstance( _type );
				foreach ( JsonElement item in _json.EnumerateArray() )
				{
					list.Add( Read( _type.GetGenericArguments()[0], item, _where ) );
				}
				return list;
			}
			object value = Activator.CreateInstance( _type, true );
			Fill( value, _json, _where );
			return value;
		}
	}
}
