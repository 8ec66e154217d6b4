/*
 * A four-byte colour that converts implicitly to and from Unity's Color and Color32, so it can be
 * stored compactly and passed to either API.
 */
using System;
using UnityEngine;

// Byte packed colour struct, to save loads and loads of memory.
public struct ColourRGBA32
{
	#region Public member data
	public byte r;
	public byte g;
	public byte b;
	public byte a;
	#endregion
	public ColourRGBA32(byte r, byte g, byte b, byte a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}
	#region Implicit Cast overloads
	public static implicit operator ColourRGBA32(Color c)
	{
		ColourRGBA32 color;
		// Clamps to 0..1, then rounds to nearest: 0.5 gives 127.5 + 0.5 = 128, and 1.2 clamps to
		// 255.
		color.r = (byte)(Mathf.Clamp01(c.r) * 255.0f + 0.5f);
		color.g = (byte)(Mathf.Clamp01(c.g) * 255.0f + 0.5f);
		color.b = (byte)(Mathf.Clamp01(c.b) * 255.0f + 0.5f);
		color.a = (byte)(Mathf.Clamp01(c.a) * 255.0f + 0.5f);
		return color;
	}

	public static implicit operator ColourRGBA32(Color32 c)
	{
		ColourRGBA32 color;
		color.r = c.r;
		color.g = c.g;
		color.b = c.b;
		color.a = c.a;
		return color;
	}

	public static implicit operator Color(ColourRGBA32 c)
	{
		Color color;
		// Byte to float is not an exact inverse: 128 comes back as about 0.502.
		color.r = c.r * (1.0f / 255.0f);
		color.g = c.g * (1.0f / 255.0f);
		color.b = c.b * (1.0f / 255.0f);
		color.a = c.a * (1.0f / 255.0f);
		return color;
	}

	public static implicit operator Color32(ColourRGBA32 c)
	{
		Color32 color;
		color.r = c.r;
		color.g = c.g;
		color.b = c.b;
		color.a = c.a;
		return color;
	}
	#endregion
}
