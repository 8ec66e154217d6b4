public static class SerialiseUtils
{
	/// <summary>
	/// Marker values written by Sentinal and at the end of a stream; changing them breaks reading
	/// existing data.
	/// </summary>
	public const uint		c_sentinalValue = 0xC0EDB4BE;
	public const uint		c_endSentinalValue = 0xC4FEF00D;

	// node graph
	public const int		c_nodeGraphVersion = 1;
	public const uint		c_beginNodeGraph = 0xC0DE0000;	// magic number for serialisation
	public const uint		c_beginNode = 0xC0DE0001;		// magic number for serialisation
	public const uint		c_nodeProperties = 0xC0DE0002;	// magic number for serialisation
	public const uint		c_endNode = 0xC0DE0003;			// magic number for serialisation
	public const uint		c_endNodeGraph = 0xC0DE0004;	// magic number for serialisation
}
