/*
 * Rotates a vector that lies on one axis by a quaternion, using only the rotation-matrix column
 * that axis selects, and rescales a quaternion to unit length.
 */
using UnityEngine;

public static class QuaternionUtils
{
	// _q * new Vector3(0, 0, _z)
	public static Vector3 Mul00Z(this Quaternion _q, float _z)
	{
		Vector3 result;
		// These are the third rotation-matrix column of a unit-length _q, times _z. For example, a
		// 90 degree turn about y, (0, 0.7071, 0, 0.7071), gives x = 2 * 0.5 * _z and z = 1 - 2 *
		// 0.5 = 0, so (0, 0, 1) maps to (1, 0, 0).
		result.x = 2.0f * (_q.x * _q.z + _q.w * _q.y) * _z;
		result.y = 2.0f * (_q.y * _q.z - _q.w * _q.x) * _z;
		result.z = (1.0f - 2.0f * (_q.x * _q.x + _q.y * _q.y)) * _z;
		return result;
	}

	// _q * new Vector3(_x, 0, 0)
	public static Vector3 MulX00(this Quaternion _q, float _x)
	{
		Vector3 result;
		result.x = (1.0f - 2.0f * (_q.y * _q.y + _q.z * _q.z)) * _x;
		result.y = 2.0f * (_q.x * _q.y + _q.w * _q.z) * _x;
		result.z = 2.0f * (_q.x * _q.z - _q.w * _q.y) * _x;
		return result;
	}

	// _q * new Vector3(0, _y, 0)
	public static Vector3 Mul0Y0(this Quaternion _q, float _y)
	{
		Vector3 result;
		result.x = 2.0f * (_q.x * _q.y - _q.w * _q.z) * _y;
		result.y = (1.0f - 2.0f * (_q.x * _q.x + _q.z * _q.z)) * _y;
		result.z = 2.0f * (_q.y * _q.z + _q.w * _q.x) * _y;
		return result;
	}

	public static Quaternion Normalise(Quaternion _q)
	{
		float mag = Mathf.Sqrt(_q.x * _q.x + _q.y * _q.y + _q.z * _q.z + _q.w * _q.w);
		// A near-zero magnitude has no direction, so identity is returned rather than dividing by
		// almost zero.
		if (mag < Mathf.Epsilon)
		{
			return Quaternion.identity;
		}
		float invMag = 1.0f / mag;
		return new Quaternion(_q.x * invMag, _q.y * invMag, _q.z * invMag, _q.w * invMag);
	}

	// _v = _q * _v
	public static void QuaternionMul(ref Vector3 _v, ref Quaternion _q)
	{
		_v = _q * _v;
	}
}
