// Stand-in for the game engine's Shader (UnityEngine): shaders found by name (one per name, as
// there are no shader sources here), and the global shader values, held by name.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, Color> s_globalColors = new Dictionary<string, Color>();
		static readonly Dictionary<string, Vector4> s_globalVectors = new Dictionary<string, Vector4>();
		static readonly Dictionary<string, float> s_globalFloats = new Dictionary<string, float>();
		static readonly Dictionary<string, Texture> s_globalTextures = new Dictionary<string, Texture>();
		static readonly Dictionary<string, Matrix4x4> s_globalMatrices = new Dictionary<string, Matrix4x4>();

		// The property names the shader declares (Material.HasProperty answers them too).
		internal readonly HashSet<string> m_properties = new HashSet<string>();

		internal Shader()
		{
		}

		internal static void Reset()
		{
			s_shaders.Clear();
			s_globalColors.Clear();
			s_globalVectors.Clear();
			s_globalFloats.Clear();
			s_globalTextures.Clear();
			s_globalMatrices.Clear();
			globalMaximumLOD = int.MaxValue;
		}

		/// <summary>
		/// Any non-empty name gives a shader, made on first use and kept, unlike the engine, which
		/// returns null for a shader it does not have.
		/// </summary>
		public static Shader Find( string _name )
		{
			if ( string.IsNullOrEmpty( _name ) )
			{
				return null;
			}
			Shader shader;
			if ( !s_shaders.TryGetValue( _name, out shader ) || shader == null )
			{
				shader = new Shader();
				shader.name = _name;
				s_shaders[_name] = shader;
			}
			return shader;
		}

		/// <summary>
		/// Always true here, whereas the engine answers from what the graphics hardware can run.
		/// </summary>
		public bool isSupported
		{
			get { return true; }
		}

		public int maximumLOD { get; set; } = int.MaxValue;

		public static int globalMaximumLOD { get; set; } = int.MaxValue;

		/// <summary>
		/// Does nothing here; the engine prepares its shaders ahead of first use.
		/// </summary>
		public static void WarmupAllShaders()
		{
		}

		public static void SetGlobalColor( string _name, Color _value )
		{
			s_globalColors[_name] = _value;
			s_globalVectors.Remove( _name );
		}

		public static Color GetGlobalColor( string _name )
		{
			Color c;
			if ( s_globalColors.TryGetValue( _name, out c ) )
			{
				return c;
			}
			Vector4 v;
			return s_globalVectors.TryGetValue( _name, out v ) ? (Color)v : new Color( 0.0f, 0.0f, 0.0f, 0.0f );
		}

		public static void SetGlobalVector( string _name, Vector4 _value )
		{
			s_globalVectors[_name] = _value;
			s_globalColors.Remove( _name );
		}

		public static Vector4 GetGlobalVector( string _name )
		{
			Vector4 v;
			if ( s_globalVectors.TryGetValue( _name, out v ) )
			{
				return v;
			}
			Color c;
			return s_globalColors.TryGetValue( _name, out c ) ? (Vector4)c : Vector4.zero;
		}

		public static void SetGlobalFloat( string _name, float _value )
		{
			s_globalFloats[_name] = _value;
		}

		public static float GetGlobalFloat( string _name )
		{
			float f;
			return s_globalFloats.TryGetValue( _name, out f ) ? f : 0.0f;
		}

		public static void SetGlobalTexture( string _name, Texture _value )
		{
			s_globalTextures[_name] = _value;
		}

		public static Texture GetGlobalTexture( string _name )
		{
			Texture t;
			return s_globalTextures.TryGetValue( _name, out t ) ? t : null;
		}

		public static void SetGlobalMatrix( string _name, Matrix4x4 _value )
		{
			s_globalMatrices[_name] = _value;
		}
	}
}
