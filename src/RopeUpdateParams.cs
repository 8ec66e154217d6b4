/*
 * Bundles rope update inputs: particle count, rest length, straightening, radius and two end
 * positions.
 */
using UnityEngine;

public struct RopeUpdateParams
{
	public uint m_numParticles;
	public float m_restLength;
	public float m_straighten;
	public float m_radius1;
	public Vector2 m_pos0;
	public Vector2 m_pos1;
}
