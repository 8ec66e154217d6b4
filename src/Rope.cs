using UnityEngine;

/// <summary>
/// The grapple rope, simulated on the ground plane (x, z) as a chain of particles: the first is
/// held at the vehicle's grapple gun, the last on the grapple point's rim, and the grapple force
/// pulls the chain straight. Heights are blended from the gun to the point when it is drawn.
/// </summary>
public class Rope
{
	private const float c_damping = 0.95f;
	private const int c_numIterations = 4;
	/// <summary>
	/// A grapple force of 50 or more holds the rope fully straight.
	/// </summary>
	private const float c_straightenPerForce = 1.0f / 50.0f;
	private const float c_halfWidth = 0.15f;

	private Vector2[]				m_positions;
	private Vector2[]				m_oldPositions;
	private RopeUpdateParams		m_updateParams;
	private RopeUpdateMeshParams	m_meshParams;

	public Rope(int _numParticles)
	{
		m_positions = new Vector2[_numParticles];
		m_oldPositions = new Vector2[_numParticles];
		m_updateParams.m_numParticles = (uint)_numParticles;
		m_meshParams.m_numParticles = (uint)_numParticles;
	}

	/// <summary>
	/// Lays the rope from _pos0 to _anchor, the vehicle end moving at _vel0 and the anchored end
	/// still.
	/// </summary>
	public void Init(Vector3 _pos0, Vector3 _vel0, Vector3 _anchor)
	{
		int last = m_positions.Length - 1;
		Vector2 pos0 = ToXZ(_pos0);
		Vector2 anchor = ToXZ(_anchor);
		Vector2 step = ToXZ(_vel0) * Time.fixedDeltaTime;
		for (int i = 0; i <= last; ++i)
		{
			float t = (last > 0) ? (float)i / last : 0.0f;
			m_positions[i] = Vector2.Lerp(pos0, anchor, t);
			m_oldPositions[i] = m_positions[i] - step * (1.0f - t);
		}
	}

	/// <summary>
	/// One fixed step. The rope's length follows the distance from the gun to the point's rim.
	/// </summary>
	public void Update(float _grappleForce, Vector3 _frontPos, ref Vector3 _grapplePointPos, float _grapplePointRadius)
	{
		int segments = Mathf.Max(1, m_positions.Length - 1);
		m_updateParams.m_pos0 = ToXZ(_frontPos);
		m_updateParams.m_pos1 = ToXZ(_grapplePointPos);
		m_updateParams.m_radius1 = _grapplePointRadius;
		m_updateParams.m_restLength = Mathf.Max(0.0f, (m_updateParams.m_pos1 - m_updateParams.m_pos0).magnitude - _grapplePointRadius) / segments;
		m_updateParams.m_straighten = Mathf.Clamp01(Mathf.Abs(_grappleForce) * c_straightenPerForce);
		Simulate(ref m_updateParams);
	}

	private void Simulate(ref RopeUpdateParams _params)
	{
		int last = (int)_params.m_numParticles - 1;

		for (int i = 0; i <= last; ++i)
		{
			Vector2 current = m_positions[i];
			m_positions[i] += (current - m_oldPositions[i]) * c_damping;
			m_oldPositions[i] = current;
		}

		for (int iteration = 0; iteration < c_numIterations; ++iteration)
		{
			Pin(ref _params, last);
			for (int i = 0; i < last; ++i)
			{
				Vector2 delta = m_positions[i + 1] - m_positions[i];
				float length = delta.magnitude;
				if (length > 0.0f)
				{
					Vector2 correction = delta * ((length - _params.m_restLength) / length * 0.5f);
					m_positions[i] += correction;
					m_positions[i + 1] -= correction;
				}
			}
		}
		Pin(ref _params, last);

		for (int i = 1; i < last; ++i)
		{
			Vector2 straight = Vector2.Lerp(m_positions[0], m_positions[last], (float)i / last);
			m_positions[i] = Vector2.Lerp(m_positions[i], straight, _params.m_straighten);
		}
	}

	/// <summary>
	/// Holds the first particle at the gun and the last on the rim of the grapple point, on the
	/// side facing the rope.
	/// </summary>
	private void Pin(ref RopeUpdateParams _params, int _last)
	{
		m_positions[0] = _params.m_pos0;
		if (_last > 0)
		{
			Vector2 fromPoint = m_positions[_last - 1] - _params.m_pos1;
			if (fromPoint.sqrMagnitude > 0.0f)
			{
				fromPoint.Normalize();
			}
			m_positions[_last] = _params.m_pos1 + fromPoint * _params.m_radius1;
		}
	}

	/// <summary>
	/// Writes the rope into _line (one point per particle) between the last two steps at
	/// _frameLerp, its first point at _renderPos0. Only the first _lengthProp of the rope is
	/// drawn, spread over all the points; heights run from _y0 to _y1 and the colour from _colour
	/// to white. A released rope fades as it draws back in.
	/// </summary>
	public void AddToLineMesh(LineMesh _line, float _frameLerp, float _y0, float _y1, float _lengthProp, bool _grappling, Vector3 _renderPos0, Color _colour)
	{
		m_meshParams.m_frameLerp = _frameLerp;
		m_meshParams.m_y0 = _y0;
		m_meshParams.m_y1 = _y1;
		m_meshParams.m_lengthProp = _lengthProp;
		m_meshParams.m_renderPos0 = ToXZ(_renderPos0);
		m_meshParams.m_colour = _colour;
		if (!_grappling)
		{
			m_meshParams.m_colour.a *= _lengthProp;
		}
		BuildMesh(_line, ref m_meshParams);
	}

	private void BuildMesh(LineMesh _line, ref RopeUpdateMeshParams _params)
	{
		int last = (int)_params.m_numParticles - 1;
		int numPoints = Mathf.Min(_line.PointCount, last + 1);
		Vector3 previous = Vector3.zero;
		Vector3 current = RopePoint(ref _params, 0.0f, last);
		for (int i = 0; i < numPoints; ++i)
		{
			Vector3 next = (i + 1 < numPoints) ? RopePoint(ref _params, (float)(i + 1) / (numPoints - 1), last) : current;
			Vector3 along = (i + 1 < numPoints) ? next - current : current - previous;
			Vector3 halfWidth = Vector3.Cross(Vector3.up, along).normalized * c_halfWidth;
			float t = (numPoints > 1) ? (float)i / (numPoints - 1) : 0.0f;
			_line.SetPoint(i, current, halfWidth, Color.Lerp(_params.m_colour, Color.white, t));
			previous = current;
			current = next;
		}
	}

	/// <summary>
	/// The point _t of the way along the drawn part of the rope.
	/// </summary>
	private Vector3 RopePoint(ref RopeUpdateMeshParams _params, float _t, int _last)
	{
		float index = _t * _params.m_lengthProp * _last;
		int i0 = Mathf.Min(Mathf.FloorToInt(index), Mathf.Max(0, _last - 1));
		int i1 = Mathf.Min(i0 + 1, _last);
		Vector2 p0 = RenderPosition(ref _params, i0);
		Vector2 p1 = RenderPosition(ref _params, i1);
		Vector2 p = Vector2.Lerp(p0, p1, index - i0);
		float y = Mathf.Lerp(_params.m_y0, _params.m_y1, (_last > 0) ? index / _last : 0.0f);
		return new Vector3(p.x, y, p.y);
	}

	private Vector2 RenderPosition(ref RopeUpdateMeshParams _params, int _index)
	{
		if (_index == 0)
		{
			return _params.m_renderPos0;
		}
		return Vector2.Lerp(m_oldPositions[_index], m_positions[_index], _params.m_frameLerp);
	}

	private static Vector2 ToXZ(Vector3 _v)
	{
		return new Vector2(_v.x, _v.z);
	}
}
