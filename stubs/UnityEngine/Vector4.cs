// Stand-in for the game engine's Vector4 (UnityEngine), written for this project: only the members the scripts use.
using System.Globalization;

namespace UnityEngine
{
	public struct Vector4
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float _x, float _y, float _z, float _w)
		{
			x = _x;
			y = _y;
			z = _z;
			w = _w;
		}

		public static Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z + w * w; } }

		public static Vector4 operator +(Vector4 _a, Vector4 _b)
		{
			return new Vector4(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z, _a.w + _b.w);
		}

		public static Vector4 operator -(Vector4 _a, Vector4 _b)
		{
			return new Vector4(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z, _a.w - _b.w);
		}

		public static Vector4 operator *(Vector4 _a, float _d)
		{
			return new Vector4(_a.x * _d, _a.y * _d, _a.z * _d, _a.w * _d);
		}

		public static Vector4 operator /(Vector4 _a, float _d)
		{
			return new Vector4(_a.x / _d, _a.y / _d, _a.z / _d, _a.w / _d);
		}

		public static bool operator ==(Vector4 _a, Vector4 _b)
		{
			return (_a - _b).sqrMagnitude < 9.99999944E-11f;
		}

		public static bool operator !=(Vector4 _a, Vector4 _b)
		{
			return !(_a == _b);
		}

		public static implicit operator Vector4(Vector3 _v)
		{
			return new Vector4(_v.x, _v.y, _v.z, 0f);
		}

		public static implicit operator Vector3(Vector4 _v)
		{
			return new Vector3(_v.x, _v.y, _v.z);
		}

		public override bool Equals(object _other)
		{
			if (!(_other is Vector4))
			{
				return false;
			}
			Vector4 v = (Vector4)_other;
			return x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z) && w.Equals(v.w);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}
