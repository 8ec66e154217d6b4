/*
 * A LineMeshBase in which each point owns two vertices, so a line becomes a strip whose width is
 * the gap within each pair. Create makes a new GameObject, initialises the base arrays and records
 * the point count that the whole-line setters loop over. The setters write vertex pairs and packed
 * colours straight into the base arrays. They then mark position, normal and colour data dirty so
 * the base rebuilds its mesh.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Line Mesh")]
public class LineMesh : LineMeshBase
{
	private int m_numPoints;

    public static LineMesh Create(Vector3 _initialPoint, Rect _uvRect, Color _initialColour, int _particleCount)
    {
        // Start equals end and the half width is zero, so every point begins collapsed on
        // _initialPoint.
        return Create(_initialPoint, _initialPoint, Vector3.zero, _uvRect, _initialColour, _particleCount); 
    }

	public static LineMesh Create(Vector3 _initialStart, Vector3 _initialEnd, Vector3 _halfWidth, Rect _uvRect, Color _initialColour, int _numPoints)
	{
		GameObject go = new GameObject("LineMesh");
		LineMesh lm = go.AddComponent<LineMesh>();

		lm.Initialise(_initialStart, _initialEnd, _halfWidth, _uvRect, (PackedColour) _initialColour, _numPoints, null);
		// This is set after Initialise, and SetAllVertices, SetLine and PointCount read it.
		lm.m_numPoints = _numPoints;

		return lm;
	}

	public Vector3[] AccessVertices()
	{
		// The data is marked dirty before the array is returned, so writes the caller makes
		// afterwards are still picked up.
		MarkDirty(DirtyFlags.Position | DirtyFlags.Normals);
		return m_vertices;
	}

	public Vector2[] AccessPackedColours()
	{
		MarkDirty(DirtyFlags.Colours);
		return m_colours;
	}

	public void SetPoint(int _pointIndex, Vector3 _point, PackedColour _colour)
	{
		// Point p owns vertices 2p and 2p + 1, so point 3 writes vertices 6 and 7. This overload
		// places both at the same spot, giving zero width there.
		int vertexIndex = _pointIndex * 2;

		m_vertices[vertexIndex + 0] = _point;
		m_vertices[vertexIndex + 1] = _point;

		m_colours[vertexIndex + 0] = _colour;
		m_colours[vertexIndex + 1] = _colour;

		MarkDirty(DirtyFlags.Position | DirtyFlags.Normals | DirtyFlags.Colours);
	}

	public void SetPoint(int _pointIndex, Vector3 _point, Vector3 _halfWidth, PackedColour _colour)
	{
		int vertexIndex = _pointIndex * 2;

		m_vertices[vertexIndex + 0] = _point - _halfWidth;
		m_vertices[vertexIndex + 1] = _point + _halfWidth;

		m_colours[vertexIndex + 0] = _colour;
		m_colours[vertexIndex + 1] = _colour;

		MarkDirty(DirtyFlags.Position | DirtyFlags.Normals | DirtyFlags.Colours);
	}

	public void SetAllVertices(Vector3 _point, PackedColour _colour)
	{
		int vertexIndex = 0;

		for (int it = 0; it < m_numPoints; ++it)
		{
			m_vertices[vertexIndex] = _point;
			m_colours[vertexIndex] = _colour;
			++vertexIndex;

			m_vertices[vertexIndex] = _point;
			m_colours[vertexIndex] = _colour;
			++vertexIndex;
		}

		MarkDirty(DirtyFlags.Position | DirtyFlags.Normals | DirtyFlags.Colours);
	}

	public void SetLine(Vector3 _start, Vector3 _end, float _halfWidth, PackedColour _colour)
	{
		Vector3 vec = _end - _start;
		// The offset is horizontal and at right angles to the line. For a vertical line the cross
		// product is zero, so the strip has no width.
		Vector3 normal = (Vector3.Cross(Vector3.up, vec).normalized) * _halfWidth;

		int vertexIndex = 0;
		for (int it = 0; it < m_numPoints; ++it)
		{
			// t runs from 0 at the first point to 1 at the last; with five points it takes 0,
			// 0.25, 0.5, 0.75 and 1.
			float t			= (float) it / (float)(m_numPoints - 1);
			Vector3 point	= Vector3.Lerp(_start, _end, t);

			m_vertices[vertexIndex]		= point - normal;
			m_colours[vertexIndex]		= _colour;
			++vertexIndex;

			m_vertices[vertexIndex]		= point + normal;
			m_colours[vertexIndex]		= _colour;
			++vertexIndex;
		}

		MarkDirty(DirtyFlags.Position | DirtyFlags.Normals | DirtyFlags.Colours);
	}

	public void SetLine(Vector3 _start, Vector3 _end, float _halfWidth, Color _startColour, Color _endColour)
	{
		Vector3 vec = _end - _start;
		Vector3 normal = (Vector3.Cross(Vector3.up, vec).normalized) * _halfWidth;

		int vertexIndex = 0;
		for (int it = 0; it < m_numPoints; ++it)
		{
			float t			= (float) it / (float)(m_numPoints - 1);
			Vector3 point	= Vector3.Lerp(_start, _end, t);
			// The colour blends along the line with the same t as the position.
			PackedColour col= (PackedColour) Color.Lerp(_startColour, _endColour, t);

			m_vertices[vertexIndex]		= point - normal;
			m_colours[vertexIndex]		= col;
			++vertexIndex;

			m_vertices[vertexIndex]		= point + normal;
			m_colours[vertexIndex]		= col;
			++vertexIndex;
		}

		MarkDirty(DirtyFlags.Position | DirtyFlags.Normals | DirtyFlags.Colours);
	}

	public int PointCount
	{
		get { return m_numPoints; }
	}
}
