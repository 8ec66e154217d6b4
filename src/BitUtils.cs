public static class BitUtils
{
	// Number of set bits.
	public static int BitCount(int _value)
	{
		return System.Numerics.BitOperations.PopCount((uint)_value);
	}

	// Index of the lowest clear bit; 32 when every bit is set.
	public static int LowestZeroBitIndex(int _value)
	{
		return System.Numerics.BitOperations.TrailingZeroCount(~(uint)_value);
	}
}
