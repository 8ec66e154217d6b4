using UnityEngine;

/// <summary>
/// A mark left on the ground: a strip that gains a point each time the wheel has moved a segment
/// from the last one. Ending it fades it out, then it goes back to its manager's pool.
/// </summary>
public class SkidMark : LineMeshBase
{
	private const int c_numPoints = 32;

	private float[]	m_alphas = new float[c_numPoints * 2];
	private int		m_numPoints;
	private bool	m_taken;
	private bool	m_active;
	private float	m_fadeTime;
	private float	m_fadeTimeLeft;

	internal static SkidMark Create(Transform _parent)
	{
		GameObject go = new GameObject("SkidMark");
		go.transform.parent = _parent;
		SkidMark skidMark = go.AddComponent<SkidMark>();
		skidMark.Initialise(Vector3.zero, Vector3.zero, Vector3.zero, new Rect(0.0f, 0.0f, 1.0f, 1.0f), PackedColour.transparentBlack, c_numPoints, (Material)Resources.Load("Materials/SkidMark"));
		go.active = false;
		return skidMark;
	}

	public bool IsActive
	{
		get { return m_active; }
	}

	internal bool IsFree
	{
		get { return !m_taken; }
	}

	internal void Take()
	{
		m_taken = true;
		m_numPoints = 0;
	}

	/// <summary>
	/// Starts the mark at _pos, _halfWidth to each side; the points not laid yet wait on it.
	/// </summary>
	public void Begin(Vector3 _pos, Vector3 _halfWidth, PackedColour _colour)
	{
		m_active = true;
		m_fadeTimeLeft = 0.0f;
		m_numPoints = 1;
		for (int i = 0; i < c_numPoints; ++i)
		{
			SetPair(i, _pos, _halfWidth, _colour);
		}
		MarkDirty(DirtyFlags.Position | DirtyFlags.Normals | DirtyFlags.Colours);
		gameObject.active = true;
	}

	/// <summary>
	/// Lays a point once _pos is _segmentSize from the last one. Returns true when the mark is
	/// full and should be ended.
	/// </summary>
	public bool NextPoint(Vector3 _pos, Vector3 _halfWidth, float _segmentSize, PackedColour _colour)
	{
		int last = (m_numPoints - 1) * 2;
		Vector3 lastPoint = (m_vertices[last] + m_vertices[last + 1]) * 0.5f;
		if ((_pos - lastPoint).sqrMagnitude < _segmentSize * _segmentSize)
		{
			return false;
		}
		if (m_numPoints >= c_numPoints)
		{
			return true;
		}

		// The rest of the strip waits on the newest point, so it stays collapsed.
		for (int i = m_numPoints; i < c_numPoints; ++i)
		{
			SetPair(i, _pos, _halfWidth, _colour);
		}
		++m_numPoints;
		MarkDirty(DirtyFlags.Position | DirtyFlags.Normals | DirtyFlags.Colours);
		return m_numPoints >= c_numPoints;
	}

	/// <summary>
	/// Fades the mark out over _fadeTime seconds, after which it is free again.
	/// </summary>
	public void End(float _fadeTime)
	{
		m_active = false;
		m_fadeTime = _fadeTime;
		m_fadeTimeLeft = _fadeTime;
		if (m_numPoints == 0 || _fadeTime <= 0.0f)
		{
			Release();
		}
	}

	private void SetPair(int _point, Vector3 _pos, Vector3 _halfWidth, PackedColour _colour)
	{
		int vertex = _point * 2;
		m_vertices[vertex]		= _pos - _halfWidth;
		m_vertices[vertex + 1]	= _pos + _halfWidth;
		m_colours[vertex]		= _colour;
		m_colours[vertex + 1]	= _colour;
		m_alphas[vertex]		= _colour.a;
		m_alphas[vertex + 1]	= _colour.a;
	}

	private void Update()
	{
		if (m_active || m_fadeTimeLeft <= 0.0f)
		{
			return;
		}

		m_fadeTimeLeft -= Time.deltaTime;
		if (m_fadeTimeLeft <= 0.0f)
		{
			Release();
			return;
		}

		float fade = m_fadeTimeLeft / m_fadeTime;
		for (int i = 0; i < m_colours.Length; ++i)
		{
			PackedColour colour = (PackedColour)m_colours[i];
			colour.a = m_alphas[i] * fade;
			m_colours[i] = colour;
		}
		MarkDirty(DirtyFlags.Colours);
	}

	private void Release()
	{
		m_fadeTimeLeft = 0.0f;
		m_numPoints = 0;
		m_taken = false;
		gameObject.active = false;
	}
}
