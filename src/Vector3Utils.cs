using UnityEngine;

public static class Vector3Utils
{
	public static Vector3 LerpNoClamp(Vector3 _a, Vector3 _b, float _t)
	{
		return new Vector3(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t, _a.z + (_b.z - _a.z) * _t);
	}

	// Normalises in place; a vector too short to normalise becomes zero.
	public static void Normalise(ref Vector3 _v)
	{
		float mag = Mathf.Sqrt(_v.x * _v.x + _v.y * _v.y + _v.z * _v.z);
		if (mag > 1e-05f)
		{
			float invMag = 1.0f / mag;
			_v.x *= invMag;
			_v.y *= invMag;
			_v.z *= invMag;
		}
		else
		{
			_v = Vector3.zero;
		}
	}
}
