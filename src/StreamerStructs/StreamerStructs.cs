/*
 * Plain value types for streamers: per-streamer colour and spin rate, per-particle position,
 * normal, tangent and velocity, plus one parameter block for updating particles and one for
 * building vertices, carrying counts, accelerations, wind, time step and segment distances.
 */
using UnityEngine;

namespace StreamerStructs
{
	public struct BuildVerticesParams
	{
		public uint		m_numParticles;
		public float	m_renderLerp;
		public float	m_halfWidth;
		public float	m_normalBlend;
	}

	public struct Streamer
	{
		public Color	m_colour;
		public float	m_spinRate;
	}

	public struct StreamerParticle
	{
		public Vector3	m_pos;
		public Vector3	m_normal;
		public Vector3	m_tangent;
		public Vector3	m_vel;
	}

	public struct UpdateParticlesParams
	{
		public uint		m_numStreamers;
		public uint		m_numParticlesPerStreamer;
		public Vector3	m_accel;
		public Vector3	m_tailAccel;
		public Vector3	m_wind;
		public float	m_timeStep;
		public float	m_normalLerp;
		public float	m_segmentDistance;
		public float	m_segmentDistanceTest;
		public float	m_constraintScale;
	}
}
