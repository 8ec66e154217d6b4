/*
 * Builds one mesh that holds a fixed number of quads, each with four vertices and two triangles.
 * Each quad's position, texture rectangle and colours are set by its index. Setters only edit the
 * arrays in memory and raise a dirty flag, and LateUpdate uploads whichever arrays changed once
 * per frame. Instances come from Create, which adds the component (running Awake, which takes the
 * mesh) and then sizes the arrays through Initialise.
 */
using System;
using UnityEngine;

[AddComponentMenu("Graphics/Billboard Mesh")]
public class BillboardMesh : MonoBehaviour
{
	#region Public methods
	public static BillboardMesh Create(int _billboardCount)
	{
		GameObject	go		= new GameObject("BillboardMesh");
		BillboardMesh	result	= go.AddComponent<BillboardMesh>();
		result.Initialise(_billboardCount);
		return result;
	}

	/// <summary>
	/// _up and _right are half-extents from the centre, so the quad is twice their length on each
	/// side. Vertices go top-left, top-right, bottom-left, bottom-right.
	/// </summary>
	public void SetBillboard(int _billboardIndex, Vector3 _position, Vector3 _up, Vector3 _right)
	{
		int vertexIndex = BaseVertexIndex(_billboardIndex);
		m_vertices[vertexIndex]		= _position + _up - _right;
		m_vertices[vertexIndex + 1]	= _position + _up + _right;
		m_vertices[vertexIndex + 2]	= _position - _up - _right;
		m_vertices[vertexIndex + 3]	= _position - _up + _right;
		m_verticesDirty				= true;
	}

	public void SetBillboardUVs(int _billboardIndex, Rect _uvRect)
	{
		int vertexIndex = BaseVertexIndex(_billboardIndex);
		// Top vertices take yMax so the rectangle maps upright onto the quad.
		m_uvs[vertexIndex]		= new Vector2(_uvRect.xMin, _uvRect.yMax);
		m_uvs[vertexIndex + 1]	= new Vector2(_uvRect.xMax, _uvRect.yMax);
		m_uvs[vertexIndex + 2]	= new Vector2(_uvRect.xMin, _uvRect.yMin);
		m_uvs[vertexIndex + 3]	= new Vector2(_uvRect.xMax, _uvRect.yMin);
		m_uvsDirty				= true;
	}

	public void SetBillboardColour(int _billboardIndex, Color _colour)
	{
		int vertexIndex = BaseVertexIndex(_billboardIndex);
		m_colours[vertexIndex]		= _colour;
		m_colours[vertexIndex + 1]	= _colour;
		m_colours[vertexIndex + 2]	= _colour;
		m_colours[vertexIndex + 3]	= _colour;
		m_coloursDirty				= true;
	}

	public void SetBillboardColour(int _billboardIndex, Color _colourAtTop, Color _colourAtBottom)
	{
		// Gives a vertical gradient: the top pair gets one colour and the bottom pair the other.
		int vertexIndex = BaseVertexIndex(_billboardIndex);
		m_colours[vertexIndex]		= _colourAtTop;
		m_colours[vertexIndex + 1]	= _colourAtTop;
		m_colours[vertexIndex + 2]	= _colourAtBottom;
		m_colours[vertexIndex + 3]	= _colourAtBottom;
		m_coloursDirty				= true;
	}

	public void Destroy()
	{
		UnityEngine.Object.Destroy(gameObject);
	}
	#endregion

	#region Private methods
	private void Awake()
	{
		m_meshFilter	= gameObject.AddComponent<MeshFilter>();
		m_meshRenderer	= gameObject.AddComponent<MeshRenderer>();
		
		m_meshRenderer.castShadows		= false;
		m_meshRenderer.receiveShadows	= false;

		// Reading MeshFilter.mesh gives this object its own mesh instance, which OnDestroy later
		// destroys.
		m_mesh = m_meshFilter.mesh;
	}

	private void Initialise(int _billboardCount)
	{
		int vertexCount	= VertexCount(_billboardCount);
		m_vertices	= new Vector3[vertexCount];
		m_uvs		= new Vector2[vertexCount];
		m_colours	= new Color[vertexCount];

		int indexCount = IndexCount(_billboardCount);
		m_triangles = new int[indexCount];

		int vertex	= 0;
		int index	= 0;
		// Each quad uses triangles (v, v+2, v+1) and (v+1, v+2, v+3). For example, billboard 2
		// owns vertices 8 to 11 and indices 12 to 17.
		for (int iBillboard = 0; iBillboard < _billboardCount; ++iBillboard)
		{
			m_triangles[index]		= vertex;
			m_triangles[index + 1]	= vertex + 2;
			m_triangles[index + 2]	= vertex + 1;
			m_triangles[index + 3]	= vertex + 1;
			m_triangles[index + 4]	= vertex + 2;
			m_triangles[index + 5]	= vertex + 3;
			vertex	+= 4;
			index	+= 6;
		}

		m_mesh.vertices		= m_vertices;
		m_mesh.uv			= m_uvs;
		m_mesh.colors		= m_colours;
		m_mesh.triangles	= m_triangles;
	}

	private void LateUpdate()
	{
		if (m_verticesDirty)
		{
			m_mesh.vertices = m_vertices;
			// Bounds are recomputed along with the positions so culling follows the moved quads.
			m_mesh.RecalculateBounds();
			m_verticesDirty = false;
		}
		if (m_uvsDirty)
		{
			m_mesh.uv = m_uvs;
			m_uvsDirty = false;
		}
		if (m_coloursDirty)
		{
			m_mesh.colors = m_colours;
			m_coloursDirty = false;
		}
	}

	private void OnDestroy()
	{
		m_vertices = null;
		m_uvs = null;
		m_colours = null;
		m_triangles = null;
		m_meshFilter = null;
		m_meshRenderer = null;
		// The mesh is a per-object instance, so it is cleared and destroyed here rather than left
		// behind when the GameObject goes.
		m_mesh.Clear();
		Destroy(m_mesh);
		m_mesh = null;
	}

	private static int BaseVertexIndex(int _billboardIndex)
	{
		// Four vertices per billboard, so index 3 starts at vertex 12.
		return _billboardIndex << 2;
	}

	private static int VertexCount(int _billboardCount)
	{
		return _billboardCount << 2;
	}

	private static int IndexCount(int _billboardCount)
	{
		return _billboardCount * 6;
	}
	#endregion

	#region Private member data
	private MeshFilter			m_meshFilter;
	private MeshRenderer		m_meshRenderer;
	private Mesh				m_mesh;
	private Vector3[]			m_vertices;
	private Vector2[]			m_uvs;
	private Color[]				m_colours;
	private int[]				m_triangles;
	private int					m_billboardCount;
	private bool				m_verticesDirty;
	private bool				m_uvsDirty;
	private bool				m_coloursDirty;
	#endregion
}
