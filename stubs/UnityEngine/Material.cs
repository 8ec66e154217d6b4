// Stand-in for the game engine's Material (UnityEngine): holds its shader and its colours, vectors,
// floats, textures and texture offsets/scales by property name; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Shader m_shader;
		Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
		Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
		Dictionary<string, float> m_floats = new Dictionary<string, float>();
		Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_scales = new Dictionary<string, Vector2>();
		// The renderer this material is the instance of (Renderer.material copies a material once).
		internal Renderer m_owner;

		internal Material()
		{
		}

		public Material( Shader _shader )
		{
			m_shader = _shader;
			name = _shader == null ? "" : _shader.name;
		}

		public Material( Material _source )
		{
			name = _source.name;
			CopyPropertiesFromMaterial( _source );
			m_shader = _source.m_shader;
		}

		public Shader shader
		{
			get { return m_shader; }
			set { m_shader = value; }
		}

		/// <summary>
		/// Fixed at 2000 whatever the shader; in Unity a material that never set its render queue
		/// reports the queue its shader declares.
		/// </summary>
		public int renderQueue { get; set; } = 2000;

		public Color color
		{
			get { return GetColor( "_Color" ); }
			set { SetColor( "_Color", value ); }
		}

		public Texture mainTexture
		{
			get { return GetTexture( "_MainTex" ); }
			set { SetTexture( "_MainTex", value ); }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset( "_MainTex" ); }
			set { SetTextureOffset( "_MainTex", value ); }
		}

		public Vector2 mainTextureScale
		{
			get { return GetTextureScale( "_MainTex" ); }
			set { SetTextureScale( "_MainTex", value ); }
		}

		// A property the material holds a value for, or that its shader declares.
		public bool HasProperty( string _name )
		{
			// Unity answers from the shader alone, so there a value set under a name the shader
			// does not declare leaves this false, while here it makes it true.
			return m_colors.ContainsKey( _name ) || m_vectors.ContainsKey( _name ) || m_floats.ContainsKey( _name ) || m_textures.ContainsKey( _name ) || ( m_shader != null && m_shader.m_properties.Contains( _name ) );
		}

		public void SetColor( string _name, Color _value )
		{
			m_colors[_name] = _value;
			m_vectors.Remove( _name );
		}

		public Color GetColor( string _name )
		{
			Color c;
			if ( m_colors.TryGetValue( _name, out c ) )
			{
				return c;
			}
			Vector4 v;
			return m_vectors.TryGetValue( _name, out v ) ? (Color)v : new Color( 0.0f, 0.0f, 0.0f, 0.0f );
		}

		public void SetVector( string _name, Vector4 _value )
		{
			m_vectors[_name] = _value;
			m_colors.Remove( _name );
		}

		public Vector4 GetVector( string _name )
		{
			Vector4 v;
			if ( m_vectors.TryGetValue( _name, out v ) )
			{
				return v;
			}
			Color c;
			return m_colors.TryGetValue( _name, out c ) ? (Vector4)c : Vector4.zero;
		}

		public void SetFloat( string _name, float _value )
		{
			m_floats[_name] = _value;
		}

		public float GetFloat( string _name )
		{
			float f;
			return m_floats.TryGetValue( _name, out f ) ? f : 0.0f;
		}

		public void SetTexture( string _name, Texture _value )
		{
			m_textures[_name] = _value;
		}

		public Texture GetTexture( string _name )
		{
			Texture t;
			return m_textures.TryGetValue( _name, out t ) ? t : null;
		}

		public void SetTextureOffset( string _name, Vector2 _offset )
		{
			m_offsets[_name] = _offset;
			if ( !m_textures.ContainsKey( _name ) )
			{
				m_textures[_name] = null;
			}
		}

		public Vector2 GetTextureOffset( string _name )
		{
			Vector2 v;
			return m_offsets.TryGetValue( _name, out v ) ? v : Vector2.zero;
		}

		public void SetTextureScale( string _name, Vector2 _scale )
		{
			m_scales[_name] = _scale;
			if ( !m_textures.ContainsKey( _name ) )
			{
				m_textures[_name] = null;
			}
		}

		public Vector2 GetTextureScale( string _name )
		{
			Vector2 v;
			return m_scales.TryGetValue( _name, out v ) ? v : Vector2.one;
		}

		public void CopyPropertiesFromMaterial( Material _source )
		{
			m_colors = new Dictionary<string, Color>( _source.m_colors );
			m_vectors = new Dictionary<string, Vector4>( _source.m_vectors );
			m_floats = new Dictionary<string, float>( _source.m_floats );
			m_textures = new Dictionary<string, Texture>( _source.m_textures );
			m_offsets = new Dictionary<string, Vector2>( _source.m_offsets );
			m_scales = new Dictionary<string, Vector2>( _source.m_scales );
			renderQueue = _source.renderQueue;
		}

		// Nothing is drawn: the pass is always there to be set.
		public bool SetPass( int _pass )
		{
			return _pass >= 0;
		}

		public int passCount
		{
			// Always 1 here, whatever the shader; in Unity this is the number of passes in the
			// material's shader.
			get { return 1; }
		}
	}
}
