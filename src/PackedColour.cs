using UnityEngine;

/// <summary>
/// A colour packed into a Vector2 so it can ride in a UV channel: x holds red, green and blue as
/// bytes (red * 65536 + green * 256 + blue, exact in a float), y holds alpha unpacked. Changing
/// alpha leaves the packed red, green and blue as they were.
/// </summary>
public struct PackedColour
{
	private float m_rgb;
	public float a;

	public static readonly PackedColour transparentBlack = new PackedColour();

	private static int ToByte(float _value)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(_value) * 255.0f);
	}

	public static implicit operator PackedColour(Color _colour)
	{
		PackedColour result;
		result.m_rgb = (float)((ToByte(_colour.r) << 16) | (ToByte(_colour.g) << 8) | ToByte(_colour.b));
		result.a = _colour.a;
		return result;
	}

	public static implicit operator Vector2(PackedColour _colour)
	{
		return new Vector2(_colour.m_rgb, _colour.a);
	}

	public static explicit operator PackedColour(Vector2 _packed)
	{
		PackedColour result;
		result.m_rgb = _packed.x;
		result.a = _packed.y;
		return result;
	}
}
