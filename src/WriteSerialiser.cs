using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Write serialiser.
/// </summary>
public class WriteSerialiser : IDisposable, ISerialiser
{
	/// <summary>
	/// Marker written after every property block and by Sentinal(), so a reader can check it is
	/// still in step with the writer. Changing either value breaks reading of data written before
	/// the change.
	/// </summary>
	private const uint SENTINAL = SerialiseUtils.c_sentinalValue;
	/// <summary>
	/// Marker written once by EndOfSerialise after everything else. It must stay distinct from
	/// SENTINAL.
	/// </summary>
	private const uint EOF      = SerialiseUtils.c_endSentinalValue;

	/// <summary>
	/// Writes properties to the stream.
	/// </summary>
	/// <param name="_stream">Stream to write to.</param>
	public WriteSerialiser( Stream _stream )
	{
		// A null or read-only stream leaves m_writer null. IsValid then returns false and every
		// Write call throws, so callers should check IsValid first.
		if( _stream != null && _stream.CanWrite )
		{
			// UTF8 sets how Write(string) and Write(char) encode. A string is stored with a length
			// prefix, so a reader must use the same encoding.
			m_writer = new BinaryWriter( _stream, System.Text.Encoding.UTF8 );
		}
	}

	/// <summary>
	/// Determines whether this instance is valid.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is valid; otherwise, <c>false</c>.
	/// </returns>
	public bool IsValid()
	{
		return m_writer != null;
	}

	/// <summary>
	/// Close the stream.
	/// </summary>
	public void Dispose()
	{
		if( m_writer != null )
		{
			// Closing the BinaryWriter also closes the stream passed in. Clearing the field makes
			// a second Dispose do nothing.
			m_writer.Close();
			m_writer = null;
		}
	}

	/// <summary>
	/// Write a four character code.
	/// </summary>
	/// <param name="_fourCC">Four character code to write.</param>
	public bool FourCC( byte[] _fourCC )
	{
		// Only exactly four bytes are accepted, and a wrong length writes nothing. A null array
		// throws here rather than returning false.
		if( _fourCC.Length != 4 )
		{
			return false;
		}

		// The bytes go out one at a time, with no length prefix, because a four character code is
		// always four bytes long.
		Write( _fourCC[0] );
		Write( _fourCC[1] );
		Write( _fourCC[2] );
		Write( _fourCC[3] );

		return true;
	}

	/// <summary>
	/// Write the specified _properties.
	/// </summary>
	/// <param name="_properties">Properties.</param>
	public void Write( Dictionary<string, string> _properties )
	{
		// Layout is a count, then count key/value string pairs, then SENTINAL. A reader uses the
		// count to know how many pairs follow. An empty dictionary writes only the count 0 and the
		// sentinel.
		Write( _properties.Count );

		// Pairs come out in the dictionary's enumeration order, which is not guaranteed to be
		// sorted. A reader should look values up by key, not by position.
		foreach( KeyValuePair<string, string> a in _properties )
		{
			Write( a.Key );
			Write( a.Value );
		}

		Write( SENTINAL );
	}

	public void Write( bool _value )
	{
		m_writer.Write( _value );
	}

	public void Write( byte _value )
	{
		m_writer.Write( _value );
	}

	public void Write( byte[] _value )
	{
		// This writes the raw bytes with no length prefix, so a reader must already know the
		// length.
		m_writer.Write( _value );
	}

	public void Write( char _value )
	{
		m_writer.Write( _value );
	}

	public void Write( ushort _value )
	{
		m_writer.Write( _value );
	}

	public void Write( short _value )
	{
		m_writer.Write( _value );
	}

	public void Write( uint _value )
	{
		m_writer.Write( _value );
	}

	public void Write( int _value )
	{
		m_writer.Write( _value );
	}

	public void Write( ulong _value )
	{
		m_writer.Write( _value );
	}

	public void Write( long _value )
	{
		m_writer.Write( _value );
	}

	public void Write( float _value )
	{
		m_writer.Write( _value );
	}

	public void Write( double _value )
	{
		m_writer.Write( _value );
	}

	public void Write( string _value )
	{
		m_writer.Write( _value );
	}

	/// <summary>
	/// Serialise the io_value. We are writing from a readonly value, hence why the ref
	/// is marked as an input rather than an output.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref bool io_value )
	{
		// The ref is never assigned. It exists so read and write serialisers share one ISerialiser
		// signature and calling code can run both ways.
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref byte io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref char io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref ushort io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref short io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref uint io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref int io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref ulong io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref long io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref float io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref double io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the io_value.
	/// </summary>
	/// <param name="io_value">Value.</param>
	public void Serialise( ref string io_value )
	{
		Write( io_value );
	}

	/// <summary>
	/// Serialise the _properties. This function is readonly.
	/// </summary>
	/// <param name="_properties">Properties.</param>
	public bool Serialise( Dictionary<string, string> _properties )
	{
		// Writing cannot fail here, so the result is always true. A null dictionary throws rather
		// than returning false.
		Write( _properties );
		return true;
	}

	/// <summary>
	/// Begins write properties and provides a serialiser for writing.
	/// </summary>
	/// <returns><c>true</c>, if properties was successful, <c>false</c> otherwise.</returns>
	public bool BeginProperties( out IPropertySerialiser o_propertySerialiser )
	{
		WritePropertySerialiser propertySerialiser;
		bool result = BeginWriteProperties( out propertySerialiser );
		// This wrapper exposes the concrete serialiser through the interface. It keeps the same
		// result and the null output when a block is already open.
		o_propertySerialiser = propertySerialiser;
		return result;
	}

	/// <summary>
	/// Begins write properties and provides a serialiser for writing.
	/// </summary>
	/// <returns><c>true</c>, if properties was successful, <c>false</c> otherwise.</returns>
	public bool BeginWriteProperties( out WritePropertySerialiser o_writePropertySerialiser )
	{
		// Only one property block may be open at a time. Nesting is refused until EndProperties
		// has written the open block.
		if( m_currentProperties != null )
		{
			o_writePropertySerialiser = null;
			return false;
		}

		m_currentProperties = new Dictionary<string, string>();
		// The property serialiser fills the shared dictionary. Nothing reaches the stream until
		// EndProperties writes it as a whole.
		o_writePropertySerialiser = new WritePropertySerialiser( m_currentProperties );
		return true;
	}

	/// <summary>
	/// Ends the properties.
	/// </summary>
	/// <returns><c>true</c>, if properties was ended, <c>false</c> otherwise.</returns>
	public bool EndProperties()
	{
		if( m_currentProperties == null )
		{
			return false;
		}

		Write( m_currentProperties );
		// Clearing the field closes the block, so a new BeginWriteProperties and EndOfSerialise
		// can then succeed.
		m_currentProperties = null;
		return true;
	}

	/// <summary>
	/// Serialise the sentinal property.
	/// </summary>
	public bool Sentinal()
	{
		Write( SENTINAL );
		return true;
	}

	/// <summary>
	/// Ends the serialise. Write the end of file property.
	/// </summary>
	/// <returns><c>true</c>, if serialise was ended, <c>false</c> otherwise.</returns>
	public bool EndOfSerialise()
	{
		// The end marker is refused while a block is open, so no property block is ever left
		// unwritten after EOF.
		if( m_currentProperties != null )
		{
			return false;
		}

		Write( EOF );
		// Flush pushes buffered bytes to the stream without closing it. The stream stays usable
		// until Dispose.
		m_writer.Flush();
		return true;
	}

	/// <summary>
	/// Gets a value indicating whether this instance is reading.
	/// </summary>
	/// <value><c>true</c> if this instance is reading; otherwise, <c>false</c>.</value>
	public bool IsReading
	{
		get { return false; }
	}

	/// <summary>
	/// Gets a value indicating whether this instance is writing.
	/// </summary>
	/// <value><c>true</c> if this instance is writing; otherwise, <c>false</c>.</value>
	public bool IsWriting
	{
		get { return true; }
	}

	/// <summary>
	/// Gets the position of the underlying stream.
	/// </summary>
	/// <value>The position.</value>
	public long Position
	{
		get { return m_writer.BaseStream.Position; }
	}

	private Dictionary<string, string> m_currentProperties; /// Current properties being written.
	private BinaryWriter m_writer = null;/// Binary writer.
}
