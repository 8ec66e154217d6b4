public static class FloatUtils
{
	// Raw IEEE-754 bits of a float, and back.
	public static uint FloatToBits(float _value)
	{
		return System.BitConverter.SingleToUInt32Bits(_value);
	}

	public static float BitsToFloat(uint _bits)
	{
		return System.BitConverter.UInt32BitsToSingle(_bits);
	}
}
