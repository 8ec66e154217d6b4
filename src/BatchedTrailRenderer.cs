/*
 * Draws trails as strips inside the batched line buffers. Each Trail handle forwards new points to
 * its owning renderer. The renderer moves that trail's vertex and colour pairs one slot toward the
 * tail, then writes the newest pair at the head. A trail is made with CreateTrail, fed with
 * AddParticle and released with Destroy.
 */
using UnityEngine;

[AddComponentMenu("Graphics/Batched Trail Renderer")]
public class BatchedTrailRenderer : BatchedLineRendererBase
{
	public class Trail : LineBase
	{
		#region Public methods
		public void AddParticle(Vector3 _point, Vector3 _halfWidth, Color _colour)
		{
			// Position reports the newest head point, not the oldest.
			m_position = _point;

			m_renderer.AddParticle(this, _point, _halfWidth, _colour);
		}

		public void Destroy()
		{
			if (m_renderer != null)
				m_renderer.DestroyLine(this);
		}
		#endregion

		#region Public properties
		public Vector3 Position { get { return m_position; } }
		#endregion

		#region Protected methods
		/// <summary>
		/// Once the renderer reference is cleared here, Destroy does nothing.
		/// </summary>
		public override void OnDestroy()
		{
			m_renderer = null;
		}
		#endregion

		#region Private member data
		private Vector3				m_position;
		private BatchedTrailRenderer m_renderer;
		#endregion

		#region Private constructor for instance creation
		internal Trail(BatchedTrailRenderer _renderer, Vector3 _position)
		{
			m_position = _position;
			m_renderer = _renderer;
		}
		#endregion
	}

	#region Public methods
	public Trail CreateTrail(Vector3 _initialPoint, Rect _uvRect, Color _initialColour, int _particleCount)
	{
		// A single-point trail starts with start and end at the same spot and zero width.
		return CreateTrail(_initialPoint, _initialPoint, Vector3.zero, _uvRect, _initialColour, _particleCount);
	}

	public Trail CreateTrail(Vector3 _initialStart, Vector3 _initialEnd, Vector3 _halfWidth, Rect _uvRect, Color _initialColour, int _particleCount)
	{
		Trail result = new Trail(this, _initialEnd);
		InitialiseLine(result, _initialStart, _initialEnd, _halfWidth, _uvRect, _initialColour, _particleCount, null);
		return result;
	}
	#endregion

	#region Private methods
	private void AddParticle(Trail _trail, Vector3 _point, Vector3 _halfWidth, Color _colour)
	{
		int vertexOffset = _trail.m_vertexOffset;
		int pointCount = _trail.m_pointCount;
		// Walks from tail to head, so each pair is copied before it is overwritten. With offset 10
		// and 4 points, pairs move 14→16, 12→14 and 10→12, which drops the old 16/17 pair, and
		// then 10/11 take the new point.
		for (int iVert = pointCount - 1; iVert > 0; --iVert)
		{
			int v0 = vertexOffset + (iVert << 1);
			int v1 = vertexOffset + (iVert << 1) + 1;
			m_vertices[v0] = m_vertices[v0 - 2];
			m_vertices[v1] = m_vertices[v1 - 2];
			m_colours[v0] = m_colours[v0 - 2];
			m_colours[v1] = m_colours[v1 - 2];
		}

		m_vertices[vertexOffset] = _point - _halfWidth;
		m_vertices[vertexOffset + 1] = _point + _halfWidth;
		m_colours[vertexOffset] = _colour;
		m_colours[vertexOffset + 1] = _colour;
		m_verticesDirty = true;
	}
	#endregion
}
