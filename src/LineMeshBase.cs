using UnityEngine;

/// <summary>
/// A strip of quads in world space with two vertices per point, one on each side: pair 0 is the
/// first point (a trail's head). The arrays are written by the subclass, which marks what it
/// changed; LateUpdate uploads the changed arrays once a frame. Colours are packed into the
/// second UV channel (see PackedColour).
/// </summary>
public class LineMeshBase : MonoBehaviour
{
	protected Vector3[]		m_vertices;
	protected Vector2[]		m_colours;

	private MeshFilter		m_meshFilter;
	private MeshRenderer	m_meshRenderer;
	private Mesh			m_mesh;
	private Vector3[]		m_normals;
	private Vector2[]		m_uvs;
	private int				m_pointCount;
	private Rect			m_uvRect;
	private float			m_uvSlide = 1.0f;
	private DirtyFlags		m_dirty;

	protected void Awake()
	{
		m_meshFilter	= gameObject.AddComponent<MeshFilter>();
		m_meshRenderer	= gameObject.AddComponent<MeshRenderer>();

		m_meshRenderer.castShadows		= false;
		m_meshRenderer.receiveShadows	= false;

		m_mesh = m_meshFilter.mesh;
	}

	/// <summary>
	/// Lays _numPoints points evenly from _first to _second, each widened by ±_halfWidth. The UV
	/// rect runs along the strip in x and across it in y.
	/// </summary>
	protected void Initialise(Vector3 _first, Vector3 _second, Vector3 _halfWidth, Rect _uvRect, PackedColour _colour, int _numPoints, Material _material)
	{
		m_pointCount	= _numPoints;
		m_uvRect		= _uvRect;

		int numVertices	= _numPoints * 2;
		m_vertices		= new Vector3[numVertices];
		m_colours		= new Vector2[numVertices];
		m_normals		= new Vector3[numVertices];
		m_uvs			= new Vector2[numVertices];

		for (int i = 0; i < _numPoints; ++i)
		{
			float t = (_numPoints > 1) ? (float)i / (float)(_numPoints - 1) : 0.0f;
			Vector3 point = Vector3.Lerp(_first, _second, t);
			m_vertices[i * 2]		= point - _halfWidth;
			m_vertices[i * 2 + 1]	= point + _halfWidth;
			m_colours[i * 2]		= _colour;
			m_colours[i * 2 + 1]	= _colour;
		}

		// Two triangles per segment: (0,2,1) and (1,2,3) for the pairs at points i and i+1.
		int numSegments = Mathf.Max(0, _numPoints - 1);
		int[] triangles = new int[numSegments * 6];
		for (int i = 0; i < numSegments; ++i)
		{
			int vertex = i * 2;
			triangles[i * 6]		= vertex;
			triangles[i * 6 + 1]	= vertex + 2;
			triangles[i * 6 + 2]	= vertex + 1;
			triangles[i * 6 + 3]	= vertex + 1;
			triangles[i * 6 + 4]	= vertex + 2;
			triangles[i * 6 + 5]	= vertex + 3;
		}

		if (_material != null)
		{
			m_meshRenderer.sharedMaterial = _material;
		}

		m_mesh.Clear();
		m_mesh.vertices = m_vertices;
		m_mesh.triangles = triangles;
		SetUVSlide(1.0f);
		MarkDirty(DirtyFlags.Position | DirtyFlags.Normals | DirtyFlags.Colours);
	}

	protected void MarkDirty(DirtyFlags _flags)
	{
		m_dirty |= _flags;
	}

	/// <summary>
	/// U follows the distance from the head: the first point is at the rect's left edge and
	/// point i (i >= 1) lies i - 1 + _fraction segments behind it, so a trail whose head has
	/// moved _fraction of a segment past its last point keeps its texture in place when the
	/// points shift back.
	/// </summary>
	protected void SetUVSlide(float _fraction)
	{
		m_uvSlide = _fraction;

		float segmentU = (m_pointCount > 1) ? m_uvRect.width / (float)(m_pointCount - 1) : 0.0f;
		for (int i = 0; i < m_pointCount; ++i)
		{
			float u = m_uvRect.xMin + ((i > 0) ? segmentU * (i - 1 + _fraction) : 0.0f);
			m_uvs[i * 2].x		= u;
			m_uvs[i * 2].y		= m_uvRect.yMin;
			m_uvs[i * 2 + 1].x	= u;
			m_uvs[i * 2 + 1].y	= m_uvRect.yMax;
		}
		MarkDirty(DirtyFlags.UVs);
	}

	/// <summary>
	/// Maps _uvRect along the strip (its x) and across it (its y), keeping the current slide.
	/// </summary>
	public void SetUVRectHorizontal(Rect _uvRect)
	{
		m_uvRect = _uvRect;
		SetUVSlide(m_uvSlide);
	}

	public void Destroy()
	{
		Object.Destroy(gameObject);
	}

	private void LateUpdate()
	{
		if (m_dirty == DirtyFlags.None)
		{
			return;
		}

		if ((m_dirty & DirtyFlags.Position) != 0)
		{
			m_mesh.vertices = m_vertices;
			m_mesh.RecalculateBounds();
		}
		if ((m_dirty & DirtyFlags.Normals) != 0)
		{
			BuildNormals();
			m_mesh.normals = m_normals;
		}
		if ((m_dirty & DirtyFlags.Colours) != 0)
		{
			m_mesh.uv2 = m_colours;
		}
		if ((m_dirty & DirtyFlags.UVs) != 0)
		{
			m_mesh.uv = m_uvs;
		}
		m_dirty = DirtyFlags.None;
	}

	/// <summary>
	/// Each pair faces across its width and along the strip toward the next point; a collapsed
	/// pair faces up.
	/// </summary>
	private void BuildNormals()
	{
		for (int i = 0; i < m_pointCount; ++i)
		{
			int vertex = i * 2;
			int next = (i + 1 < m_pointCount) ? vertex + 2 : vertex - 2;
			Vector3 across = m_vertices[vertex + 1] - m_vertices[vertex];
			Vector3 along = (next >= 0) ? m_vertices[next] - m_vertices[vertex] : Vector3.zero;
			if (next < vertex)
			{
				along = -along;
			}
			Vector3 normal = Vector3.Cross(across, along);
			normal = (normal.sqrMagnitude > 0.0f) ? normal.normalized : Vector3.up;
			m_normals[vertex]		= normal;
			m_normals[vertex + 1]	= normal;
		}
	}

	private void OnDestroy()
	{
		if (m_mesh != null)
		{
			Object.Destroy(m_mesh);
			m_mesh = null;
		}
	}
}
