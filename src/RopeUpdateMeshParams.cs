/*
 * Bundles per-call rope mesh settings: particle count, frame lerp, heights, length proportion,
 * start position, colour.
 */
using UnityEngine;

public struct RopeUpdateMeshParams
{
	public uint m_numParticles;
	public float m_frameLerp;
	public float m_y0;
	public float m_y1;
	public float m_lengthProp;
	public Vector2 m_renderPos0;
	public Color m_colour;
}
