using UnityEngine;

public static class MathUtils
{
	public static int Clamp(int _value, int _min, int _max)
	{
		if (_value < _min)
		{
			return _min;
		}
		if (_value > _max)
		{
			return _max;
		}
		return _value;
	}

	// Wraps _value into [0, _length), negative values included.
	public static int Repeat(int _value, int _length)
	{
		int result = _value % _length;
		return (result < 0) ? result + _length : result;
	}

	// Heading of _v on the XZ plane in degrees: 0 along +z, 90 along +x.
	public static float AngleOnXZ(Vector3 _v)
	{
		return Mathf.Atan2(_v.x, _v.z) * Mathf.Rad2Deg;
	}
}
