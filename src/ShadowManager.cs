using UnityEngine;

/// <summary>
/// Collects every vehicle's shadow quad into one mesh. Each registered shadow reserves a quad;
/// every frame the shadows ask for a slot with AddShadow and write its four corners (top-left,
/// top-right, bottom-left, bottom-right), two sheet UV sets and a colour whose alpha blends
/// them. LateUpdate uploads the quads written since the last upload and starts over; unused slots
/// collapse to nothing.
/// </summary>
public class ShadowManager : MonoBehaviour
{
	private const string c_name = "__ShadowManager";

	private static ShadowManager s_this;

	private Mesh		m_mesh;
	private int			m_numRegistered;
	private int			m_capacity;
	private int			m_numShadows;
	private Vector3[]	m_vertices = new Vector3[0];
	private Vector2[]	m_uvs = new Vector2[0];
	private Vector2[]	m_uvs2 = new Vector2[0];
	private Color[]		m_colours = new Color[0];

	public static ShadowManager Register()
	{
		if (s_this == null)
		{
			GameObject go = new GameObject(c_name);
			s_this = go.AddComponent<ShadowManager>();
		}
		++s_this.m_numRegistered;
		s_this.Reserve(s_this.m_numRegistered);
		return s_this;
	}

	public void Unregister()
	{
		--m_numRegistered;
	}

	/// <summary>
	/// Returns the first vertex of the next free quad.
	/// </summary>
	public int AddShadow(out Vector3[] o_vertices, out Vector2[] o_uv, out Vector2[] o_uv2, out Color[] o_colours)
	{
		if (m_numShadows >= m_capacity)
		{
			Reserve(m_numShadows + 1);
		}

		o_vertices	= m_vertices;
		o_uv		= m_uvs;
		o_uv2		= m_uvs2;
		o_colours	= m_colours;
		return (m_numShadows++) * 4;
	}

	private void Awake()
	{
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
		meshRenderer.sharedMaterial = (Material)Resources.Load("Materials/Shadow");
		m_mesh = meshFilter.mesh;
	}

	private void Reserve(int _numQuads)
	{
		if (_numQuads <= m_capacity)
		{
			return;
		}
		m_capacity = _numQuads;
		System.Array.Resize(ref m_vertices, m_capacity * 4);
		System.Array.Resize(ref m_uvs, m_capacity * 4);
		System.Array.Resize(ref m_uvs2, m_capacity * 4);
		System.Array.Resize(ref m_colours, m_capacity * 4);

		// Two triangles per quad, (0,1,2) and (2,1,3), for the corner order above.
		int[] triangles = new int[m_capacity * 6];
		for (int i = 0; i < m_capacity; ++i)
		{
			triangles[i * 6]		= i * 4;
			triangles[i * 6 + 1]	= i * 4 + 1;
			triangles[i * 6 + 2]	= i * 4 + 2;
			triangles[i * 6 + 3]	= i * 4 + 2;
			triangles[i * 6 + 4]	= i * 4 + 1;
			triangles[i * 6 + 5]	= i * 4 + 3;
		}
		m_mesh.Clear();
		m_mesh.vertices = m_vertices;
		m_mesh.triangles = triangles;
	}

	private void LateUpdate()
	{
		for (int i = m_numShadows * 4; i < m_vertices.Length; ++i)
		{
			m_vertices[i] = Vector3.zero;
		}
		m_mesh.vertices	= m_vertices;
		m_mesh.uv		= m_uvs;
		m_mesh.uv2		= m_uvs2;
		m_mesh.colors	= m_colours;
		m_mesh.RecalculateBounds();
		m_numShadows = 0;
	}

	private void OnDestroy()
	{
		if (s_this == this)
		{
			s_this = null;
		}
	}
}
