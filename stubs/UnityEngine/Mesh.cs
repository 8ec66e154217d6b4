// Stand-in for the game engine's Mesh (UnityEngine): holds its vertex arrays, triangles and bounds,
// checks array sizes as the engine does (logging the engine's error and ignoring the array); nothing
// is uploaded or drawn.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector4[] m_tangents = new Vector4[0];
		Vector2[] m_uv = new Vector2[0];
		Vector2[] m_uv1 = new Vector2[0];
		Vector2[] m_uv2 = new Vector2[0];
		Color[] m_colors = new Color[0];
		int[] m_triangles = new int[0];
		Bounds m_bounds;
		// The mesh filter this mesh is the instance of (MeshFilter.mesh copies a mesh once).
		internal MeshFilter m_owner;

		public Mesh()
		{
		}

		internal Mesh( Mesh _source )
		{
			name = _source.name;
			m_vertices = (Vector3[])_source.m_vertices.Clone();
			m_normals = (Vector3[])_source.m_normals.Clone();
			m_tangents = (Vector4[])_source.m_tangents.Clone();
			m_uv = (Vector2[])_source.m_uv.Clone();
			m_uv1 = (Vector2[])_source.m_uv1.Clone();
			m_uv2 = (Vector2[])_source.m_uv2.Clone();
			m_colors = (Color[])_source.m_colors.Clone();
			m_triangles = (int[])_source.m_triangles.Clone();
			m_bounds = _source.m_bounds;
		}

		public int vertexCount
		{
			get { return m_vertices.Length; }
		}

		public int subMeshCount
		{
			get { return 1; }
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set
			{
				Vector3[] v = value ?? new Vector3[0];
				if ( MaxIndex() >= v.Length )
				{
					Debug.LogError( "Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array." );
					return;
				}
				m_vertices = (Vector3[])v.Clone();
				Fit( ref m_normals );
				Fit( ref m_tangents );
				Fit( ref m_uv );
				Fit( ref m_uv1 );
				Fit( ref m_uv2 );
				Fit( ref m_colors );
			}
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_normals.Clone(); }
			set { SetChannel( ref m_normals, value, "normals" ); }
		}

		public Vector4[] tangents
		{
			get { return (Vector4[])m_tangents.Clone(); }
			set { SetChannel( ref m_tangents, value, "tangents" ); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_uv.Clone(); }
			set { SetChannel( ref m_uv, value, "uv" ); }
		}

		public Vector2[] uv1
		{
			get { return (Vector2[])m_uv1.Clone(); }
			set { SetChannel( ref m_uv1, value, "uv1" ); }
		}

		public Vector2[] uv2
		{
			get { return (Vector2[])m_uv2.Clone(); }
			set { SetChannel( ref m_uv2, value, "uv2" ); }
		}

		public Color[] colors
		{
			get { return (Color[])m_colors.Clone(); }
			set { SetChannel( ref m_colors, value, "colors" ); }
		}

		public Color32[] colors32
		{
			get { return Array.ConvertAll( m_colors, c => (Color32)c ); }
			set { SetChannel( ref m_colors, value == null ? null : Array.ConvertAll( value, c => (Color)c ), "colors32" ); }
		}

		// Setting the triangles recalculates the bounds, as the engine does.
		public int[] triangles
		{
			get { return (int[])m_triangles.Clone(); }
			set
			{
				int[] t = value ?? new int[0];
				if ( t.Length % 3 != 0 )
				{
					Debug.LogError( "Failed setting triangles. The number of supplied triangle indices must be a multiple of 3." );
					return;
				}
				foreach ( int index in t )
				{
					if ( index < 0 || index >= m_vertices.Length )
					{
						Debug.LogError( "Failed setting triangles. Some indices are referencing out of bounds vertices." );
						return;
					}
				}
				m_triangles = (int[])t.Clone();
				RecalculateBounds();
			}
		}

		public Bounds bounds
		{
			get { return m_bounds; }
			set { m_bounds = value; }
		}

		/// <summary>
		/// The submesh index is ignored here and in SetTriangles, and subMeshCount is always 1, so
		/// every submesh reads and writes the single triangle list; Unity keeps one list per
		/// submesh and logs an error for an index past subMeshCount.
		/// </summary>
		public int[] GetTriangles( int _submesh )
		{
			return triangles;
		}

		public void SetTriangles( int[] _triangles, int _submesh )
		{
			triangles = _triangles;
		}

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_normals = new Vector3[0];
			m_tangents = new Vector4[0];
			m_uv = new Vector2[0];
			m_uv1 = new Vector2[0];
			m_uv2 = new Vector2[0];
			m_colors = new Color[0];
			m_triangles = new int[0];
			m_bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if ( m_vertices.Length == 0 )
			{
				m_bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds( m_vertices[0], Vector3.zero );
			foreach ( Vector3 v in m_vertices )
			{
				b.Encapsulate( v );
			}
			m_bounds = b;
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_vertices.Length];
			for ( int i = 0; i + 2 < m_triangles.Length; i += 3 )
			{
				int a = m_triangles[i];
				int b = m_triangles[i + 1];
				int c = m_triangles[i + 2];
				Vector3 face = Vector3.Cross( m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a] );
				n[a] += face;
				n[b] += face;
				n[c] += face;
			}
			for ( int i = 0; i < n.Length; ++i )
			{
				n[i] = n[i].normalized;
			}
			m_normals = n;
		}

		public void MarkDynamic()
		{
		}

		/// <summary>
		/// Does nothing here; in Unity it may reorder the vertices and triangles, so data read back
		/// afterwards can come in another order there.
		/// </summary>
		public void Optimize()
		{
		}

		int MaxIndex()
		{
			int max = -1;
			foreach ( int index in m_triangles )
			{
				max = Math.Max( max, index );
			}
			return max;
		}

		// A channel follows the vertex count when it changes, as the engine resizes its vertex data.
		void Fit<T>( ref T[] _channel )
		{
			if ( _channel.Length != 0 && _channel.Length != m_vertices.Length )
			{
				Array.Resize( ref _channel, m_vertices.Length );
			}
		}

		void SetChannel<T>( ref T[] _channel, T[] _value, string _name )
		{
			if ( _value == null || _value.Length == 0 )
			{
				_channel = new T[0];
				return;
			}
			if ( _value.Length != m_vertices.Length )
			{
				Debug.LogError( "Mesh." + _name + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array." );
				return;
			}
			_channel = (T[])_value.Clone();
		}
	}
}
