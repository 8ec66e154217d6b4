/*
 * Builds one combined mesh of thin three-sided beams. Each beam runs from an attachment object to
 * the object in its m_attachment field, and every enabled attachment with a target takes part.
 * Each attachment's Start marks it initialised and counts the linked attachments. Each beam
 * contributes six vertices and eighteen indices: a triangle of points around its start, the same
 * triangle around its end, and three side faces joining them. The batch object sits at the origin
 * with no rotation, so the beam vertices are written directly in world positions.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Light Attachment")]
public class LightAttachment : MonoBehaviour
{
	/// <summary>
	/// When this is false, Start returns at once and no batch is built.
	/// </summary>
	public static bool s_lightAttachmentsEnabled = true;

	/// <summary>
	/// This is set once Start has run, and other attachments read it to tell whether every linked
	/// attachment has started.
	/// </summary>
	private bool	m_init						= false;
	public	bool	m_enableAutoLink			= true;
	public	GameObject m_attachment;

	/// <summary>
	/// Each attachment runs this in turn. The batch is built only by the last linked one to start,
	/// when every enabled, linked attachment is initialised, so it is built once.
	/// </summary>
	void Start()
	{
		if (!s_lightAttachmentsEnabled)
		{
			return;
		}

		m_init = true;

		bool canBatch = true;

		LightAttachment[] attachments = FindObjectsOfType(typeof(LightAttachment)) as LightAttachment[];

		int batchedObjects = 0;
		foreach (LightAttachment obj in attachments)
		{
			if (obj.enabled && obj.m_attachment != null)
			{
				++batchedObjects;
				if (!obj.m_init)
				{
					canBatch = false;
					break;
				}
			}
		}

		// An attachment with no target never builds the batch, even when it is the last to start.
		if (canBatch && batchedObjects > 0 && m_attachment != null)
		{
			GameObject batchObject = new GameObject("LightAttachment Batch Object");
			batchObject.transform.position = Vector3.zero;
			batchObject.transform.rotation = Quaternion.identity;

			MeshFilter meshFilter		= batchObject.AddComponent<MeshFilter>();
			MeshRenderer meshRenderer	= batchObject.AddComponent<MeshRenderer>();
			// The first attachment found must carry a MeshRenderer, because its material is used
			// for every beam. Shadows are off for the whole batch.
			meshRenderer.material		= attachments[0].GetComponent<MeshRenderer>().material;
			meshRenderer.castShadows	= false;
			meshRenderer.receiveShadows	= false;

			Mesh mesh = new Mesh();
			//generate data
			int	numVerts			= 6;
			int numEnds				= 3;
			int batchedVerts		= batchedObjects * numVerts;
			int batchedIndices		= batchedObjects * (numEnds * 3 * 2);
			Vector3[] positions		= new Vector3[batchedVerts];
			Color[] colours			= new Color[batchedVerts];
			Vector2[] uvs			= new Vector2[batchedVerts];
			Vector3[] normals		= new Vector3[batchedVerts];

			//generate each one
			{
				float width = 0.15f;

				// The three cross-section points are 120 degrees apart, starting at -90 degrees.
				// That puts them at about (0, -1), (0.87, 0.5) and (-0.87, 0.5) on the unit
				// circle.
				float startAngle = -Mathf.PI * 0.5f;
				float angle = Mathf.PI * 2.0f / (float) numEnds;

				Vector2 startPoint = new Vector2(Mathf.Cos(startAngle), Mathf.Sin(startAngle));
				Vector3 point1 = new Vector3(Mathf.Cos(startAngle + angle), Mathf.Sin(startAngle + angle));
				Vector3 point2 = new Vector3(Mathf.Cos(startAngle + (angle * 2.0f)), Mathf.Sin(startAngle + (angle * 2.0f)));

				int currIndex = 0;
				for (int it = 0; it < attachments.Length; ++it)
				{
					// This uses the same filter as the counting loop, so exactly batchedVerts
					// vertices are written.
					if (attachments[it].enabled && attachments[it].m_attachment != null)
					{
						Vector3 start	= attachments[it].transform.position;
						Vector3 end		= attachments[it].m_attachment.transform.position;
						Vector3 vec		= end - start;
						Vector3 forward = vec.normalized;

						// The cross product with world forward is zero when the beam runs along Z;
						// world up then lies across that beam.
						Vector3 up		= Vector3.Cross(forward, Vector3.forward).normalized;
						if (up == Vector3.zero)
						{
							up = Vector3.up;
						}
						// Up is at right angles to forward and both are unit length, so right is
						// also a unit vector across the beam.
						Vector3 right	= Vector3.Cross(up, forward);

						//pull back end point so that it's inside the light
						end -= forward * 0.1f;

						// The cross-section points are mapped onto the beam's right/up plane. The
						// unscaled vectors serve as outward normals, and the width-scaled ones as
						// offsets that put each edge 0.15 from the axis.
						Vector3	pstart	= (right * startPoint.x + up * startPoint.y);
						Vector3 p0		= (right * point1.x + up * point1.y);
						Vector3 p1		= (right * point2.x + up * point2.y);

						Vector3 off0 = pstart * width;
						Vector3 off1 = p0 * width;
						Vector3 off2 = p1 * width;

						Color colour = Color.white;

						// Vertices 0 to 2 ring the start with u at 0, 0.5 and 1 and v at 0.
						// Vertices 3 to 5 repeat them at the end with v at 1.
						positions[currIndex]	= start + off0;
						normals[currIndex]		= pstart;
						colours[currIndex]		= colour;
						uvs[currIndex].x = 0.0f;
						uvs[currIndex].y = 0.0f;
						++currIndex;

						positions[currIndex]	= start + off1;
						normals[currIndex]		= p0;
						colours[currIndex]		= colour;
						uvs[currIndex].x		= 0.5f;
						uvs[currIndex].y		= 0.0f;
						++currIndex;

						positions[currIndex]	= start + off2;
						normals[currIndex]		= p1;
						colours[currIndex]		= colour;
						uvs[currIndex].x		= 1.0f;
						uvs[currIndex].y		= 0.0f;
						++currIndex;

						positions[currIndex]	= end + off0;
						normals[currIndex]		= pstart;
						colours[currIndex]		= colour;
						uvs[currIndex].x		= 0.0f;
						uvs[currIndex].y		= 1.0f;
						++currIndex;

						positions[currIndex]	= end + off1;
						normals[currIndex]		= p0;
						colours[currIndex]		= colour;
						uvs[currIndex].x 		= 0.5f;
						uvs[currIndex].y		= 1.0f;
						++currIndex;

						positions[currIndex]	= end + off2;
						normals[currIndex]		= p1;
						colours[currIndex]		= colour;
						uvs[currIndex].x		= 1.0f;
						uvs[currIndex].y		= 1.0f;
						++currIndex;
					}
				}
			}

			mesh.vertices	= positions;
			mesh.colors		= colours;
			mesh.uv			= uvs;
			mesh.normals	= normals;

			//generate indices
			int[] indices = new int[batchedIndices];
			{
				int currIndex = 0;
				int currVertex = 0;
				for (int it = 0; it < batchedObjects; ++it)
				{
					// Each side joins a start edge to its end edge with two triangles. Side 0–1
					// uses (3,4,0) and (0,4,1), side 1–2 uses (4,5,1) and (1,5,2), and side 2–0
					// wraps round with (5,3,2) and (2,3,0).
					indices[currIndex] = currVertex + 3;		++currIndex;
					indices[currIndex] = currVertex + 4;		++currIndex;
					indices[currIndex] = currVertex + 0;		++currIndex;
					indices[currIndex] = currVertex + 0;		++currIndex;
					indices[currIndex] = currVertex + 4;		++currIndex;
					indices[currIndex] = currVertex + 1;		++currIndex;

					indices[currIndex] = currVertex + 4;		++currIndex;
					indices[currIndex] = currVertex + 5;		++currIndex;
					indices[currIndex] = currVertex + 1;		++currIndex;
					indices[currIndex] = currVertex + 1;		++currIndex;
					indices[currIndex] = currVertex + 5;		++currIndex;
					indices[currIndex] = currVertex + 2;		++currIndex;

					indices[currIndex] = currVertex + 5;		++currIndex;
					indices[currIndex] = currVertex + 3;		++currIndex;
					indices[currIndex] = currVertex + 2;		++currIndex;
					indices[currIndex] = currVertex + 2;		++currIndex;
					indices[currIndex] = currVertex + 3;		++currIndex;
					indices[currIndex] = currVertex + 0;		++currIndex;

					currVertex += 6;
				}
			}

			mesh.triangles = indices;
            // The bounds are very large around the origin, so frustum culling does not drop beams
            // spread anywhere in the world.
            var bounds = new Bounds();
            bounds.center = Vector3.zero;
			bounds.extents = new Vector3(100000000.0f, 100000000.0f, 100000000.0f);
			mesh.bounds = bounds;

			meshFilter.mesh = mesh;
		}
	}
}
