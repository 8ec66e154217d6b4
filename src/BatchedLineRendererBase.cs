using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws many lines in one mesh. Each line owns a slice of the shared arrays (two vertices per
/// point, pair 0 first); subclasses write into the slice and set m_verticesDirty, and LateUpdate
/// uploads positions and colours together.
/// </summary>
public class BatchedLineRendererBase : MonoBehaviour
{
	protected Vector3[]		m_vertices = new Vector3[0];
	protected Color[]		m_colours = new Color[0];
	protected bool			m_verticesDirty;

	private Vector2[]		m_uvs = new Vector2[0];
	private List<LineBase>	m_lines = new List<LineBase>();
	private MeshFilter		m_meshFilter;
	private MeshRenderer	m_meshRenderer;
	private Mesh			m_mesh;
	private bool			m_linesChanged;

	protected void Awake()
	{
		m_meshFilter	= gameObject.AddComponent<MeshFilter>();
		m_meshRenderer	= gameObject.AddComponent<MeshRenderer>();

		m_meshRenderer.castShadows		= false;
		m_meshRenderer.receiveShadows	= false;

		m_mesh = m_meshFilter.mesh;
	}

	/// <summary>
	/// Appends the line's slice: _pointCount points evenly from _start to _end, each widened by
	/// ±_halfWidth, with _uvRect along the line in x. A material, when given, becomes the batch's.
	/// </summary>
	protected void InitialiseLine(LineBase _line, Vector3 _start, Vector3 _end, Vector3 _halfWidth, Rect _uvRect, Color _colour, int _pointCount, Material _material)
	{
		int offset = m_vertices.Length;
		int numVertices = offset + _pointCount * 2;
		System.Array.Resize(ref m_vertices, numVertices);
		System.Array.Resize(ref m_colours, numVertices);
		System.Array.Resize(ref m_uvs, numVertices);

		for (int i = 0; i < _pointCount; ++i)
		{
			float t = (_pointCount > 1) ? (float)i / (float)(_pointCount - 1) : 0.0f;
			Vector3 point = Vector3.Lerp(_start, _end, t);
			int vertex = offset + i * 2;
			m_vertices[vertex]		= point - _halfWidth;
			m_vertices[vertex + 1]	= point + _halfWidth;
			m_colours[vertex]		= _colour;
			m_colours[vertex + 1]	= _colour;
			m_uvs[vertex]			= new Vector2(_uvRect.xMin + _uvRect.width * t, _uvRect.yMin);
			m_uvs[vertex + 1]		= new Vector2(_uvRect.xMin + _uvRect.width * t, _uvRect.yMax);
		}

		if (_material != null)
		{
			m_meshRenderer.sharedMaterial = _material;
		}

		_line.m_vertexOffset	= offset;
		_line.m_pointCount		= _pointCount;
		m_lines.Add(_line);
		m_linesChanged = true;
	}

	/// <summary>
	/// Removes the line's slice, moving the lines after it down.
	/// </summary>
	public void DestroyLine(LineBase _line)
	{
		if (!m_lines.Remove(_line))
		{
			return;
		}

		int offset = _line.m_vertexOffset;
		int count = _line.m_pointCount * 2;
		int tail = m_vertices.Length - offset - count;
		System.Array.Copy(m_vertices, offset + count, m_vertices, offset, tail);
		System.Array.Copy(m_colours, offset + count, m_colours, offset, tail);
		System.Array.Copy(m_uvs, offset + count, m_uvs, offset, tail);
		System.Array.Resize(ref m_vertices, m_vertices.Length - count);
		System.Array.Resize(ref m_colours, m_colours.Length - count);
		System.Array.Resize(ref m_uvs, m_uvs.Length - count);

		foreach (LineBase line in m_lines)
		{
			if (line.m_vertexOffset > offset)
			{
				line.m_vertexOffset -= count;
			}
		}
		m_linesChanged = true;

		_line.OnDestroy();
	}

	private void LateUpdate()
	{
		if (m_linesChanged)
		{
			// Two triangles per segment of each line, as in LineMeshBase.
			List<int> triangles = new List<int>();
			foreach (LineBase line in m_lines)
			{
				for (int i = 0; i < line.m_pointCount - 1; ++i)
				{
					int vertex = line.m_vertexOffset + i * 2;
					triangles.Add(vertex);
					triangles.Add(vertex + 2);
					triangles.Add(vertex + 1);
					triangles.Add(vertex + 1);
					triangles.Add(vertex + 2);
					triangles.Add(vertex + 3);
				}
			}
			m_mesh.Clear();
			m_mesh.vertices		= m_vertices;
			m_mesh.colors		= m_colours;
			m_mesh.uv			= m_uvs;
			m_mesh.triangles	= triangles.ToArray();
			m_mesh.RecalculateBounds();
			m_linesChanged	= false;
			m_verticesDirty	= false;
		}
		else if (m_verticesDirty)
		{
			m_mesh.vertices	= m_vertices;
			m_mesh.colors	= m_colours;
			m_mesh.RecalculateBounds();
			m_verticesDirty	= false;
		}
	}

	private void OnDestroy()
	{
		foreach (LineBase line in m_lines)
		{
			line.OnDestroy();
		}
		m_lines.Clear();
		if (m_mesh != null)
		{
			Object.Destroy(m_mesh);
			m_mesh = null;
		}
	}
}
