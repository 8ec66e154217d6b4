// Stand-in for the game engine's Ray (UnityEngine), written for this project: only the members the scripts use.

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_origin;
		Vector3 m_direction;

		public Ray(Vector3 _origin, Vector3 _direction)
		{
			m_origin = _origin;
			m_direction = _direction.normalized;
		}

		public Vector3 origin
		{
			get { return m_origin; }
			set { m_origin = value; }
		}

		public Vector3 direction
		{
			get { return m_direction; }
			set { m_direction = value.normalized; }
		}

		public Vector3 GetPoint(float _distance)
		{
			return m_origin + m_direction * _distance;
		}

		public override string ToString()
		{
			return "Origin: " + m_origin + ", Dir: " + m_direction;
		}
	}
}
