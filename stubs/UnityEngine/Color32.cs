// Stand-in for the game engine's Color32 (UnityEngine), written for this project: only the members the scripts use.

namespace UnityEngine
{
	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte _r, byte _g, byte _b, byte _a)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public static implicit operator Color(Color32 _c)
		{
			return new Color(_c.r / 255f, _c.g / 255f, _c.b / 255f, _c.a / 255f);
		}

		// Truncates, as the engine's 4.x conversion does.
		public static implicit operator Color32(Color _c)
		{
			return new Color32((byte)(Mathf.Clamp01(_c.r) * 255f), (byte)(Mathf.Clamp01(_c.g) * 255f), (byte)(Mathf.Clamp01(_c.b) * 255f), (byte)(Mathf.Clamp01(_c.a) * 255f));
		}

		public override string ToString()
		{
			return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a);
		}
	}
}
