/*
 * Keeps two Unity meshes with the same content and alternates which one is handed out, tracking
 * for each mesh which attributes still need uploading. Attributes named in the constructor's
 * dynamic mask keep their arrays for the object's lifetime; they are edited in place and then
 * flagged with SetDirty. Other attributes go through Lock and Unlock: Lock fetches the array, and
 * Unlock uploads it to both meshes and drops it. Reading Mesh, or casting to Mesh, performs the
 * swap.
 */
using UnityEngine;

public class DynamicMesh
{
	#region Mask enums
	public enum Attributes
	{
		Triangles		= (1 << 0),
		Vertices		= (1 << 1),
		Colours		= (1 << 5),
		UV			= (1 << 6),
		UV1			= (1 << 7)
	}
	#endregion

	#region Constructor
	public DynamicMesh(int _numVertices, int _numTriangles, Attributes _dynamicMask)
	{
		m_oldMesh = new Mesh();
		m_dynamic = _dynamicMask;
		m_newMesh = new Mesh();
		m_numVertices = _numVertices;
		m_numTriangles = _numTriangles;
		if ((m_dynamic & Attributes.Vertices) != 0)
		{
			m_vertices = new Vector3[m_numVertices];
		}
		if ((m_dynamic & Attributes.Colours) != 0)
		{
			m_colours = new Color[m_numVertices];
		}
		if ((m_dynamic & Attributes.UV) != 0)
		{
			m_uvs = new Vector2[m_numVertices];
		}
		if ((m_dynamic & Attributes.UV1) != 0)
		{
			m_uv1 = new Vector2[m_numVertices];
		}
		// Every dynamic attribute starts dirty so the first Mesh read uploads its arrays.
		SetDirty(m_dynamic);
	}
	#endregion

	#region Properties
	public Mesh Mesh
	{
		get
		{
			// After a change, the spare mesh receives the pending data and becomes the one
			// returned. The mesh returned before inherits the same dirty bits, so it is updated on
			// the next swap. With nothing dirty, the same mesh is returned again.
			if (m_oldDirty != 0)
			{
				SyncNew();
				Mesh swap = m_oldMesh;
				m_oldMesh = m_newMesh;
				m_newMesh = swap;
				m_newDirty = m_oldDirty;
				m_oldDirty = 0;
			}
			return m_oldMesh;
		}
	}

	public Bounds Bounds
	{
		// Bounds come from the spare mesh, which RecalculateBounds updates.
		get { return m_newMesh.bounds; }
		set
		{
			m_oldMesh.bounds = value;
			m_newMesh.bounds = value;
		}
	}
	#endregion

	#region Dirty State
	public void SetDirty(Attributes _attributes)
	{
		// Both meshes are flagged, since each must receive the change.
		m_newDirty |= _attributes;
		m_oldDirty |= _attributes;
	}
	#endregion

	#region Data access
	public Vector3[] Vertices
	{
		get { return m_vertices; }
	}

	public Color[] Colours
	{
		get { return m_colours; }
	}

	public Vector2[] UVs
	{
		get { return m_uvs; }
	}

	public Vector2[] UV1
	{
		get { return m_uv1; }
	}

	public void SetDirtyVertices()
	{
		SetDirty(Attributes.Vertices);
	}

	public void SetDirtyColours()
	{
		SetDirty(Attributes.Colours);
	}

	public void SetDirtyUVs()
	{
		SetDirty(Attributes.UV);
	}

	public void SetDirtyUV1()
	{
		SetDirty(Attributes.UV1);
	}

	public Vector3[] LockVertices()
	{
		if (m_vertices == null)
		{
			// Without a held array, the current data is read back from the spare mesh. It is
			// replaced by a zeroed array if its length does not match.
			m_vertices = m_newMesh.vertices;
			if (m_vertices.Length != m_numVertices)
			{
				m_vertices = new Vector3[m_numVertices];
			}
		}
		return m_vertices;
	}

	public Color[] LockColours()
	{
		if (m_colours == null)
		{
			m_colours = m_newMesh.colors;
			if (m_colours.Length != m_numVertices)
			{
				m_colours = new Color[m_numVertices];
			}
		}
		return m_colours;
	}

	public Vector2[] LockUVs()
	{
		if (m_uvs == null)
		{
			m_uvs = m_newMesh.uv;
			if (m_uvs.Length != m_numVertices)
			{
				m_uvs = new Vector2[m_numVertices];
			}
		}
		return m_uvs;
	}

	public void UnlockVertices()
	{
		// Dynamic attributes stay held and are not uploaded here; callers flag them with SetDirty
		// instead.
		if ((m_dynamic & Attributes.Vertices) == 0)
		{
			SetDirty(Attributes.Vertices);
			SyncBoth();
			m_vertices = null;
		}
	}

	public void UnlockColours()
	{
		if ((m_dynamic & Attributes.Colours) == 0)
		{
			SetDirty(Attributes.Colours);
			SyncBoth();
			m_colours = null;
		}
	}

	public void UnlockUVs()
	{
		if ((m_dynamic & Attributes.UV) == 0)
		{
			SetDirty(Attributes.UV);
			SyncBoth();
			m_uvs = null;
		}
	}

	public int[] LockTriangles()
	{
		if (m_triangles == null)
		{
			m_triangles = m_newMesh.triangles;
			if (m_triangles.Length != m_numTriangles * 3)
			{
				m_triangles = new int[m_numTriangles * 3];
			}
		}
		return m_triangles;
	}

	public void UnlockTriangles()
	{
		// Pending vertex data goes to both meshes before the new indices, so the indices are
		// checked against current vertices.
		SyncBoth();
		m_newMesh.triangles = m_triangles;
		m_oldMesh.triangles = m_triangles;
		m_triangles = null;
	}

	public void RecalculateBounds()
	{
		// Only the spare mesh gets the vertices, and its bounds are copied to the other mesh so
		// both report the same bounds.
		SyncNewVertices();
		m_newMesh.RecalculateBounds();
		m_oldMesh.bounds = m_newMesh.bounds;
	}

	private void SyncNewVertices()
	{
		if ((m_newDirty & Attributes.Vertices) != 0)
		{
			m_newMesh.vertices = m_vertices;
			m_newDirty &= ~Attributes.Vertices;
		}
	}

	private void SyncBoth()
	{
		SyncOld();
		SyncNew();
	}

	private void SyncNew()
	{
		if (m_newDirty != 0)
		{
			Sync(m_newMesh, m_newDirty);
			m_newDirty = 0;
		}
	}

	private void SyncOld()
	{
		if (m_oldDirty != 0)
		{
			Sync(m_oldMesh, m_oldDirty);
			m_oldDirty = 0;
		}
	}

	private void Sync(Mesh mesh, Attributes dirty)
	{
		if ((dirty & Attributes.Vertices) != 0)
		{
			mesh.vertices = m_vertices;
		}
		if ((dirty & Attributes.Colours) != 0)
		{
			mesh.colors = m_colours;
		}
		if ((dirty & Attributes.UV) != 0)
		{
			mesh.uv = m_uvs;
		}
		if ((dirty & Attributes.UV1) != 0)
		{
			mesh.uv1 = m_uv1;
		}
	}
	#endregion
	
	#region Lock checking
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void Lock(Attributes _attribute)
	{
		m_locked |= _attribute;
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void Unlock(Attributes _attribute)
	{
		m_locked &= ~_attribute;
		SetDirty(_attribute);
	}
	#endregion

	#region Implicit casts
	public static implicit operator Mesh(DynamicMesh _mesh)
	{
		return _mesh.Mesh;
	}
	#endregion

	#region Private member data
	private int					m_numVertices;
	private int					m_numTriangles;
	private int[]				m_triangles;
	private Vector3[]			m_vertices;
	private Color[]				m_colours;
	private Vector2[]			m_uvs;
	private Vector2[]			m_uv1;
	private Attributes			m_locked;
	private Attributes			m_dynamic;
	private Attributes			m_newDirty;
	private Mesh				m_newMesh;
	private Attributes			m_oldDirty;
	private Mesh				m_oldMesh;
	#endregion
}
