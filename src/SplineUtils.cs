using UnityEngine;

public static class SplineUtils
{
	// Cubic Hermite between p0 and p1 with tangents m0 and m1, for _t in 0..1
	public static Vector3 CubicHermite(Vector3 _p0, Vector3 _m0, Vector3 _p1, Vector3 _m1, float _t)
	{
		float t2 = _t * _t;
		float t3 = t2 * _t;

		float h00 = 2.0f * t3 - 3.0f * t2 + 1.0f;
		float h10 = t3 - 2.0f * t2 + _t;
		float h01 = -2.0f * t3 + 3.0f * t2;
		float h11 = t3 - t2;

		return _p0 * h00 + _m0 * h10 + _p1 * h01 + _m1 * h11;
	}

	// First derivative of CubicHermite with respect to _t
	public static Vector3 CubicHermiteDT(Vector3 _p0, Vector3 _m0, Vector3 _p1, Vector3 _m1, float _t)
	{
		float t2 = _t * _t;

		float h00 = 6.0f * t2 - 6.0f * _t;
		float h10 = 3.0f * t2 - 4.0f * _t + 1.0f;
		float h01 = -6.0f * t2 + 6.0f * _t;
		float h11 = 3.0f * t2 - 2.0f * _t;

		return _p0 * h00 + _m0 * h10 + _p1 * h01 + _m1 * h11;
	}

	// Second derivative of CubicHermite with respect to _t
	public static Vector3 CubicHermiteDT2(Vector3 _p0, Vector3 _m0, Vector3 _p1, Vector3 _m1, float _t)
	{
		float h00 = 12.0f * _t - 6.0f;
		float h10 = 6.0f * _t - 4.0f;
		float h01 = -12.0f * _t + 6.0f;
		float h11 = 6.0f * _t - 2.0f;

		return _p0 * h00 + _m0 * h10 + _p1 * h01 + _m1 * h11;
	}

	public static float CubicHermite1D(float _p0, float _m0, float _p1, float _m1, float _t)
	{
		float t2 = _t * _t;
		float t3 = t2 * _t;

		return _p0 * (2.0f * t3 - 3.0f * t2 + 1.0f) + _m0 * (t3 - 2.0f * t2 + _t) + _p1 * (-2.0f * t3 + 3.0f * t2) + _m1 * (t3 - t2);
	}
}
