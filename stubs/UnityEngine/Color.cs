// Stand-in for the game engine's Color (UnityEngine), written for this project: only the members the scripts use.
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Defines no == or != operators, unlike the engine's Color, whose == compares approximately
	/// through Vector4. Equals here compares the four fields exactly.
	/// </summary>
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float _r, float _g, float _b, float _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public Color(float _r, float _g, float _b)
		{
			r = _r;
			g = _g;
			b = _b;
			a = 1f;
		}

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }

		public static Color Lerp(Color _a, Color _b, float _t)
		{
			_t = Mathf.Clamp01(_t);
			return new Color(_a.r + (_b.r - _a.r) * _t, _a.g + (_b.g - _a.g) * _t, _a.b + (_b.b - _a.b) * _t, _a.a + (_b.a - _a.a) * _t);
		}

		public static Color operator +(Color _a, Color _b)
		{
			return new Color(_a.r + _b.r, _a.g + _b.g, _a.b + _b.b, _a.a + _b.a);
		}

		public static Color operator -(Color _a, Color _b)
		{
			return new Color(_a.r - _b.r, _a.g - _b.g, _a.b - _b.b, _a.a - _b.a);
		}

		public static Color operator *(Color _a, Color _b)
		{
			return new Color(_a.r * _b.r, _a.g * _b.g, _a.b * _b.b, _a.a * _b.a);
		}

		public static Color operator *(Color _a, float _f)
		{
			return new Color(_a.r * _f, _a.g * _f, _a.b * _f, _a.a * _f);
		}

		public static Color operator *(float _f, Color _a)
		{
			return new Color(_a.r * _f, _a.g * _f, _a.b * _f, _a.a * _f);
		}

		public static Color operator /(Color _a, float _f)
		{
			return new Color(_a.r / _f, _a.g / _f, _a.b / _f, _a.a / _f);
		}

		public static implicit operator Vector4(Color _c)
		{
			return new Vector4(_c.r, _c.g, _c.b, _c.a);
		}

		public static implicit operator Color(Vector4 _v)
		{
			return new Color(_v.x, _v.y, _v.z, _v.w);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}
}
