// Stand-in for the game engine's Vector3 (UnityEngine), written for this project: only the members the scripts use.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector3
	{
		public const float kEpsilon = 1E-05f;

		public float x;
		public float y;
		public float z;

		public Vector3(float _x, float _y, float _z)
		{
			x = _x;
			y = _y;
			z = _z;
		}

		public Vector3(float _x, float _y)
		{
			x = _x;
			y = _y;
			z = 0f;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return Mathf.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { return Normalize(this); } }

		public void Normalize()
		{
			this = Normalize(this);
		}

		public static Vector3 Normalize(Vector3 _value)
		{
			float mag = _value.magnitude;
			return mag > kEpsilon ? _value / mag : zero;
		}

		public static float Dot(Vector3 _a, Vector3 _b)
		{
			return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z;
		}

		public static Vector3 Cross(Vector3 _a, Vector3 _b)
		{
			return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x);
		}

		public static Vector3 Scale(Vector3 _a, Vector3 _b)
		{
			return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z);
		}

		public static Vector3 Min(Vector3 _a, Vector3 _b)
		{
			return new Vector3(Mathf.Min(_a.x, _b.x), Mathf.Min(_a.y, _b.y), Mathf.Min(_a.z, _b.z));
		}

		public static Vector3 Max(Vector3 _a, Vector3 _b)
		{
			return new Vector3(Mathf.Max(_a.x, _b.x), Mathf.Max(_a.y, _b.y), Mathf.Max(_a.z, _b.z));
		}

		public static float Distance(Vector3 _a, Vector3 _b)
		{
			return (_a - _b).magnitude;
		}

		public static Vector3 Lerp(Vector3 _from, Vector3 _to, float _t)
		{
			_t = Mathf.Clamp01(_t);
			return new Vector3(_from.x + (_to.x - _from.x) * _t, _from.y + (_to.y - _from.y) * _t, _from.z + (_to.z - _from.z) * _t);
		}

		// Interpolates the direction along the arc and the length linearly, as the engine does.
		public static Vector3 Slerp(Vector3 _from, Vector3 _to, float _t)
		{
			_t = Mathf.Clamp01(_t);
			float fromMag = _from.magnitude;
			float toMag = _to.magnitude;
			if (fromMag < kEpsilon || toMag < kEpsilon)
			{
				return Lerp(_from, _to, _t);
			}
			Vector3 fromDir = _from / fromMag;
			Vector3 toDir = _to / toMag;
			float cos = Mathf.Clamp(Dot(fromDir, toDir), -1f, 1f);
			float angle = (float)Math.Acos(cos);
			Vector3 axis = Cross(fromDir, toDir);
			if (axis.sqrMagnitude < kEpsilon * kEpsilon)
			{
				if (cos > 0f)
				{
					return Lerp(_from, _to, _t);
				}
				// Opposite directions: turn about any axis perpendicular to the start.
				axis = Cross(fromDir, Mathf.Abs(fromDir.x) < 0.9f ? right : up);
			}
			Vector3 dir = Quaternion.AngleAxis(angle * _t * Mathf.Rad2Deg, axis) * fromDir;
			return dir * (fromMag + (toMag - fromMag) * _t);
		}

		public static float Angle(Vector3 _from, Vector3 _to)
		{
			return (float)Math.Acos(Mathf.Clamp(Dot(_from.normalized, _to.normalized), -1f, 1f)) * Mathf.Rad2Deg;
		}

		public static Vector3 operator +(Vector3 _a, Vector3 _b)
		{
			return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z);
		}

		public static Vector3 operator -(Vector3 _a, Vector3 _b)
		{
			return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z);
		}

		public static Vector3 operator -(Vector3 _a)
		{
			return new Vector3(-_a.x, -_a.y, -_a.z);
		}

		public static Vector3 operator +(Vector3 _a)
		{
			return _a;
		}

		public static Vector3 operator *(Vector3 _a, float _d)
		{
			return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d);
		}

		public static Vector3 operator *(float _d, Vector3 _a)
		{
			return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d);
		}

		public static Vector3 operator /(Vector3 _a, float _d)
		{
			return new Vector3(_a.x / _d, _a.y / _d, _a.z / _d);
		}

		public static bool operator ==(Vector3 _a, Vector3 _b)
		{
			return (_a - _b).sqrMagnitude < 9.99999944E-11f;
		}

		public static bool operator !=(Vector3 _a, Vector3 _b)
		{
			return !(_a == _b);
		}

		public override bool Equals(object _other)
		{
			if (!(_other is Vector3))
			{
				return false;
			}
			Vector3 v = (Vector3)_other;
			return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}
}
