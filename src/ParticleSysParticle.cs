/*
 * Stores one particle's position, velocity, energy, spin, colour and size values as a plain value
 * type.
 */
using UnityEngine;

public struct ParticleSysParticle
{
	public Vector3 m_pos;
	public Vector3 m_vel;
	public float m_energy;
	public float m_rotation;
	public float m_angularVelocity;
	public Color m_colour;
	public float m_startEnergyRecip;
	public float m_halfSize;
	public float m_rightX;
	public float m_rightY;
};
