using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Read serialiser: the reading counterpart of WriteSerialiser, reading the same layout back.
/// </summary>
public class ReadSerialiser : IDisposable, ISerialiser
{
	public ReadSerialiser( Stream _stream )
	{
		// A null or unreadable stream leaves m_reader null, so IsValid returns false.
		if( _stream != null && _stream.CanRead )
		{
			m_reader = new BinaryReader( _stream, System.Text.Encoding.UTF8 );
		}
	}

	public bool IsValid()
	{
		return m_reader != null;
	}

	/// <summary>
	/// Close the stream.
	/// </summary>
	public void Dispose()
	{
		if( m_reader != null )
		{
			m_reader.Close();
			m_reader = null;
		}
	}

	/// <summary>
	/// Read four bytes and check them against the expected four character code.
	/// </summary>
	public bool FourCC( byte[] _fourCC )
	{
		if( _fourCC.Length != 4 )
		{
			return false;
		}

		byte[] read = m_reader.ReadBytes( 4 );
		return read.Length == 4 && read[0] == _fourCC[0] && read[1] == _fourCC[1] && read[2] == _fourCC[2] && read[3] == _fourCC[3];
	}

	public int ReadInt32()
	{
		return m_reader.ReadInt32();
	}

	public void Serialise( ref bool io_value )		{ io_value = m_reader.ReadBoolean(); }
	public void Serialise( ref byte io_value )		{ io_value = m_reader.ReadByte(); }
	public void Serialise( ref char io_value )		{ io_value = m_reader.ReadChar(); }
	public void Serialise( ref ushort io_value )	{ io_value = m_reader.ReadUInt16(); }
	public void Serialise( ref short io_value )		{ io_value = m_reader.ReadInt16(); }
	public void Serialise( ref uint io_value )		{ io_value = m_reader.ReadUInt32(); }
	public void Serialise( ref int io_value )		{ io_value = m_reader.ReadInt32(); }
	public void Serialise( ref ulong io_value )		{ io_value = m_reader.ReadUInt64(); }
	public void Serialise( ref long io_value )		{ io_value = m_reader.ReadInt64(); }
	public void Serialise( ref float io_value )		{ io_value = m_reader.ReadSingle(); }
	public void Serialise( ref double io_value )	{ io_value = m_reader.ReadDouble(); }
	public void Serialise( ref string io_value )	{ io_value = m_reader.ReadString(); }

	/// <summary>
	/// Read a property block (count, count key/value pairs, sentinel) into _properties.
	/// </summary>
	public bool Serialise( Dictionary<string, string> _properties )
	{
		_properties.Clear();
		int count = m_reader.ReadInt32();
		for( int i = 0; i < count; ++i )
		{
			string key = m_reader.ReadString();
			_properties[key] = m_reader.ReadString();
		}
		return Sentinal();
	}

	/// <summary>
	/// Reads the whole property block at once and provides a serialiser for reading it.
	/// </summary>
	public bool BeginProperties( out IPropertySerialiser o_propertySerialiser )
	{
		o_propertySerialiser = null;
		if( m_currentProperties != null )
		{
			return false;
		}

		m_currentProperties = new Dictionary<string, string>();
		if( !Serialise( m_currentProperties ) )
		{
			m_currentProperties = null;
			return false;
		}
		o_propertySerialiser = new ReadPropertySerialiser( m_currentProperties );
		return true;
	}

	public bool EndProperties()
	{
		if( m_currentProperties == null )
		{
			return false;
		}

		m_currentProperties = null;
		return true;
	}

	public bool Sentinal()
	{
		return m_reader.ReadUInt32() == SerialiseUtils.c_sentinalValue;
	}

	public bool EndOfSerialise()
	{
		if( m_currentProperties != null )
		{
			return false;
		}

		return m_reader.ReadUInt32() == SerialiseUtils.c_endSentinalValue;
	}

	public bool IsReading
	{
		get { return true; }
	}

	public bool IsWriting
	{
		get { return false; }
	}

	public long Position
	{
		get { return m_reader.BaseStream.Position; }
	}

	private Dictionary<string, string> m_currentProperties;	/// Current properties being read.
	private BinaryReader m_reader = null;					/// Binary reader.
}
