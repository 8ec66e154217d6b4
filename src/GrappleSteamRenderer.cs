/*
 * Draws short animated steam plumes as up to eight flat quads through the bypass renderer, one
 * quad per slot. Get finds or creates a single root-level object that carries the component.
 * Callers fill a slot with SetData and start it with Emit, which zeroes the slot's age and
 * re-enables the component. Each LateUpdate packs every live slot into the front of a shared mesh,
 * picks a flipbook frame from the slot's age, advances that age and draws only the filled
 * triangles. When no slot is live, or there is no material or camera, the component disables
 * itself until the next Emit.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Grapple Steam Renderer")]
public class GrappleSteamRenderer : MonoBehaviour
{
	private const string c_name = "__GrappleSteamRenderer";
	/// <summary>
	/// The leading slash makes GameObject.Find match only a root-level object with this name.
	/// </summary>
	private const string c_find = "/" + c_name;

	private const uint	c_maxQuads	= 8;
	/// <summary>
	/// A slot is live while its age is below this value; an age equal to it marks the slot idle.
	/// </summary>
	private const float c_maxTime	= 0.15f;

	private const int c_numFramesX		= 4;
	private const int c_numFramesY		= 4;
	private const float c_halfWidth		= 1.5f;
	private const float c_length		= 3.0f;

	private const int c_numFrames		= c_numFramesX * c_numFramesY;
	private const float c_numFramesF	= (float) c_numFrames;

	private const float c_numFramesXRecip	= 1.0f / (float) c_numFramesX;
	private const float c_numFramesYRecip	= 1.0f / (float) c_numFramesY;

	public static bool s_enabled = true;

	struct Data
	{
		public Vector3	m_pos;
		public Vector3	m_dir;
		public Color	m_colour;
		public float	m_time;
	}

	private Data[]			m_data;
	private Camera			m_camera;
	private BypassRenderer	m_renderer;
	private BypassMaterial	m_material;
	private BypassMesh		m_mesh;
	private Vector3[]		m_vertices;
	private Vector2[]		m_texCoords;
	private Color[]			m_colours;

	void Awake()
	{
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;

		if (m_data == null)
		{
			m_data = new Data[c_maxQuads];
			// Every slot starts idle, with its age set to the limit.
			for (int it = 0; it < c_maxQuads; ++it)
			{
				m_data[it].m_time = c_maxTime;
			}
		}
	}

	void Start()
	{
		Material mat = (Material) Resources.Load("Materials/GrappleSteam");
		m_material = mat != null ? new BypassMaterial(mat) : null;

		uint numQuads	= c_maxQuads;
		uint numVerts	= numQuads * 4;
		m_mesh			= new BypassMesh();
		m_vertices		= new Vector3[numVerts];
		m_texCoords		= new Vector2[numVerts];
		m_colours		= new Color[numVerts];

		ushort[] tris	= new ushort[numQuads * 6];
		// Each quad is two triangles, (0,1,2) and (2,1,3), over its four vertices. With eight
		// quads the highest index is 31, well inside the ushort range.
		for (uint quadIt = 0; quadIt != numQuads; ++quadIt)
		{
			tris[quadIt * 6 + 0] = (ushort) (quadIt * 4 + 0);
			tris[quadIt * 6 + 1] = (ushort) (quadIt * 4 + 1);
			tris[quadIt * 6 + 2] = (ushort) (quadIt * 4 + 2);
			tris[quadIt * 6 + 3] = (ushort) (quadIt * 4 + 2);
			tris[quadIt * 6 + 4] = (ushort) (quadIt * 4 + 1);
			tris[quadIt * 6 + 5] = (ushort) (quadIt * 4 + 3);
		}

		m_mesh.triangles = tris;

		// The component only runs while a burst is live (one may be emitted before Start); Emit
		// switches it back on.
		enabled = System.Array.Exists(m_data, _data => _data.m_time < c_maxTime);
	}

	public void Emit(int _index)
	{
		// The index must be 0 to 7. This restarts the slot from the first frame, and enabling the
		// component resumes LateUpdate if it had switched itself off.
		m_data[_index].m_time = 0.0f;
		enabled = true;
	}

	public void SetData(int _index, Vector3 _pos, Vector3 _dir, Color _colour)
	{
		m_data[_index].m_pos = _pos;
		m_data[_index].m_dir = _dir;
		m_data[_index].m_colour = _colour;
	}

	public bool IsActive(int _index)
	{
		return m_data[_index].m_time < c_maxTime;
	}

	void LateUpdate()
	{
		Camera cam = MainCamera.Get;
		// If there is no main camera, the first camera Unity lists is used. The renderer is
		// fetched again only when the chosen camera changes.
		if (cam == null)
		{
			Camera[] cams = Camera.allCameras;
			if (cams.Length > 0)
			{
				cam = cams[0];
			}
		}

		if (cam != m_camera)
		{
			m_camera	= cam;
			m_renderer	= BypassRendererBase.Get(m_camera);
		}

		if (m_material != null && m_camera != null)
		{
			float delta = Time.deltaTime;

			uint numQuads	= 0;
			uint numVerts	= 0;
			for (int it = 0; it < c_maxQuads; ++it)
			{
				if (m_data[it].m_time < c_maxTime)
				{
					// The age fraction picks one of 16 frames, read left to right and then top to
					// bottom. For example, age 0.075 gives 0.5 × 16 = 8, so fx = 0 and fy = 2; u
					// then runs 0 to 0.25 and v runs 0.5 down to 0.25. Because the age stays below
					// the limit, the index never passes 15.
					int frameIndex = Mathf.FloorToInt((m_data[it].m_time / c_maxTime) * c_numFramesF);
					int fx = frameIndex % c_numFramesX;
					int fy = frameIndex / c_numFramesX;

					float u0 = (float) fx * c_numFramesXRecip;
					float v0 = 1.0f - (float)fy * c_numFramesXRecip;
					float u1 = u0 + c_numFramesXRecip;
					float v1 = v0 - c_numFramesXRecip;

					// This is a horizontal vector at right angles to the direction, with the
					// direction's Y part ignored, so the quad lies flat. Its length follows the
					// direction's horizontal length, which scales the quad's width.
					Vector3 ndir = Vector3.zero;
					ndir.x = m_data[it].m_dir.z;
					ndir.z = -m_data[it].m_dir.x;

					// Vertices 0 and 1 sit at the far end, c_length along the direction, and
					// vertices 2 and 3 sit at the start point; each pair is spread c_halfWidth to
					// either side.
					m_vertices[numVerts + 0]	= m_data[it].m_pos + m_data[it].m_dir * c_length + ndir * c_halfWidth;
					m_vertices[numVerts + 1]	= m_data[it].m_pos + m_data[it].m_dir * c_length - ndir * c_halfWidth;
					m_vertices[numVerts + 2]	= m_data[it].m_pos + ndir * c_halfWidth;
					m_vertices[numVerts + 3]	= m_data[it].m_pos - ndir * c_halfWidth;

					m_texCoords[numVerts + 0].x = u0;
					m_texCoords[numVerts + 0].y = v0;
					m_texCoords[numVerts + 1].x = u1;
					m_texCoords[numVerts + 1].y = v0;
					m_texCoords[numVerts + 2].x = u0;
					m_texCoords[numVerts + 2].y = v1;
					m_texCoords[numVerts + 3].x = u1;
					m_texCoords[numVerts + 3].y = v1;

					m_colours[numVerts + 0] = m_data[it].m_colour;
					m_colours[numVerts + 1] = m_data[it].m_colour;
					m_colours[numVerts + 2] = m_data[it].m_colour;
					m_colours[numVerts + 3] = m_data[it].m_colour;

					// The age advances after the quad is built, so a freshly emitted slot shows
					// frame 0 on its first drawn frame.
					m_data[it].m_time += delta;

					++numQuads;
					numVerts += 4;
				}
			}

			// Live quads are packed from the start of the arrays, so drawing numQuads × 6 indices
			// skips any stale vertices left beyond them.
			if (numQuads > 0)
			{
				m_mesh.vertices = m_vertices;
				m_mesh.uv		= m_texCoords;
				m_mesh.colors	= m_colours;

				uint numTris = numQuads * 6;
				m_renderer.DrawRange(m_mesh, m_material, 0, numTris);
			}
			else
			{
				enabled = false;
			}
		}
		else
		{
			enabled = false;
		}
	}

	public static GrappleSteamRenderer Get()
	{
		// Get returns null while s_enabled is false, so callers must check the result.
		if (s_enabled)
		{
			GameObject go = GameObject.Find(c_find);
			if (go == null)
			{
				go = new GameObject(c_name);
				go.AddComponent<GrappleSteamRenderer>();
			}
			return go.GetComponent<GrappleSteamRenderer>();
		}
		else
		{
			return null;
		}
	}
}
