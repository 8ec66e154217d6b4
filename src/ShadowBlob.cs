using UnityEngine;

/// <summary>
/// A soft round shadow under a vehicle, lying on the track plane, which also carries the
/// mini-reward glow: the quad's colour is the glow strength, its alpha the shadow. The sheet
/// holds one blob per vehicle colour side by side, picked by Index.
/// </summary>
public class ShadowBlob : MonoBehaviour
{
	private const float c_halfSize	= 2.0f;
	private const float c_upOffset	= 0.05f;
	private const int c_numObjects	= 4;

	private GameObject	m_blobGO;
	private Mesh		m_mesh;
	private Vector3[]	m_vertices = new Vector3[4];
	private Color[]		m_colours = new Color[4];
	private Vector3		m_position;
	private Vector3		m_up = Vector3.up;
	private Vector3		m_forward = Vector3.forward;
	private float		m_glow;
	private int			m_index;
	private bool		m_dirty = true;

	public int Index
	{
		set
		{
			m_index = value;
			SetUVs();
		}
	}

	public void SetTrackData(Vector3 _up, Vector3 _forward)
	{
		m_up = _up;
		m_forward = _forward;
		m_dirty = true;
	}

	public void SetPosition(Vector3 _position)
	{
		m_position = _position;
		m_dirty = true;
	}

	/// <summary>
	/// _strength runs from 0 (no glow) to 1.
	/// </summary>
	public void SetGlowData(float _strength)
	{
		m_glow = _strength;
		m_dirty = true;
	}

	private void Awake()
	{
		m_blobGO = new GameObject("ShadowBlob");
		m_mesh = m_blobGO.AddComponent<MeshFilter>().mesh;
		MeshRenderer meshRenderer = m_blobGO.AddComponent<MeshRenderer>();
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
		meshRenderer.sharedMaterial = (Material)Resources.Load("Materials/ShadowBlob");

		m_position = transform.position;
		m_mesh.vertices = m_vertices;
		// Two triangles, (0,1,2) and (2,1,3), for corners top-left, top-right, bottom-left,
		// bottom-right.
		m_mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
		SetUVs();
	}

	private void SetUVs()
	{
		float uMin = (float)(m_index % c_numObjects) / c_numObjects;
		float uMax = uMin + 1.0f / c_numObjects;
		m_mesh.uv = new Vector2[] { new Vector2(uMin, 1.0f), new Vector2(uMax, 1.0f), new Vector2(uMin, 0.0f), new Vector2(uMax, 0.0f) };
	}

	private void LateUpdate()
	{
		if (!m_dirty)
		{
			return;
		}

		// The quad lies in the plane of _up, its top edge toward the vehicle's forward.
		Vector3 right = Vector3.Cross(m_up, m_forward).normalized * c_halfSize;
		Vector3 forward = Vector3.Cross(right, m_up).normalized * c_halfSize;
		Vector3 centre = m_position + m_up.normalized * c_upOffset;
		m_vertices[0] = centre + forward - right;
		m_vertices[1] = centre + forward + right;
		m_vertices[2] = centre - forward - right;
		m_vertices[3] = centre - forward + right;

		Color colour = new Color(m_glow, m_glow, m_glow, 1.0f);
		for (int i = 0; i < 4; ++i)
		{
			m_colours[i] = colour;
		}

		m_mesh.vertices = m_vertices;
		m_mesh.colors = m_colours;
		m_mesh.RecalculateBounds();
		m_dirty = false;
	}

	private void OnEnable()
	{
		m_blobGO.active = true;
	}

	private void OnDisable()
	{
		if (m_blobGO != null)
		{
			m_blobGO.active = false;
		}
	}

	private void OnDestroy()
	{
		if (m_blobGO != null)
		{
			Object.Destroy(m_blobGO);
		}
		m_blobGO = null;
	}
}
