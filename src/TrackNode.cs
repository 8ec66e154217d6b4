/*
 * Holds one editable track control point. Direction vectors are derived from the rotation, and
 * spline options are packed into flag bits.
 */
using UnityEngine;

[System.Serializable]
public class TrackNode 
{
	public TrackNode()
	{
		rotation = Quaternion.identity;
		width = c_defaultWidth;
		tangentScale = c_defaultTangentScale;
		m_roofHeight = c_defaultRoofHeight;
		flags = 0;
	}

	public const float c_defaultWidth = 3;
	public const float c_defaultTangentScale = 15;
	public const float c_defaultRoofHeight = 2;

	// direction is z axis by convention!!!!!!
	public Vector3 forward
	{
		// The rotation is applied to unit Z. The tangent below applies it to Z scaled by
		// tangentScale.
		get { return QuaternionUtils.Mul00Z(rotation, 1.0f); }
		// LookRotation uses world up here, so setting forward resets any roll held in rotation.
		set { rotation = Quaternion.LookRotation(value); }
	}

	public Vector3 tangent
	{
		get { return QuaternionUtils.Mul00Z(rotation, tangentScale); }
	}

	public Vector3 right
	{
		get { return QuaternionUtils.MulX00(rotation, 1); }
	}

	public Vector3 up
	{
		get { return QuaternionUtils.Mul0Y0(rotation, 1); }
	}

	public bool CatmulRom
	{
		get { return (flags & Flags.CatmulRom) != 0; }
		set
		{
			if (value)
			{
				flags |= Flags.CatmulRom;
			}
			else
			{
				// Clears only the CatmulRom bit and leaves any other flags unchanged.
				flags = flags & ~Flags.CatmulRom;
			}
		}
	}

	[System.Flags]
	public enum Flags
	{
		CatmulRom = 1,
	}

	public TrackCrossSection crossSection;
	public Quaternion rotation;
	public Vector3 position;
	public float width;
	public float tangentScale;
	public float m_roofHeight;
	public Flags flags;
}
