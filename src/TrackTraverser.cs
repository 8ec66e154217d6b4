using UnityEngine;

// Keeps a place on the track network (a spline and t, or a hub, t and sector) and moves it
// forward to the place nearest a target point, from a spline's tail into its hub, across the hub
// and out along the outgoing spline the target lies toward, or round a looping spline.
public class TrackTraverser
{
	// Search window around the current t on a spline
	const float c_searchSpread = 0.1f;
	const float c_searchRange = 1.0f;

	// Pieces crossed in one move at most
	const int c_maxSteps = 4;

	TrackSpline m_spline;
	TrackHub m_hub;
	float m_t;
	int m_sector;

	public TrackTraverser(Vector3 _start)
	{
		m_spline = TrackSpline.FindClosestToPoint(_start);
		if (m_spline != null)
		{
			m_t = m_spline.ClosestTTo(_start);
		}
	}

	public void Move(Vector3 _target)
	{
		for (int step = 0; step != c_maxSteps; ++step)
		{
			bool moveOn = (m_spline != null) ? MoveOnSpline(_target) : (m_hub != null) && MoveOnHub(_target);
			if (!moveOn)
			{
				break;
			}
		}
	}

	// Returns true when the place has passed onto another piece and must move again
	bool MoveOnSpline(Vector3 _target)
	{
		float maxT = m_spline.MaxT;
		float t = m_spline.ClosestTTo(_target, m_t, c_searchSpread, m_t - c_searchRange, m_t + c_searchRange);

		if (t > maxT)
		{
			TrackHub hub = m_spline.HubAtTail;
			if (hub == null)
			{
				m_t = t - maxT;
				return false;
			}

			m_sector = hub.SectorOf(m_spline, false);
			m_hub = hub;
			m_spline = null;
			m_t = 0.0f;
			return true;
		}

		if (t < 0.0f)
		{
			// Backwards only wraps round a looping spline; at a hub it stops at the head
			m_t = (m_spline.HubAtHead == null) ? t + maxT : 0.0f;
			return false;
		}

		m_t = t;
		return false;
	}

	bool MoveOnHub(Vector3 _target)
	{
		Vector3 offset = _target - m_hub.transform.position;
		float radius = m_hub.Radius;

		if (!m_hub.IsSectorOutgoing(m_sector))
		{
			float t = m_hub.TAlongSector(m_sector, Vector3.Dot(offset, m_hub.SectorDirection(m_sector)));
			if (t < radius)
			{
				m_t = Mathf.Max(t, m_t);
				return false;
			}

			// Past the centre: out through the outgoing sector the target lies most toward
			if (offset.sqrMagnitude < 1e-6f)
			{
				offset = -m_hub.SectorDirection(m_sector);
			}
			int outSector = -1;
			float bestAlong = float.MinValue;
			for (int i = 0; i != m_hub.NumSectors; ++i)
			{
				float along = Vector3.Dot(offset, m_hub.SectorDirection(i));
				if (m_hub.IsSectorOutgoing(i) && along > bestAlong)
				{
					bestAlong = along;
					outSector = i;
				}
			}
			if (outSector < 0)
			{
				// A dead end: stay at the centre
				m_t = radius;
				return false;
			}
			m_sector = outSector;
		}

		float outT = Mathf.Max(m_hub.TAlongSector(m_sector, Vector3.Dot(offset, m_hub.SectorDirection(m_sector))), radius);
		if (outT <= 2.0f * radius)
		{
			m_t = Mathf.Max(outT, m_t);
			return false;
		}

		m_spline = m_hub.SplineAtSector(m_sector);
		m_hub = null;
		m_t = 0.0f;
		return true;
	}

	public void GetInfo(out Vector3 _point, out Vector3 _tangent, out Vector3 _normal, out float _width)
	{
		if (m_spline != null)
		{
			m_spline.InfoAtT(m_t, out _point, out _tangent, out _normal, out _width);
		}
		else
		{
			m_hub.InfoAt(m_t, m_sector, out _point, out _tangent, out _normal, out _width);
		}
	}

	public Vector3 GetUp()
	{
		return (m_spline != null) ? m_spline.UpAtT(m_t) : m_hub.transform.up;
	}

	public float GetHeight(float _widthProp)
	{
		return (m_spline != null) ? m_spline.HeightAt(m_t, _widthProp) : m_hub.HeightAt(_widthProp);
	}

	public TrackSpline CurrentTrackSpline { get { return m_spline; } }

	public TrackHub CurrentTrackHub { get { return m_hub; } }

	public float CurrentT { get { return m_t; } }

	public int CurrentHubSector { get { return m_sector; } }

	public TrackLocation Location
	{
		get { return (m_spline != null) ? new TrackLocation(m_spline, m_t) : new TrackLocation(m_hub, m_t, m_sector); }
	}
}
