using System.Collections.Generic;

/// <summary>
/// One contract serves both directions: each Serialise call reads into or writes from the ref
/// value, depending on the mode.
/// </summary>
public interface ISerialiser
{
	bool IsValid();

    bool IsReading { get; }
    bool IsWriting { get; }
    long Position { get; } // Position in bytes
	/// <summary>
	/// Checks or writes a four byte tag, returning whether it matched.
	/// </summary>
	bool FourCC(byte[] _fourCC);

	void Serialise(ref bool io_value);
	void Serialise(ref byte io_value);
	void Serialise(ref char io_value);
	void Serialise(ref ushort io_value);
	void Serialise(ref short io_value);
	void Serialise(ref uint io_value);
	void Serialise(ref int io_value);
	void Serialise(ref ulong io_value);
	void Serialise(ref long io_value);
	void Serialise(ref float io_value);
	void Serialise(ref double io_value);
	void Serialise(ref string io_value);


    // Properties
    bool Serialise(Dictionary<string, string> _properties);
	// Optimisation to serialise properties in place rather than having to copy to a temporary dictionary
    bool BeginProperties(out IPropertySerialiser o_propertySerialiser);
    /// <summary>
    /// Must pair with a successful BeginProperties call.
    /// </summary>
    bool EndProperties();

	/// <summary>
	/// Writes or checks a marker value so a reader can detect that the stream has gone out of step.
	/// </summary>
	bool Sentinal();
	bool EndOfSerialise();
}
