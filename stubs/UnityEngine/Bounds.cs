// Stand-in for the game engine's Bounds (UnityEngine), written for this project: only the members the scripts use.

namespace UnityEngine
{
	// Plain fields (the engine has properties of the same names) so the resource loader can fill them.
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 _center, Vector3 _size)
		{
			center = _center;
			extents = _size * 0.5f;
		}

		public Vector3 size
		{
			get { return extents * 2f; }
			set { extents = value * 0.5f; }
		}

		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }

		public void SetMinMax(Vector3 _min, Vector3 _max)
		{
			extents = (_max - _min) * 0.5f;
			center = _min + extents;
		}

		public void Encapsulate(Vector3 _point)
		{
			SetMinMax(Vector3.Min(min, _point), Vector3.Max(max, _point));
		}

		public void Encapsulate(Bounds _bounds)
		{
			Encapsulate(_bounds.center - _bounds.extents);
			Encapsulate(_bounds.center + _bounds.extents);
		}

		public bool Contains(Vector3 _point)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			return _point.x >= lo.x && _point.x <= hi.x && _point.y >= lo.y && _point.y <= hi.y && _point.z >= lo.z && _point.z <= hi.z;
		}

		public bool Intersects(Bounds _bounds)
		{
			Vector3 lo = min;
			Vector3 hi = max;
			Vector3 otherLo = _bounds.min;
			Vector3 otherHi = _bounds.max;
			return lo.x <= otherHi.x && hi.x >= otherLo.x && lo.y <= otherHi.y && hi.y >= otherLo.y && lo.z <= otherHi.z && hi.z >= otherLo.z;
		}

		public override string ToString()
		{
			return "Center: " + center + ", Extents: " + extents;
		}
	}
}
