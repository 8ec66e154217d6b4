// Stand-in for the game engine's Plane (UnityEngine), written for this project: only the members the scripts use.

namespace UnityEngine
{
	public struct Plane
	{
		Vector3 m_normal;
		float m_distance;

		public Plane(Vector3 _inNormal, Vector3 _inPoint)
		{
			m_normal = _inNormal.normalized;
			m_distance = -Vector3.Dot(m_normal, _inPoint);
		}

		public Plane(Vector3 _inNormal, float _d)
		{
			m_normal = _inNormal.normalized;
			m_distance = _d;
		}

		public Vector3 normal
		{
			get { return m_normal; }
			set { m_normal = value; }
		}

		public float distance
		{
			get { return m_distance; }
			set { m_distance = value; }
		}

		public float GetDistanceToPoint(Vector3 _point)
		{
			return Vector3.Dot(m_normal, _point) + m_distance;
		}

		public bool GetSide(Vector3 _point)
		{
			return Vector3.Dot(m_normal, _point) + m_distance > 0f;
		}

		// False for a parallel ray or a plane behind the origin (then _enter is negative).
		public bool Raycast(Ray _ray, out float _enter)
		{
			float along = Vector3.Dot(_ray.direction, m_normal);
			float toPlane = -Vector3.Dot(_ray.origin, m_normal) - m_distance;
			if (Mathf.Approximately(along, 0f))
			{
				_enter = 0f;
				return false;
			}
			_enter = toPlane / along;
			return _enter > 0f;
		}
	}
}
