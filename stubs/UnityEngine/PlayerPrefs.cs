// Stand-in for the game engine's PlayerPrefs (UnityEngine): keys really persist, in a JSON file
// under persistentDataPath, written on Save() and when the host shuts down.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;

		static string FilePath
		{
			get { return Path.Combine( EngineHost.PersistentDataPath, "PlayerPrefs.json" ); }
		}

		internal static void Unload()
		{
			s_values = null;
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if ( s_values == null )
				{
					s_values = new Dictionary<string, object>();
					if ( File.Exists( FilePath ) )
					{
						using ( JsonDocument doc = JsonDocument.Parse( File.ReadAllText( FilePath ) ) )
						{
							foreach ( JsonProperty p in doc.RootElement.EnumerateObject() )
							{
								string type = p.Value.GetProperty( "t" ).GetString();
								JsonElement v = p.Value.GetProperty( "v" );
								s_values[p.Name] = type == "i" ? (object)v.GetInt32() : type == "f" ? (object)v.GetSingle() : v.GetString();
							}
						}
					}
				}
				return s_values;
			}
		}

		public static void Save()
		{
			if ( s_values == null )
			{
				return;
			}
			Directory.CreateDirectory( EngineHost.PersistentDataPath );
			using ( FileStream stream = File.Create( FilePath ) )
			using ( Utf8JsonWriter w = new Utf8JsonWriter( stream, new JsonWriterOptions { Indented = true } ) )
			{
				w.WriteStartObject();
				foreach ( KeyValuePair<string, object> kv in s_values )
				{
					w.WriteStartObject( kv.Key );
					if ( kv.Value is int )
					{
						w.WriteString( "t", "i" );
						w.WriteNumber( "v", (int)kv.Value );
					}
					else if ( kv.Value is float )
					{
						w.WriteString( "t", "f" );
						w.WriteNumber( "v", (float)kv.Value );
					}
					else
					{
						w.WriteString( "t", "s" );
						w.WriteString( "v", (string)kv.Value );
					}
					w.WriteEndObject();
				}
				w.WriteEndObject();
			}
		}

		public static bool HasKey( string _key )
		{
			return Values.ContainsKey( _key );
		}

		public static void DeleteKey( string _key )
		{
			Values.Remove( _key );
		}

		public static void DeleteAll()
		{
			Values.Clear();
		}

		public static void SetInt( string _key, int _value )
		{
			Values[_key] = _value;
		}

		public static void SetFloat( string _key, float _value )
		{
			Values[_key] = _value;
		}

		public static void SetString( string _key, string _value )
		{
			Values[_key] = _value ?? "";
		}

		public static int GetInt( string _key )
		{
			return GetInt( _key, 0 );
		}

		public static int GetInt( string _key, int _default )
		{
			object v;
			return Values.TryGetValue( _key, out v ) && v is int ? (int)v : _default;
		}

		public static float GetFloat( string _key )
		{
			return GetFloat( _key, 0.0f );
		}

		public static float GetFloat( string _key, float _default )
		{
			object v;
			return Values.TryGetValue( _key, out v ) && v is float ? (float)v : _default;
		}

		public static string GetString( string _key )
		{
			return GetString( _key, "" );
		}

		public static string GetString( string _key, string _default )
		{
			object v;
			return Values.TryGetValue( _key, out v ) && v is string ? (string)v : _default;
		}
	}
}
