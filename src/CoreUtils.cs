public static class CoreUtils
{
	// The first four characters of _code as bytes, padded with zeros when shorter.
	public static byte[] MakeFourCC(string _code)
	{
		byte[] fourCC = new byte[4];
		for (int i = 0; i < 4 && i < _code.Length; ++i)
		{
			fourCC[i] = (byte)_code[i];
		}
		return fourCC;
	}

	public static void Swap<T>(ref T _a, ref T _b)
	{
		T temp = _a;
		_a = _b;
		_b = temp;
	}
}
