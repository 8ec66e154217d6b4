using UnityEngine;

public class TrackUtilsBase
{
	// Distance between sample points when closest T to point search needs more accuracy
	public const float c_searchStep = 0.01f;

	// Maximum number of iterations for closest T search
	protected const int c_maxIterations = 16;

	// Threshold, adjust T if dist to point is closer by this much, allows early exit
	protected const float c_distThreshold = 0.01f;

	// When dsdt is below this value, track is considered to be a straight line, and curve is 0
	protected const float c_splineCurveThreshold = 0.0001f;

	// Struct used to store results of closest T to point tests
	protected struct CPData
	{
		public CPData(float _t, float _d)
		{
			t = _t;
			d = _d;
		}

		public float t;
		public float d;
	}

	// An appropriate comparison function for CPData struct
	protected static bool CPLess(CPData lhs, CPData rhs)
	{
		return lhs.d < rhs.d;
	}

	// Squared distance between two points in 3d space
	protected static float DistanceSqr(Vector3 _a, Vector3 _b)
	{
		float diff_x = _a.x - _b.x;
		float diff_y = _a.y - _b.y;
		float diff_z = _a.z - _b.z;

		return diff_x * diff_x + diff_y * diff_y + diff_z * diff_z;
	}

	// Clamps an index into a min/max range
	protected static int Clamp(int i, int min, int max)
	{
		return i < min ? min : i > max ? max : i;
	}


	// Returns point on spline defined by 2 nodes with 2 tangents given unit displacement between points
	public static Vector3 SplinePoint(
		Vector3 p0, Vector3 m0,
		Vector3 p1, Vector3 m1,
		float unitT)
	{
		return SplineUtils.CubicHermite(p0, m0, p1, m1, unitT);
	}

	// Returns tangent of point on spline defined by 2 nodes with 2 tangents given unit displacement between points
	public static Vector3 SplineTangent(
		Vector3 p0, Vector3 m0,
		Vector3 p1, Vector3 m1,
		float unitT)
	{
		return SplineUtils.CubicHermiteDT(p0, m0, p1, m1, unitT);
	}

	// Returns derivative of tangent of point on spline defined by 2 nodes with 2 tangents given unit displacement between points
	public static Vector3 SplineTangentDT(
		Vector3 p0, Vector3 m0,
		Vector3 p1, Vector3 m1,
		float unitT)
	{
		return SplineUtils.CubicHermiteDT2(p0, m0, p1, m1, unitT);
	}

	// Returns up direction on 'curved' ribbon with 2 given up vectors
	public static Vector3 SplineUp(
		Vector3 u0, Vector3 u1,
		float unitT)
	{
		// quintic smoothed out in the middle to reduce snapping from one node to the next
		float t = unitT * unitT * unitT * (unitT * (unitT * 6.0f - 15.0f) + 10.0f);

		return Vector3.Slerp(u0, u1, t);
	}

	// Returns normal direction point on ribbon defined by 2 nodes with 2 tangents and 2 up vectors
	public static Vector3 SplineNormal(
		Vector3 p0, Vector3 m0, Vector3 u0,
		Vector3 p1, Vector3 m1, Vector3 u1,
		float unitT)
	{
		Vector3 tangent = SplineUtils.CubicHermiteDT(p0, m0, p1, m1, unitT);

		Vector3 up = SplineUp(u0, u1, unitT);
		return SplineNormal(tangent, up);
	}

	// Returns normal direction of point on ribbon with given tangent and up vectors
	public static Vector3 SplineNormal(Vector3 tangent, Vector3 up)
	{
		// Cross order (up, tangent) sets which side the normal points to; swapping the arguments
		// flips the sign of SplineCurve.
		return Vector3.Cross(up, tangent).normalized;
	}

	// Returns width of point on ribbon defined by 2 nodes, given unit displacement
	public static float SplineWidth(float w0, float w1, float unitT)
	{
		return Mathf.Lerp(w0, w1, unitT);
	}

	// Returns roof height of point on ribbon defined by 2 nodes, given unit displacement
	public static float SplineRoofHeight(float _rh0, float _rh1, float _unitT)
	{
		return Mathf.Lerp(_rh0, _rh1, _unitT);
	}

	// Returns amount s increases for each step down the ribbon
	public static float SplineDsDt(Vector3 p0, Vector3 m0, Vector3 p1, Vector3 m1, float unitT)
	{
		return SplineUtils.CubicHermiteDT(p0, m0, p1, m1, unitT).magnitude;
	}

	// Returns curvature of point on ribbon defined by 2 nodes, given unit displacement
	public static float SplineCurve(
		Vector3 p0, Vector3 m0, Vector3 u0,
		Vector3 p1, Vector3 m1, Vector3 u1,
		float unitT)
	{
		Vector3 normal = SplineNormal(p0, m0, u0, p1, m1, u1, unitT);

		Vector3 dt2 = SplineUtils.CubicHermiteDT2(p0, m0, p1, m1, unitT);
		float dsdt = SplineDsDt(p0, m0, p1, m1, unitT);

		// Near-zero speed along the spline would blow up the division, so such points report zero
		// curvature.
		if (dsdt > c_splineCurveThreshold)
		{
			// Only one division by ds/dt is applied, so the result is scaled by the parameter
			// speed and is not the unit-length curvature.
			dt2 /= dsdt;

			return Vector3.Dot(dt2, normal);
		}
		else
		{
			return 0.0f;
		}
	}

	// Cache index and unit t between indexed points as internal structure
	public struct NodeInfo
	{
		public int i0;
		public float unitT;
	}

	// Returns NodeInfo for the given track and s
	// Tells you which 2 nodes t lies between and a normalized t between them both
	private static NodeInfo NodeInfoAtT(int numNodes, float t)
	{
		NodeInfo ni;

		// Truncation toward zero picks the segment; t of 2.7 with 5 nodes gives i0 = 2 and unitT =
		// 0.7. The clamp to numNodes - 2 keeps i0 + 1 a valid index, so t beyond the last node
		// lands on the final segment with unitT clamped to 1. At least 2 nodes are required.
		int int_t = (int)t;
		ni.i0 = Clamp(int_t, 0, numNodes - 2);

		// Clamping keeps negative t at the start of segment 0 rather than extrapolating; with 5
		// nodes, t of 6.3 gives i0 = 3 and unitT = 1.
		ni.unitT = Mathf.Clamp01(t - ni.i0);

		return ni;
	}

	// Returns point on spline at t (unit s)
	public static Vector3 PointAtT(TrackNodeCache[] nodes, float t)
	{
		NodeInfo ni = NodeInfoAtT(nodes.Length, t);

		return SplineUtils.CubicHermite(
			nodes[ni.i0].m_position, nodes[ni.i0].m_tangent,
			nodes[ni.i0 + 1].m_position, nodes[ni.i0 + 1].m_tangent,
			ni.unitT
		);
	}

	// Returns tangent direction at t along spline (unit s)
	public static Vector3 TangentAtT(TrackNodeCache[] nodes, float t)
	{
		NodeInfo ni = NodeInfoAtT(nodes.Length, t);

		return SplineUtils.CubicHermiteDT(
			nodes[ni.i0].m_position, nodes[ni.i0].m_tangent,
			nodes[ni.i0 + 1].m_position, nodes[ni.i0 + 1].m_tangent,
			ni.unitT
		);
	}

	// Returns derivative of tangent at t (unit s)
	public static Vector3 TangentDTAtT(TrackNodeCache[] nodes, float t)
	{
		NodeInfo ni = NodeInfoAtT(nodes.Length, t);

		return SplineUtils.CubicHermiteDT2(
			nodes[ni.i0].m_position, nodes[ni.i0].m_tangent,
			nodes[ni.i0 + 1].m_position, nodes[ni.i0 + 1].m_tangent,
			ni.unitT
		);
	}

	// Returns up direction of curved ribbon at t (unit s)
	public static Vector3 UpAtT(TrackNodeCache[] nodes, float t)
	{
		NodeInfo ni = NodeInfoAtT(nodes.Length, t);

		return SplineUp(nodes[ni.i0].m_up, nodes[ni.i0 + 1].m_up, ni.unitT);
	}

	// Returns normal direction of ribbon at t (unit s)
	public static Vector3 NormalAtT(TrackNodeCache[] nodes, float t)
	{
		NodeInfo ni = NodeInfoAtT(nodes.Length, t);

		return SplineNormal(
			nodes[ni.i0].m_position, nodes[ni.i0].m_tangent, nodes[ni.i0].m_up,
			nodes[ni.i0 + 1].m_position, nodes[ni.i0 + 1].m_tangent, nodes[ni.i0 + 1].m_up,
			ni.unitT
		);
	}

	// Returns distance travelled about spline as t increases by 1
	public static float DsDtAtT(TrackNodeCache[] nodes, float t)
	{
		NodeInfo ni = NodeInfoAtT(nodes.Length, t);

		return SplineDsDt(
			nodes[ni.i0].m_position, nodes[ni.i0].m_tangent,
			nodes[ni.i0 + 1].m_position, nodes[ni.i0 + 1].m_tangent,
			ni.unitT
		);
	}

	// Returns curvature of ribbon at t (unit s)
	public static float CurveAtT(TrackNodeCache[] nodes, float t)
	{
		NodeInfo ni = NodeInfoAtT(nodes.Length, t);

		return SplineCurve(
			nodes[ni.i0].m_position, nodes[ni.i0].m_tangent, nodes[ni.i0].m_up,
			nodes[ni.i0 + 1].m_position, nodes[ni.i0 + 1].m_tangent, nodes[ni.i0 + 1].m_up,
			ni.unitT
		);
	}

	// Convenience method, combines above methods, good to use this if you need to know multiple values at the same t because it only does the lookup once
	public static void InfoAtT(TrackNodeCache[] nodes, float t, out Vector3 o_point, out Vector3 o_tangent, out Vector3 o_normal, out float o_width)
	{
		NodeInfo ni = NodeInfoAtT(nodes.Length, t);

		int i0 = ni.i0;
		int i1 = ni.i0 + 1;

		o_point = SplineUtils.CubicHermite(nodes[i0].m_position, nodes[i0].m_tangent, nodes[i1].m_position, nodes[i1].m_tangent, ni.unitT);

		Vector3 tangent = SplineUtils.CubicHermiteDT(nodes[i0].m_position, nodes[i0].m_tangent, nodes[i1].m_position, nodes[i1].m_tangent, ni.unitT);

		Vector3 up = SplineUp(nodes[i0].m_up, nodes[i1].m_up, ni.unitT);

		o_tangent = tangent;
		o_normal = SplineNormal(tangent, up);
		o_width = SplineWidth(nodes[i0].m_width, nodes[i1].m_width, ni.unitT);
	}

	// Squared distance between point in space and closest point on spline to given t (unit s)
	private static float DVal(TrackNodeCache[] _nodes, Vector3 _point, float _t)
	{
		// Outside [0, last node] the track is extended as a straight line along the end tangent,
		// so the search can step past either end and still get a distance that varies smoothly.
		float track_end_t = _nodes.Length - 1;

		Vector3 p;

		if (_t < 0)
		{
			p = _nodes[0].m_position + (_nodes[0].m_tangent * _t);
		}
		else if (_t > track_end_t)
		{
			int end_idx = _nodes.Length - 1;
			p = _nodes[end_idx].m_position + (_nodes[end_idx].m_tangent * (_t - track_end_t));
		}
		else
		{
			p = PointAtT(_nodes, _t);
		}

		return DistanceSqr(_point, p);
	}

	// Derivative of squared distance between point in space and closest point on spline to given t (unit s)
	private static float DValDT(TrackNodeCache[] _nodes, Vector3 _point, float _t)
	{
		NodeInfo ni = NodeInfoAtT(_nodes.Length, _t);

		int i0 = ni.i0;
		int i1 = ni.i0 + 1;

		Vector3 p = SplineUtils.CubicHermite(_nodes[i0].m_position, _nodes[i0].m_tangent, _nodes[i1].m_position, _nodes[i1].m_tangent, ni.unitT);
		Vector3 dp = SplineUtils.CubicHermiteDT(_nodes[i0].m_position, _nodes[i0].m_tangent, _nodes[i1].m_position, _nodes[i1].m_tangent, ni.unitT);

		// Sum of (p - point)·dp times 2 is the derivative of |p - point|^2 with respect to t.
		// Unlike DVal this clamps t onto the spline, so there is no straight-line extension.
		Vector3 tmp = Vector3.Scale(p, dp) - Vector3.Scale(_point, dp);

		return 2.0f * (tmp.x + tmp.y + tmp.z);
	}

	// Derivative and second derivative of squared distance between point in space and closest point on spline to given t (unit s)
	private static void DValDT_DValDT2(TrackNodeCache[] _nodes, Vector3 _point, float _t, out float o_dValDT, out float o_dValDT2)
	{
		NodeInfo ni = NodeInfoAtT(_nodes.Length, _t);

		int i0 = ni.i0;
		int i1 = ni.i0 + 1;

		Vector3 p = SplineUtils.CubicHermite(_nodes[i0].m_position, _nodes[i0].m_tangent, _nodes[i1].m_position, _nodes[i1].m_tangent, ni.unitT);
		Vector3 dp = SplineUtils.CubicHermiteDT(_nodes[i0].m_position, _nodes[i0].m_tangent, _nodes[i1].m_position, _nodes[i1].m_tangent, ni.unitT);
		Vector3 dp2 = SplineUtils.CubicHermiteDT2(_nodes[i0].m_position, _nodes[i0].m_tangent, _nodes[i1].m_position, _nodes[i1].m_tangent, ni.unitT);

		Vector3 tmp = Vector3.Scale(p, dp) - Vector3.Scale(_point, dp);
		// The second derivative adds |dp|^2 to (p - point)·dp2, by the product rule.
		Vector3 tmp2 = Vector3.Scale(dp, dp) + Vector3.Scale(p, dp2) - Vector3.Scale(_point, dp2);

		o_dValDT = 2.0f * (tmp.x + tmp.y + tmp.z);
		o_dValDT2 = 2.0f * (tmp2.x + tmp2.y + tmp2.z);
	}

	// Used by ClosestToPoint to resolve closest t through Newtons method
	private static float NextSNewton(TrackNodeCache[] _nodes, CPData _cpData0, Vector3 _point)
	{
		float t = _cpData0.t;

		float dval; float dval2;
		DValDT_DValDT2(_nodes, _point, t, out dval, out dval2);

		// Newton step on the derivative of the distance. dval2 of zero gives an infinite or NaN t,
		// which the caller clamps or rejects because it gives no improvement.
		return t - (dval / dval2);
	}

	// Returns the T that corresponds to the closest point to the given position
	public static float ClosestTToPoint(TrackNodeCache[] _nodes, Vector3 _point, float _tHint, float _tHintSpread, float _tLowerBound, float _tUpperBound)
	{
		CPData3 data;

		// The three starting samples bracket the hint. The hint itself is not clamped, so it may
		// lie outside the bounds.
		float t0 = Mathf.Clamp(_tHint - _tHintSpread, _tLowerBound, _tUpperBound);
		float t1 = _tHint;
		float t2 = Mathf.Clamp(_tHint + _tHintSpread, _tLowerBound, _tUpperBound);

		float d0 = DVal(_nodes, _point, t0);
		float d1 = DVal(_nodes, _point, t1);
		float d2 = DVal(_nodes, _point, t2);

		data.m_0 = new CPData(t0, d0);
		data.m_1 = new CPData(t1, d1);
		data.m_2 = new CPData(t2, d2);

		// After the sort m_0 is the closest sample and m_2 the farthest, so each stage below
		// replaces or refines the right entry.
		data.Sort();

		int iteration = 0;

		// So long as we're getting improvements, and we're not doing too many iterations
		while (iteration < c_maxIterations)
		{
			iteration++;
			float nextT = NextSQuadratic(data);
			nextT = Mathf.Clamp(nextT, _tLowerBound, _tUpperBound);
			float nextD = DVal(_nodes, _point, nextT);

			if (nextD < data.m_2.d - c_distThreshold)
			{
				data.m_2 = new CPData(nextT, nextD);
				data.Sort();
			}
			else
			{
				break;
			}
		}

		// Second stage refines the best sample with Newton steps, using whatever iterations the
		// quadratic stage left over.
		while (iteration < c_maxIterations)
		{
			iteration++;
			float nextT = NextSNewton(_nodes, data.m_0, _point);
			nextT = Mathf.Clamp(nextT, _tLowerBound, _tUpperBound);
			float nextD = DVal(_nodes, _point, nextT);

			if (nextD < data.m_0.d - c_distThreshold)
			{
				data.m_0 = new CPData(nextT, nextD);
			}
			else
			{
				break;
			}
		}

		// Last stage walks in fixed c_searchStep increments downhill, with the direction taken
		// from the sign of the derivative, until there is no improvement or the shared iteration
		// budget is used up.
		float delta_t = DValDT(_nodes, _point, data.m_0.t) > 0.0f ? -c_searchStep : c_searchStep;

		while (iteration < c_maxIterations)
		{
			iteration++;
			float nextT = data.m_0.t + delta_t;
			nextT = Mathf.Clamp(nextT, _tLowerBound, _tUpperBound);
			float nextD = DVal(_nodes, _point, nextT);

			if (nextD < data.m_0.d - c_distThreshold)
			{
				data.m_0 = new CPData(nextT, nextD);
			}
			else
			{
				break;
			}
		}

		return data.m_0.t;
	}

	// Returns t for a given s in the reparam tables
	public static float ReParamStoT(ReParamNode[] nodes, float clampedS)
	{
		int i1 = 1;
		// Linear scan for the first node with s >= clampedS. The input must already lie within the
		// table range, or the scan runs off the end. It starts at 1 so that i0 is never negative.
		for (; nodes[i1].s < clampedS; ++i1)
		{
		}

		int i0 = i1 - 1;
		float s0 = nodes[i0].s;
		float s1 = nodes[i1].s;
		float distance = s1 - s0;

		// Two equal consecutive s values make distance zero, which makes this division undefined.
		float inBetweenVal = (clampedS - s0) / distance;
		// Tangents are scaled by the segment length because the Hermite basis expects derivatives
		// per unit of the normalised parameter.
		float t = SplineUtils.CubicHermite1D(nodes[i0].t, nodes[i0].dtds * distance, nodes[i1].t, nodes[i1].dtds * distance, inBetweenVal);

		return t;
	}

	// Returns s for a given t in the reparam tables
	public static float ReParamTtoS(ReParamNode[] nodes, float clampedT)
	{
		int i1 = 1;
		for (; nodes[i1].t < clampedT; ++i1)
		{
		}

		int i0 = i1 - 1;
		float t_0 = nodes[i0].t;
		float t_1 = nodes[i1].t;
		float distance = t_1 - t_0;

		float inBetweenVal = (clampedT - t_0) / distance;
		float s = SplineUtils.CubicHermite1D(nodes[i0].s, nodes[i0].dsdt * distance, nodes[i1].s, nodes[i1].dsdt * distance, inBetweenVal);

		return s;
	}

	// Used by ClosestToPoint to resolve closest t through quadratic search
	protected static float NextSQuadratic(CPData3 cpData)
	{
		float a0 = cpData.m_0.t * cpData.m_0.t;
		float a1 = cpData.m_1.t * cpData.m_1.t;
		float a2 = cpData.m_2.t * cpData.m_2.t;

		float na0 = a1 - a2;
		float na1 = a2 - a0;
		float na2 = a0 - a1;

		float nb0 = cpData.m_1.t - cpData.m_2.t;
		float nb1 = cpData.m_2.t - cpData.m_0.t;
		float nb2 = cpData.m_0.t - cpData.m_1.t;

		// Vertex of the parabola through three (t, d) samples: t = 0.5 * sum((tj^2 - tk^2) d) /
		// sum((tj - tk) d). Collinear samples make d zero, and the caller then clamps the result
		// to the bounds.
		float n = na0 * cpData.m_0.d + na1 * cpData.m_1.d + na2 * cpData.m_2.d;
		float d = nb0 * cpData.m_0.d + nb1 * cpData.m_1.d + nb2 * cpData.m_2.d;

		return 0.5f * (n / d);
	}

	// struct containing 3 CPData structs - used by ClosestTToPoint
	protected struct CPData3
	{
		public CPData m_0;
		public CPData m_1;
		public CPData m_2;

		// Sorts entries so that m_0 holds the smallest distance and m_2 the largest
		public void Sort()
		{
			// swap 0/1
			if (CPLess(m_1, m_0))
			{
				CPData tmp = m_0;
				m_0 = m_1;
				m_1 = tmp;
			}

			// move 2 to correct location
			if (CPLess(m_2, m_1))
			{
				CPData tmp = m_1;
				m_1 = m_2;
				m_2 = tmp;

				// check 0 isn't greater than 1
				if (CPLess(m_1, m_0))
				{
					tmp = m_0;
					m_0 = m_1;
					m_1 = tmp;
				}
			}
		}
	}
}
