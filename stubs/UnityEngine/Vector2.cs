// Stand-in for the game engine's Vector2 (UnityEngine), written for this project: only the members the scripts use.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float _x, float _y)
		{
			x = _x;
			y = _y;
		}

		public float this[int _index]
		{
			get
			{
				switch (_index)
				{
					case 0: return x;
					case 1: return y;
					default: throw new IndexOutOfRangeException("Invalid Vector2 index!");
				}
			}
			set
			{
				switch (_index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector2 index!");
				}
			}
		}

		public static Vector2 zero { get { return new Vector2(0f, 0f); } }
		public static Vector2 one { get { return new Vector2(1f, 1f); } }

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return Mathf.Sqrt(x * x + y * y); } }

		public Vector2 normalized
		{
			get
			{
				float mag = magnitude;
				return mag > 1E-05f ? this / mag : zero;
			}
		}

		public void Normalize()
		{
			this = normalized;
		}

		public static Vector2 Lerp(Vector2 _a, Vector2 _b, float _t)
		{
			_t = Mathf.Clamp01(_t);
			return new Vector2(_a.x + (_b.x - _a.x) * _t, _a.y + (_b.y - _a.y) * _t);
		}

		public static float Dot(Vector2 _a, Vector2 _b)
		{
			return _a.x * _b.x + _a.y * _b.y;
		}

		public static Vector2 Min(Vector2 _a, Vector2 _b)
		{
			return new Vector2(Mathf.Min(_a.x, _b.x), Mathf.Min(_a.y, _b.y));
		}

		public static Vector2 Max(Vector2 _a, Vector2 _b)
		{
			return new Vector2(Mathf.Max(_a.x, _b.x), Mathf.Max(_a.y, _b.y));
		}

		public static Vector2 operator +(Vector2 _a, Vector2 _b)
		{
			return new Vector2(_a.x + _b.x, _a.y + _b.y);
		}

		public static Vector2 operator -(Vector2 _a, Vector2 _b)
		{
			return new Vector2(_a.x - _b.x, _a.y - _b.y);
		}

		public static Vector2 operator -(Vector2 _a)
		{
			return new Vector2(-_a.x, -_a.y);
		}

		public static Vector2 operator *(Vector2 _a, float _d)
		{
			return new Vector2(_a.x * _d, _a.y * _d);
		}

		public static Vector2 operator *(float _d, Vector2 _a)
		{
			return new Vector2(_a.x * _d, _a.y * _d);
		}

		public static Vector2 operator /(Vector2 _a, float _d)
		{
			return new Vector2(_a.x / _d, _a.y / _d);
		}

		public static bool operator ==(Vector2 _a, Vector2 _b)
		{
			return (_a - _b).sqrMagnitude < 9.99999944E-11f;
		}

		public static bool operator !=(Vector2 _a, Vector2 _b)
		{
			return !(_a == _b);
		}

		public static implicit operator Vector2(Vector3 _v)
		{
			return new Vector2(_v.x, _v.y);
		}

		public static implicit operator Vector3(Vector2 _v)
		{
			return new Vector3(_v.x, _v.y, 0f);
		}

		public override bool Equals(object _other)
		{
			if (!(_other is Vector2))
			{
				return false;
			}
			Vector2 v = (Vector2)_other;
			return x.Equals(v.x) && y.Equals(v.y);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
		}
	}
}
