/*
 * Keeps mesh data in plain arrays and pushes it into a single Unity Mesh only when the mesh is
 * drawn. Each setter stores its array and sets a bit in the dirty mask. DrawRange uploads the
 * flagged arrays and rebuilds the triangle list when the index data or the requested range
 * changes. It then draws at once with whatever material pass is already set.
 */
using UnityEngine;

public class BypassMaterial
{
	public BypassMaterial(Material material)
	{
		m_material = material;
	}
	public Material m_material;
};

public class BypassMeshBase
{
	public uint NumIndices { get { return m_numIndices;	} }

	[System.Diagnostics.Conditional("DEBUG")]
	protected void CheckDraw(uint startIndex, uint indexCount)
	{
		uint numIndices = (uint)m_indices.Length;
		uint numVertices = (uint)m_vertices.Length;
		for (uint iIndex = 0; iIndex != numIndices; ++iIndex)
		{
		}
	}

	protected uint				m_numIndices;
	protected ushort[]			m_indices;
	protected Vector3[]			m_vertices;
	protected Vector3[]			m_normals;
	protected Color[]			m_colours;
	protected ColourRGBA32[]	m_colour32s;
	protected Vector2[]			m_texCoords;
};

public class BypassMesh : BypassMeshBase
{
	private enum Elements : uint
	{
		Indices		= (1 << 0),
		Vertices	= (1 << 1),
		Colours		= (1 << 2),
		Normals		= (1 << 4),
		TexCoords	= (1 << 5)
	}

	public ushort[] triangles
	{
		set
		{
			m_indices = value;
			m_dirty |= Elements.Indices;
			// A null index array counts as zero indices.
			m_numIndices = (uint)(m_indices != null ? m_indices.Length : 0);
		}
	}

	public Vector3[] vertices
	{
		set
		{
			m_vertices = value;
			m_dirty |= Elements.Vertices;
		}
	}

	public Color[] colors
	{
		set
		{
			m_colours = value;
			// Float and byte colours are exclusive: setting one form drops the other, and both
			// mark the same dirty bit.
			m_colour32s = null;
			m_dirty |= Elements.Colours;
		}
	}

	public ColourRGBA32[] colors32
	{
		set
		{
			m_colour32s = value;
			m_colours = null;
			m_dirty |= Elements.Colours;
		}
	}

	public Vector3[] normals
	{
		set
		{
			m_normals = value;
			m_dirty |= Elements.Normals;
		}
	}

	public Vector2[] uv
	{
		set
		{
			m_texCoords = value;
			m_dirty |= Elements.TexCoords;
		}
	}

	public void DrawRange(Matrix4x4 matrix, uint startIndex, uint indexCount)
	{
		// A different range needs a new triangle list even when the index data is unchanged.
		if (m_lastStartIndex != startIndex || m_lastIndexCount != indexCount)
		{
			m_dirty |= Elements.Indices;
			m_lastStartIndex = startIndex;
			m_lastIndexCount = indexCount;
		}
		if (m_dirty != 0)
		{
			if ((m_dirty & Elements.Vertices) != 0)
			{
				if ((m_dirty & Elements.Indices) != 0)
				{
					// The old triangles may reference vertices past a smaller new array, which the
					// engine would reject; they are cleared here and set again below.
					m_mesh.triangles = null;
				}
				m_mesh.vertices = m_vertices;
			}
			if ((m_dirty & Elements.Colours) != 0)
			{
				if (m_colour32s != null)
				{
					int numVertices = m_colour32s.Length;
					// The Color32 buffer is reused across draws and reallocated only when the
					// vertex count changes.
					if (m_tmpColors32 == null || m_tmpColors32.Length != numVertices)
					{
						m_tmpColors32 = new Color32[numVertices];
					}
					for (int v = 0; v != numVertices; ++v)
					{
						m_tmpColors32[v] = m_colour32s[v];
					}
					m_mesh.colors32 = m_tmpColors32;
				}
				else if (m_colours != null)
				{
					m_mesh.colors = m_colours;
				}
				else
				{
					m_mesh.colors = null;
				}
			}
			if ((m_dirty & Elements.Normals) != 0)
			{
				m_mesh.normals = m_normals;
			}
			if ((m_dirty & Elements.TexCoords) != 0)
			{
				m_mesh.uv = m_texCoords;
			}
			if ((m_dirty & Elements.Indices) != 0)
			{
				if (m_indices != null)
				{
					// Unity takes int indices, so the 16-bit ones are widened and copied for just
					// the range. For example, start 30 and count 6 copy indices 30 to 35 into
					// positions 0 to 5.
					int[] tmp = new int[indexCount];
					for (int i = 0; i!= indexCount; ++i)
					{
						tmp[i] = m_indices[startIndex + i];
					}
					m_mesh.triangles = tmp;
				}
				else
				{
					m_mesh.triangles = null;
				}
			}
			m_dirty = 0;
		}

		// DrawMeshNow draws immediately using the pass the caller has set.
		Graphics.DrawMeshNow(m_mesh, matrix);
	}

	private uint				m_lastStartIndex;
	private uint				m_lastIndexCount;
	private Elements			m_dirty;
	private Mesh				m_mesh;
	private Color32[]			m_tmpColors32;

	public BypassMesh()
	{
		m_mesh = new Mesh();
	}
};
