using UnityEngine;

// A TrackNode in the form the spline maths reads: world position, tangent (forward times
// tangent scale), up and half-width.
public struct TrackNodeCache
{
	public Vector3 m_position;
	public Vector3 m_tangent;
	public Vector3 m_up;
	public float m_width;
}
