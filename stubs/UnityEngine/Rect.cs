// Stand-in for the game engine's Rect (UnityEngine), written for this project: only the members the scripts use.
using System.Globalization;

namespace UnityEngine
{
	// Plain fields (the engine has properties of the same names) so the resource loader can fill them.
	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float _left, float _top, float _width, float _height)
		{
			x = _left;
			y = _top;
			width = _width;
			height = _height;
		}

		public float xMin { get { return x; } }
		public float yMin { get { return y; } }
		public float xMax { get { return x + width; } }
		public float yMax { get { return y + height; } }
		public Vector2 center { get { return new Vector2(x + width * 0.5f, y + height * 0.5f); } }

		public bool Contains(Vector2 _point)
		{
			return _point.x >= xMin && _point.x < xMax && _point.y >= yMin && _point.y < yMax;
		}

		public bool Contains(Vector3 _point)
		{
			return _point.x >= xMin && _point.x < xMax && _point.y >= yMin && _point.y < yMax;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
		}
	}
}
