using UnityEngine;
using System.Collections.Generic;

// One piece of track: a Hermite spline through its nodes (world space), t running from 0 at the
// first node to MaxT at the last. A spline joins the hub at its head (t = 0) and at its tail
// (t = MaxT); with no hub at the tail it loops onto its own start.
[AddComponentMenu("Track/Track Spline")]
public class TrackSpline : MonoBehaviour
{
	// Arc-length table entries per node segment
	const int c_reParamSteps = 8;

	static List<TrackSpline> s_all = new List<TrackSpline>();

	public TrackNode[] m_nodes;
	public TrackHub m_hubAtHead;
	public TrackHub m_hubAtTail;

	// Fraction of the half-width that spawning keeps inside, away from the rumble strips
	public float rumbleAvoidProp = 0.75f;

	TrackNodeCache[] m_cache;
	ReParamNode[] m_reParam;
	TrackLighting m_lighting;
	int m_waypoint = -1;
	bool m_reversed;

	// Every registered spline, in Index order (by name), as a new array each call
	public static TrackSpline[] All
	{
		get { return s_all.ToArray(); }
	}

	public static TrackSpline FindClosestToPoint(Vector3 _point)
	{
		TrackSpline closest = null;
		float closestDistSqr = float.MaxValue;

		foreach (TrackSpline spline in s_all)
		{
			if (spline.Nodes == null)
			{
				continue;
			}

			float t = spline.ClosestTTo(_point);
			float distSqr = (TrackUtilsBase.PointAtT(spline.m_cache, t) - _point).sqrMagnitude;
			if (distSqr < closestDistSqr)
			{
				closestDistSqr = distSqr;
				closest = spline;
			}
		}

		return closest;
	}

	void Awake()
	{
		m_lighting = GetComponent<TrackLighting>();

		// Sorted by name so that indices (recorded in ghosts) do not depend on load order
		int insertAt = s_all.Count;
		while (insertAt > 0 && string.CompareOrdinal(s_all[insertAt - 1].name, name) > 0)
		{
			--insertAt;
		}
		s_all.Insert(insertAt, this);

		BuildCache();
	}

	void OnDestroy()
	{
		s_all.Remove(this);
	}

	// Called by TrackUtils.ReverseTrack: the spline runs the other way over the same ground
	public void Reverse()
	{
		if (m_nodes != null)
		{
			System.Array.Reverse(m_nodes);

			// Turning each node about its up axis flips forward (and the tangent) and right, and
			// keeps up
			Quaternion turn = Quaternion.Euler(0.0f, 180.0f, 0.0f);
			foreach (TrackNode node in m_nodes)
			{
				node.rotation = node.rotation * turn;
			}
		}

		CoreUtils.Swap<TrackHub>(ref m_hubAtHead, ref m_hubAtTail);
		m_reversed = !m_reversed;

		BuildCache();
	}

	void BuildCache()
	{
		m_cache = null;
		m_reParam = null;

		if (m_nodes == null || m_nodes.Length < 2)
		{
			Debug.LogError("TrackSpline needs at least 2 nodes", this);
			return;
		}

		int numNodes = m_nodes.Length;
		TrackNodeCache[] cache = new TrackNodeCache[numNodes];
		for (int i = 0; i != numNodes; ++i)
		{
			TrackNode node = m_nodes[i];
			cache[i].m_position = node.position;
			cache[i].m_tangent = node.tangent;
			cache[i].m_up = node.up;
			cache[i].m_width = node.width;
		}

		// Arc length by Simpson's rule over each step
		int numEntries = (numNodes - 1) * c_reParamSteps + 1;
		ReParamNode[] reParam = new ReParamNode[numEntries];
		float step = 1.0f / c_reParamSteps;
		float s = 0.0f;
		float prevDsDt = TrackUtilsBase.DsDtAtT(cache, 0.0f);
		for (int i = 0; i != numEntries; ++i)
		{
			float t = i * step;
			float dsdt = TrackUtilsBase.DsDtAtT(cache, t);
			if (i > 0)
			{
				float midDsDt = TrackUtilsBase.DsDtAtT(cache, t - 0.5f * step);
				s += (step / 6.0f) * (prevDsDt + 4.0f * midDsDt + dsdt);
			}
			reParam[i].s = s;
			reParam[i].t = t;
			reParam[i].dsdt = dsdt;
			reParam[i].dtds = (dsdt > 0.0f) ? 1.0f / dsdt : 0.0f;
			prevDsDt = dsdt;
		}

		m_cache = cache;
		m_reParam = reParam;
	}

	TrackNodeCache[] Nodes
	{
		get
		{
			if (m_cache == null && m_nodes != null && m_nodes.Length >= 2)
			{
				BuildCache();
			}
			return m_cache;
		}
	}

	// -1 until it wakes
	public int Index { get { return s_all.IndexOf(this); } }

	// Lap waypoint set by FinishLine: 0, 2, 4... along the route, -1 on a parallel branch
	public int Waypoint
	{
		get { return m_waypoint; }
		set { m_waypoint = value; }
	}

	public TrackHub HubAtHead { get { return m_hubAtHead; } }

	public TrackHub HubAtTail { get { return m_hubAtTail; } }

	public TrackLighting Lighting { get { return m_lighting; } }

	public float MaxT { get { return m_nodes.Length - 1; } }

	// Arc length from head to tail
	public float Length
	{
		get
		{
			ReParamNode[] reParam = ReParamTable;
			return reParam[reParam.Length - 1].s;
		}
	}

	ReParamNode[] ReParamTable
	{
		get
		{
			if (Nodes == null)
			{
				return null;
			}
			return m_reParam;
		}
	}

	// Closest t on the whole spline
	public float ClosestTTo(Vector3 _point)
	{
		TrackNodeCache[] nodes = Nodes;
		ReParamNode[] reParam = m_reParam;

		float bestT = 0.0f;
		float bestDistSqr = float.MaxValue;
		for (int i = 0; i != reParam.Length; ++i)
		{
			float distSqr = (TrackUtilsBase.PointAtT(nodes, reParam[i].t) - _point).sqrMagnitude;
			if (distSqr < bestDistSqr)
			{
				bestDistSqr = distSqr;
				bestT = reParam[i].t;
			}
		}

		return TrackUtilsBase.ClosestTToPoint(nodes, _point, bestT, 1.0f / c_reParamSteps, 0.0f, MaxT);
	}

	// Closest t searched around a hint; the bounds may reach past either end, where the track
	// continues straight
	public float ClosestTTo(Vector3 _point, float _tHint, float _tHintSpread, float _tLowerBound, float _tUpperBound)
	{
		return TrackUtilsBase.ClosestTToPoint(Nodes, _point, _tHint, _tHintSpread, _tLowerBound, _tUpperBound);
	}

	public float ReParamTtoS(float _t)
	{
		return TrackUtilsBase.ReParamTtoS(ReParamTable, Mathf.Clamp(_t, 0.0f, MaxT));
	}

	public float ReParamStoT(float _s)
	{
		return TrackUtilsBase.ReParamStoT(ReParamTable, Mathf.Clamp(_s, 0.0f, Length));
	}

	// _normal is the unit sideways vector (to the right); the edges lie at +-_width along it
	public void InfoAtT(float _t, out Vector3 _point, out Vector3 _tangent, out Vector3 _normal, out float _width)
	{
		TrackUtilsBase.InfoAtT(Nodes, _t, out _point, out _tangent, out _normal, out _width);
	}

	public Vector3 UpAtT(float _t)
	{
		return TrackUtilsBase.UpAtT(Nodes, _t);
	}

	// Surface height above the spline at _widthProp across the track (-1 and 1 are the edges),
	// from the nodes' cross-sections
	public float HeightAt(float _t, float _widthProp)
	{
		int numNodes = m_nodes.Length;
		int i0 = Mathf.Clamp((int)_t, 0, numNodes - 2);
		float unitT = Mathf.Clamp01(_t - i0);

		// Reversed, the sideways axis points the other way over the same ground
		float x = m_reversed ? -_widthProp : _widthProp;

		TrackCrossSection cs0 = m_nodes[i0].crossSection;
		TrackCrossSection cs1 = m_nodes[i0 + 1].crossSection;
		float h0 = (cs0 != null) ? cs0.Evaluate(x) : 0.0f;
		float h1 = (cs1 != null) ? cs1.Evaluate(x) : 0.0f;

		return Mathf.Lerp(h0, h1, unitT);
	}
}
