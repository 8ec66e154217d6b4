/*
 * Draws a coloured quad for each of up to four players, using one of four meshes that every
 * instance shares and that are built once on first use. Per-player alpha, width and height are
 * also passed to shaders as global vectors. In Start each component creates its own unparented
 * GameObject showing the mesh for its Index. It moves that object through SetData and mirrors its
 * own enable, disable and destroy onto it. Index must be set before Start, and s_width, s_height
 * and s_zOffset before the first Init, because the meshes are built only once from them.
 */
using System;
using UnityEngine;

public class PlayerIdentifier : MonoBehaviour
{
	private Transform m_meshTransform = null;
	private int m_index = 0;

	public static float s_width = 0;
	public static float s_height = 0;
	/// <summary>
	/// Per-player offset along the mesh's local z of each quad's centre, indexed 0 to 3 like the
	/// meshes.
	/// </summary>
	public static float[] s_zOffset = new float[4];

	/// <summary>
	/// Taken again from s_width and s_height when the meshes are built.
	/// </summary>
	private static float s_halfWidth = s_width * 0.5f;
	private static float s_halfHeight = s_height * 0.5f;

	private static Material s_material = null;
	private static Mesh[] s_mesh = null;

	private static bool s_init = false;
	/// <summary>
	/// One record per player index; SetShaderData packs each field across all four records into a
	/// single shader vector.
	/// </summary>
	private struct Data
	{
		public float m_alpha;
		public float m_width;
		public float m_height;
	};
	private static Data[] s_data = null;

	private static void Init()
	{
		if (s_init)
		{
			return;
		}

		if (!s_material)
		{
			s_material = (Material)Resources.Load("Materials/PlayerIdentifier");
		}

		if (s_mesh == null)
		{
			s_halfWidth = s_width * 0.5f;
			s_halfHeight = s_height * 0.5f;
			// There is one mesh per player index, so Index must lie between 0 and 3 for Start and
			// SetExtraData to find its slot.
			s_mesh = new Mesh[4];
			for (int i = 0; i < 4; ++i)
			{
				s_mesh[i] = new Mesh();

				int numSegments = 1;
				int vertexCount = numSegments * 4;
				int triangleCount = numSegments * 6;

				Vector3[] vertices = new Vector3[vertexCount];
				{
					float x1 = s_halfWidth;
					float z1 = s_halfHeight;

					// The quad lies flat in local XZ with y left at zero; with s_width 2, s_height
					// 1 and offset 3, the corners span x from −1 to 1 and z from 2.5 to 3.5.
					vertices[0].x = -x1;
					vertices[0].z = s_zOffset[i] + z1;

					vertices[1].x = x1;
					vertices[1].z = s_zOffset[i] + z1;

					vertices[2].x = -x1;
					vertices[2].z = s_zOffset[i] - z1;

					vertices[3].x = x1;
					vertices[3].z = s_zOffset[i] - z1;
				}
				s_mesh[i].vertices = vertices;

				Vector2[] uv = new Vector2[vertexCount];
				{
					float xMin = 0.0f;
					float xMax = 1.0f;

					// Vertices 0 and 1, on the +z edge, get v = 1, and vertices 2 and 3 get v = 0,
					// so the texture's v runs in the same direction as z.
					float zMin = 1.0f;
					float zMax = 0.0f;

					uv[0].x = xMin;
					uv[0].y = zMin;

					uv[1].x = xMax;
					uv[1].y = zMin;

					uv[2].x = xMin;
					uv[2].y = zMax;

					uv[3].x = xMax;
					uv[3].y = zMax;
				}
				s_mesh[i].uv = uv;

				Color[] colours = new Color[vertexCount];
				{
					Color c = Vehicle.GetBrightColourForPlayer(i);
					// The colour's own alpha is replaced by a value fixed per index: 0, one third,
					// two thirds or 1.
					if (i == 0)
					{
						c.a = 0.0f;
					}
					else if (i == 1)
					{
						c.a = 0.3333f;
					}
					else if (i == 2)
					{
						c.a = 0.6666f;
					}
					else if (i == 3)
					{
						c.a = 1.0f;
					}

					colours[0] = c;
					colours[1] = c;
					colours[2] = c;
					colours[3] = c;
				}
				s_mesh[i].colors = colours;

				int[] triangles = new int[triangleCount];
				{
					// 2 3
					// 0 1
					triangles[0] = 0;
					triangles[1] = 2;
					triangles[2] = 1;
					triangles[3] = 1;
					triangles[4] = 2;
					triangles[5] = 3;
				}
				s_mesh[i].triangles = triangles;

				s_mesh[i].RecalculateBounds();
			}
		}

		if (s_data == null)
		{
			s_data = new Data[4];
			for (int i = 0; i < 4; ++i)
			{
				s_data[i].m_alpha = 0.0f;
				s_data[i].m_width = 0.0f;
				s_data[i].m_height = 0.0f;
			}

			// The shader globals are published once here, so shaders read zeros until a
			// SetExtraData call changes a slot.
			SetShaderData();
		}

		s_init = true;
	}

	/// <summary>
	/// Packs each field into one Vector4, with x to w holding player indices 0 to 3, so a single
	/// global per field serves all players.
	/// </summary>
	private static void SetShaderData()
	{
		Vector4 alphaData = Vector4.zero;
		alphaData.x = s_data[0].m_alpha;
		alphaData.y = s_data[1].m_alpha;
		alphaData.z = s_data[2].m_alpha;
		alphaData.w = s_data[3].m_alpha;
		Shader.SetGlobalVector("g_playerIdentifierAlpha", alphaData);

		Vector4 widthData = Vector4.zero;
		widthData.x = s_data[0].m_width;
		widthData.y = s_data[1].m_width;
		widthData.z = s_data[2].m_width;
		widthData.w = s_data[3].m_width;
		Shader.SetGlobalVector("g_playerIdentifierWidth", widthData);

		Vector4 heightData = Vector4.zero;
		heightData.x = s_data[0].m_height;
		heightData.y = s_data[1].m_height;
		heightData.z = s_data[2].m_height;
		heightData.w = s_data[3].m_height;
		Shader.SetGlobalVector("g_playerIdentifierHeight", heightData);
	}

	public int Index { set { m_index = value; } }

	private void Start()
	{
		Init();

		GameObject go = new GameObject("PlayerIdentifier");
		m_meshTransform = go.transform;
		// The created object is not parented, so it moves only when SetData is called.
		m_meshTransform.rotation = Quaternion.identity;

		MeshFilter f = go.AddComponent<MeshFilter>();
		f.sharedMesh = s_mesh[m_index];

		MeshRenderer r = go.AddComponent<MeshRenderer>();
		r.castShadows = false;
		r.receiveShadows = false;
		r.sharedMaterial = s_material;
	}

	private void OnEnable()
	{
		if (m_meshTransform != null)
		{
			m_meshTransform.gameObject.active = true;
		}
	}

	private void OnDisable()
	{
		if (m_meshTransform != null)
		{
			m_meshTransform.gameObject.active = false;
		}
	}

	private void OnDestroy()
	{
		if (m_meshTransform)
		{
			GameObject.Destroy(m_meshTransform.gameObject);
		}
	}

	public void SetData(Vector3 _position, Vector3 _trackUp, Vector3 _vehicleForward)
	{
		if (m_meshTransform != null)
		{
			m_meshTransform.position = _position;
			// LookRotation points the mesh's local z along track up and its local y as near
			// vehicle forward as possible, so the quad stands upright, faces along the vehicle's
			// travel and is raised by s_zOffset.
			m_meshTransform.rotation = Quaternion.LookRotation(_trackUp, _vehicleForward);
		}
	}

	public void SetData(Vector3 _position)
	{
		if (m_meshTransform != null)
		{
			// This overload moves the quad but keeps the last rotation it was given.
			m_meshTransform.position = _position;
		}
	}

	public void SetExtraData(float _alpha, float _width, float _height)
	{
		// Init runs here so that a call made before any Start still finds s_data allocated.
		Init();

		// Only this index's slot is written, and then all four slots are republished, so other
		// players' values survive; two identifiers with the same index share one slot.
		s_data[m_index].m_alpha = _alpha;
		s_data[m_index].m_width = _width;
		s_data[m_index].m_height = _height;

		SetShaderData();
	}
}
