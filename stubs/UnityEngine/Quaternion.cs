// Stand-in for the game engine's Quaternion (UnityEngine), written for this project: only the members the scripts use.
using System;
using System.Globalization;

namespace UnityEngine
{
	public struct Quaternion
	{
		public const float kEpsilon = 1E-06f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float _x, float _y, float _z, float _w)
		{
			x = _x;
			y = _y;
			z = _z;
			w = _w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		// Degrees in [0, 360), for the rotation order Z, then X, then Y.
		public Vector3 eulerAngles
		{
			get
			{
				Quaternion q = Normalised(this);
				float m12 = 2f * (q.y * q.z - q.w * q.x);
				float ex, ey, ez;
				if (m12 < -0.999999f || m12 > 0.999999f)
				{
					// Gimbal lock: X is +-90 degrees, so all the roll goes into Y.
					ex = m12 < 0f ? Mathf.PI * 0.5f : -Mathf.PI * 0.5f;
					float m00 = 1f - 2f * (q.y * q.y + q.z * q.z);
					float m20 = 2f * (q.x * q.z - q.w * q.y);
					ey = Mathf.Atan2(-m20, m00);
					ez = 0f;
				}
				else
				{
					ex = (float)Math.Asin(-m12);
					float m02 = 2f * (q.x * q.z + q.w * q.y);
					float m22 = 1f - 2f * (q.x * q.x + q.y * q.y);
					float m10 = 2f * (q.x * q.y + q.w * q.z);
					float m11 = 1f - 2f * (q.x * q.x + q.z * q.z);
					ey = Mathf.Atan2(m02, m22);
					ez = Mathf.Atan2(m10, m11);
				}
				return new Vector3(WrapDegrees(ex * Mathf.Rad2Deg), WrapDegrees(ey * Mathf.Rad2Deg), WrapDegrees(ez * Mathf.Rad2Deg));
			}
		}

		public static Quaternion Euler(float _x, float _y, float _z)
		{
			float hx = _x * Mathf.Deg2Rad * 0.5f;
			float hy = _y * Mathf.Deg2Rad * 0.5f;
			float hz = _z * Mathf.Deg2Rad * 0.5f;
			Quaternion qx = new Quaternion(Mathf.Sin(hx), 0f, 0f, Mathf.Cos(hx));
			Quaternion qy = new Quaternion(0f, Mathf.Sin(hy), 0f, Mathf.Cos(hy));
			Quaternion qz = new Quaternion(0f, 0f, Mathf.Sin(hz), Mathf.Cos(hz));
			return qy * qx * qz;
		}

		public static Quaternion Euler(Vector3 _euler)
		{
			return Euler(_euler.x, _euler.y, _euler.z);
		}

		public static Quaternion AngleAxis(float _angle, Vector3 _axis)
		{
			Vector3 axis = _axis.normalized;
			if (axis.sqrMagnitude == 0f)
			{
				return identity;
			}
			float half = _angle * Mathf.Deg2Rad * 0.5f;
			float s = Mathf.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Mathf.Cos(half));
		}

		public void ToAngleAxis(out float _angle, out Vector3 _axis)
		{
			Quaternion q = Normalised(this);
			float w = Mathf.Clamp(q.w, -1f, 1f);
			_angle = 2f * (float)Math.Acos(w) * Mathf.Rad2Deg;
			float s = (float)Math.Sqrt(1.0 - w * w);
			if (s < 1E-06f)
			{
				_angle = 0f;
				_axis = new Vector3(1f, 0f, 0f);
				return;
			}
			_axis = new Vector3(q.x / s, q.y / s, q.z / s);
		}

		public static Quaternion LookRotation(Vector3 _forward)
		{
			return LookRotation(_forward, Vector3.up);
		}

		public static Quaternion LookRotation(Vector3 _forward, Vector3 _upwards)
		{
			Vector3 f = _forward.normalized;
			// A zero forward gives identity here without the warning Unity logs for a zero viewing
			// vector.
			if (f.sqrMagnitude == 0f)
			{
				return identity;
			}
			Vector3 r = Vector3.Cross(_upwards, f);
			if (r.sqrMagnitude < 1E-10f)
			{
				// The up vector is parallel to forward: take the shortest turn onto forward.
				return FromTo(Vector3.forward, f);
			}
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		public static Quaternion Inverse(Quaternion _q)
		{
			float n = Dot(_q, _q);
			if (n <= 0f)
			{
				return identity;
			}
			return new Quaternion(-_q.x / n, -_q.y / n, -_q.z / n, _q.w / n);
		}

		public static float Dot(Quaternion _a, Quaternion _b)
		{
			return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z + _a.w * _b.w;
		}

		public static Quaternion Lerp(Quaternion _a, Quaternion _b, float _t)
		{
			_t = Mathf.Clamp01(_t);
			float sign = Dot(_a, _b) < 0f ? -1f : 1f;
			Quaternion q = new Quaternion(
				_a.x + (sign * _b.x - _a.x) * _t,
				_a.y + (sign * _b.y - _a.y) * _t,
				_a.z + (sign * _b.z - _a.z) * _t,
				_a.w + (sign * _b.w - _a.w) * _t);
			return Normalised(q);
		}

		public static Quaternion Slerp(Quaternion _a, Quaternion _b, float _t)
		{
			_t = Mathf.Clamp01(_t);
			float cos = Dot(_a, _b);
			if (cos < 0f)
			{
				cos = -cos;
				_b = new Quaternion(-_b.x, -_b.y, -_b.z, -_b.w);
			}
			if (cos > 0.9995f)
			{
				return Lerp(_a, _b, _t);
			}
			double angle = Math.Acos(cos);
			double sin = Math.Sin(angle);
			float wa = (float)(Math.Sin((1.0 - _t) * angle) / sin);
			float wb = (float)(Math.Sin(_t * angle) / sin);
			return Normalised(new Quaternion(wa * _a.x + wb * _b.x, wa * _a.y + wb * _b.y, wa * _a.z + wb * _b.z, wa * _a.w + wb * _b.w));
		}

		public static Quaternion operator *(Quaternion _a, Quaternion _b)
		{
			return new Quaternion(
				_a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
				_a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
				_a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
				_a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
		}

		public static Vector3 operator *(Quaternion _q, Vector3 _v)
		{
			float x2 = _q.x * 2f;
			float y2 = _q.y * 2f;
			float z2 = _q.z * 2f;
			float xx = _q.x * x2;
			float yy = _q.y * y2;
			float zz = _q.z * z2;
			float xy = _q.x * y2;
			float xz = _q.x * z2;
			float yz = _q.y * z2;
			float wx = _q.w * x2;
			float wy = _q.w * y2;
			float wz = _q.w * z2;
			return new Vector3(
				(1f - (yy + zz)) * _v.x + (xy - wz) * _v.y + (xz + wy) * _v.z,
				(xy + wz) * _v.x + (1f - (xx + zz)) * _v.y + (yz - wx) * _v.z,
				(xz - wy) * _v.x + (yz + wx) * _v.y + (1f - (xx + yy)) * _v.z);
		}

		public static bool operator ==(Quaternion _a, Quaternion _b)
		{
			return Dot(_a, _b) > 1f - kEpsilon;
		}

		public static bool operator !=(Quaternion _a, Quaternion _b)
		{
			return !(_a == _b);
		}

		public override bool Equals(object _other)
		{
			if (!(_other is Quaternion))
			{
				return false;
			}
			Quaternion q = (Quaternion)_other;
			return x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}

		static Quaternion Normalised(Quaternion _q)
		{
			float n = (float)Math.Sqrt(Dot(_q, _q));
			if (n < 1E-10f)
			{
				return identity;
			}
			return new Quaternion(_q.x / n, _q.y / n, _q.z / n, _q.w / n);
		}

		static float WrapDegrees(float _angle)
		{
			_angle %= 360f;
			if (_angle < 0f)
			{
				_angle += 360f;
			}
			if (_angle >= 360f)
			{
				_angle -= 360f;
			}
			// Avoid -0.
			return _angle == 0f ? 0f : _angle;
		}

		// Shortest rotation taking unit vector _from onto unit vector _to.
		static Quaternion FromTo(Vector3 _from, Vector3 _to)
		{
			float d = Vector3.Dot(_from, _to);
			if (d < -0.999999f)
			{
				Vector3 axis = Vector3.Cross(Vector3.up, _from);
				if (axis.sqrMagnitude < 1E-10f)
				{
					axis = Vector3.Cross(Vector3.right, _from);
				}
				return AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(_from, _to);
			return Normalised(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		// Rotation whose matrix has the columns _right, _up and _forward (orthonormal).
		static Quaternion FromBasis(Vector3 _right, Vector3 _up, Vector3 _forward)
		{
			float m00 = _right.x, m01 = _up.x, m02 = _forward.x;
			float m10 = _right.y, m11 = _up.y, m12 = _forward.y;
			float m20 = _right.z, m21 = _up.z, m22 = _forward.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f)
			{
				float s = Mathf.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = Mathf.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = Mathf.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = Mathf.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalised(q);
		}
	}
}
