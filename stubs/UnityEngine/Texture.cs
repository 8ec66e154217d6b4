// Stand-in for the game engine's textures (UnityEngine): Texture, Texture2D (holds its pixels, read
// with clamp or repeat wrapping and bilinear filtering), RenderTexture, and their enums.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}

	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public virtual int width
		{
			get { return m_width; }
			set { m_width = value; }
		}

		public virtual int height
		{
			get { return m_height; }
			set { m_height = value; }
		}

		public TextureWrapMode wrapMode { get; set; }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		public int anisoLevel { get; set; } = 1;

		public float mipMapBias { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		Color[] m_pixels;
		/// <summary>
		/// The format is only recorded: pixels are kept at full Color precision whatever it is, so
		/// nothing is quantized and RGB24 or Alpha8 textures keep the channels the engine would
		/// drop.
		/// </summary>
		TextureFormat m_format;
		bool m_mipmap;

		internal Texture2D() : this( 0, 0, TextureFormat.ARGB32, false )
		{
		}

		public Texture2D( int _width, int _height ) : this( _width, _height, TextureFormat.ARGB32, true )
		{
		}

		public Texture2D( int _width, int _height, TextureFormat _format, bool _mipmap )
		{
			m_width = Math.Max( 0, _width );
			m_height = Math.Max( 0, _height );
			m_format = _format;
			m_mipmap = _mipmap;
			m_pixels = new Color[m_width * m_height];
		}

		public TextureFormat format
		{
			get { return m_format; }
		}

		public int mipmapCount
		{
			get { return m_mipmap ? 1 + (int)Math.Floor( Math.Log( Math.Max( 1, Math.Max( m_width, m_height ) ), 2 ) ) : 1; }
		}

		public override int width
		{
			get { return m_width; }
			set { throw new Exception( "not implemented: can't set the width of a Texture2D; use Resize" ); }
		}

		public override int height
		{
			get { return m_height; }
			set { throw new Exception( "not implemented: can't set the height of a Texture2D; use Resize" ); }
		}

		Color[] Pixels
		{
			get
			{
				if ( m_pixels == null || m_pixels.Length != m_width * m_height )
				{
					Array.Resize( ref m_pixels, m_width * m_height );
				}
				return m_pixels;
			}
		}

		int Wrap( int _i, int _size )
		{
			if ( wrapMode == TextureWrapMode.Clamp )
			{
				return Math.Min( Math.Max( _i, 0 ), _size - 1 );
			}
			int m = _i % _size;
			return m < 0 ? m + _size : m;
		}

		public Color GetPixel( int _x, int _y )
		{
			if ( m_width == 0 || m_height == 0 )
			{
				return new Color( 0.0f, 0.0f, 0.0f, 0.0f );
			}
			return Pixels[Wrap( _y, m_height ) * m_width + Wrap( _x, m_width )];
		}

		// Texel centres are at (i + 0.5) / size, as the engine samples.
		public Color GetPixelBilinear( float _u, float _v )
		{
			if ( m_width == 0 || m_height == 0 )
			{
				return new Color( 0.0f, 0.0f, 0.0f, 0.0f );
			}
			float x = _u * m_width - 0.5f;
			float y = _v * m_height - 0.5f;
			int x0 = (int)Math.Floor( x );
			int y0 = (int)Math.Floor( y );
			float fx = x - x0;
			float fy = y - y0;
			Color bottom = Color.Lerp( GetPixel( x0, y0 ), GetPixel( x0 + 1, y0 ), fx );
			Color top = Color.Lerp( GetPixel( x0, y0 + 1 ), GetPixel( x0 + 1, y0 + 1 ), fx );
			return Color.Lerp( bottom, top, fy );
		}

		public void SetPixel( int _x, int _y, Color _color )
		{
			if ( _x >= 0 && _y >= 0 && _x < m_width && _y < m_height )
			{
				Pixels[_y * m_width + _x] = _color;
			}
		}

		public Color[] GetPixels()
		{
			return (Color[])Pixels.Clone();
		}

		public Color[] GetPixels( int _x, int _y, int _blockWidth, int _blockHeight )
		{
			Color[] block = new Color[_blockWidth * _blockHeight];
			for ( int j = 0; j < _blockHeight; ++j )
			{
				for ( int i = 0; i < _blockWidth; ++i )
				{
					block[j * _blockWidth + i] = GetPixel( _x + i, _y + j );
				}
			}
			return block;
		}

		public void SetPixels( Color[] _colors )
		{
			if ( _colors == null || _colors.Length != m_width * m_height )
			{
				Debug.LogError( "SetPixels: the array must hold width * height colours." );
				return;
			}
			m_pixels = (Color[])_colors.Clone();
		}

		public void SetPixels( int _x, int _y, int _blockWidth, int _blockHeight, Color[] _colors )
		{
			if ( _colors == null || _colors.Length != _blockWidth * _blockHeight )
			{
				Debug.LogError( "SetPixels: the array must hold blockWidth * blockHeight colours." );
				return;
			}
			for ( int j = 0; j < _blockHeight; ++j )
			{
				for ( int i = 0; i < _blockWidth; ++i )
				{
					SetPixel( _x + i, _y + j, _colors[j * _blockWidth + i] );
				}
			}
		}

		public Color32[] GetPixels32()
		{
			return Array.ConvertAll( Pixels, c => (Color32)c );
		}

		public void SetPixels32( Color32[] _colors )
		{
			SetPixels( _colors == null ? null : Array.ConvertAll( _colors, c => (Color)c ) );
		}

		/// <summary>
		/// The pixels come back as default Colors (transparent black) after a resize, while the
		/// engine leaves the contents undefined.
		/// </summary>
		public bool Resize( int _width, int _height )
		{
			m_width = Math.Max( 0, _width );
			m_height = Math.Max( 0, _height );
			m_pixels = new Color[m_width * m_height];
			return true;
		}

		// Nothing is uploaded: the pixels are the texture.
		public void Apply()
		{
		}

		public void Apply( bool _updateMipmaps )
		{
		}

		/// <summary>
		/// _makeNoLongerReadable is ignored: the texture stays readable and GetPixels keeps
		/// working, unlike the engine, where reading a texture made unreadable fails.
		/// </summary>
		public void Apply( bool _updateMipmaps, bool _makeNoLongerReadable )
		{
		}

		// An RGBA PNG of the pixels (the top row first: the texture's row 0 is at the bottom).
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using ( ZLibStream z = new ZLibStream( raw, CompressionLevel.Optimal, true ) )
			{
				for ( int y = m_height - 1; y >= 0; --y )
				{
					z.WriteByte( 0 );
					for ( int x = 0; x < m_width; ++x )
					{
						Color32 c = Pixels[y * m_width + x];
						z.WriteByte( c.r );
						z.WriteByte( c.g );
						z.WriteByte( c.b );
						z.WriteByte( c.a );
					}
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write( new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8 );
			byte[] header = new byte[13];
			WriteBigEndian( header, 0, (uint)m_width );
			WriteBigEndian( header, 4, (uint)m_height );
			header[8] = 8;
			header[9] = 6;
			WriteChunk( png, "IHDR", header );
			WriteChunk( png, "IDAT", raw.ToArray() );
			WriteChunk( png, "IEND", new byte[0] );
			return png.ToArray();
		}

		static void WriteBigEndian( byte[] _buffer, int _offset, uint _value )
		{
			_buffer[_offset] = (byte)( _value >> 24 );
			_buffer[_offset + 1] = (byte)( _value >> 16 );
			_buffer[_offset + 2] = (byte)( _value >> 8 );
			_buffer[_offset + 3] = (byte)_value;
		}

		static void WriteChunk( Stream _png, string _type, byte[] _data )
		{
			byte[] length = new byte[4];
			WriteBigEndian( length, 0, (uint)_data.Length );
			_png.Write( length, 0, 4 );
			byte[] body = new byte[4 + _data.Length];
			for ( int i = 0; i < 4; ++i )
			{
				body[i] = (byte)_type[i];
			}
			Array.Copy( _data, 0, body, 4, _data.Length );
			_png.Write( body, 0, body.Length );
			uint crc = 0xffffffff;
			foreach ( byte b in body )
			{
				crc ^= b;
				for ( int k = 0; k < 8; ++k )
				{
					crc = ( crc & 1 ) != 0 ? 0xedb88320 ^ ( crc >> 1 ) : crc >> 1;
				}
			}
			byte[] check = new byte[4];
			WriteBigEndian( check, 0, ~crc );
			_png.Write( check, 0, 4 );
		}

		// Nothing is drawn, so the screen reads back as cleared (transparent black).
		public void ReadPixels( Rect _source, int _destX, int _destY )
		{
			for ( int j = 0; j < (int)_source.height; ++j )
			{
				for ( int i = 0; i < (int)_source.width; ++i )
				{
					SetPixel( _destX + i, _destY + j, new Color( 0.0f, 0.0f, 0.0f, 0.0f ) );
				}
			}
		}
	}

	public sealed class RenderTexture : Texture
	{
		internal RenderTexture()
		{
		}

		public RenderTexture( int _width, int _height, int _depth )
		{
			m_width = _width;
			m_height = _height;
			depth = _depth;
		}

		public RenderTexture( int _width, int _height, int _depth, RenderTextureFormat _format ) : this( _width, _height, _depth )
		{
			format = _format;
		}

		public int depth { get; set; }

		public RenderTextureFormat format { get; set; }

		public static RenderTexture active { get; set; }

		/// <summary>
		/// Always true, as is Create, and Release frees nothing, whereas in the engine a render
		/// texture is not created until Create or first use and stops being created after Release.
		/// </summary>
		public bool IsCreated()
		{
			return true;
		}

		public bool Create()
		{
			return true;
		}

		public void Release()
		{
		}
	}
}
