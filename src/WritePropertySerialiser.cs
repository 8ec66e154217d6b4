/*
 * Turns each typed value into text and stores it under its key in a dictionary the caller owns, so
 * entries build up across calls. Every overload ends in the string TryWrite, which assigns by
 * indexer, so a repeated key overwrites the earlier value and the call returns true whenever it
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Stores named values as invariant-culture strings in the dictionary that WriteSerialiser writes
/// at EndProperties.
/// </summary>
public class WritePropertySerialiser : IPropertySerialiser
{
	public WritePropertySerialiser( Dictionary<string, string> _properties )
	{
		// The dictionary is kept by reference, not copied, so every write lands in the caller's
		// own instance.
		m_properties = _properties;
	}

	public bool TryWrite( string _key, string _value )
	{
		// A null value is stored as null, while a null key makes the dictionary throw.
		m_properties[_key] = _value;
		return true;
	}

	public bool TryWrite( string _key, long _value )	{ return TryWrite( _key, _value.ToString( CultureInfo.InvariantCulture ) ); }
	public bool TryWrite( string _key, bool _value )	{ return TryWrite( _key, _value.ToString( CultureInfo.InvariantCulture ) ); }

	// Writing reads the ref value and never changes it.
	public bool TrySerialise( string _key, ref bool io_value )		{ return TryWrite( _key, io_value ); }
	public bool TrySerialise( string _key, ref byte io_value )		{ return TryWrite( _key, io_value.ToString( CultureInfo.InvariantCulture ) ); }
	/// <summary>
	/// A char is written as the character itself, e.g. 'A' as "A", not as its numeric code.
	/// </summary>
	public bool TrySerialise( string _key, ref char io_value )		{ return TryWrite( _key, io_value.ToString( CultureInfo.InvariantCulture ) ); }
	public bool TrySerialise( string _key, ref ushort io_value )	{ return TryWrite( _key, io_value.ToString( CultureInfo.InvariantCulture ) ); }
	public bool TrySerialise( string _key, ref short io_value )		{ return TryWrite( _key, io_value.ToString( CultureInfo.InvariantCulture ) ); }
	public bool TrySerialise( string _key, ref uint io_value )		{ return TryWrite( _key, io_value.ToString( CultureInfo.InvariantCulture ) ); }
	public bool TrySerialise( string _key, ref int io_value )		{ return TryWrite( _key, io_value.ToString( CultureInfo.InvariantCulture ) ); }
	/// <summary>
	/// A ulong is formatted directly rather than through the long overload, since values above
	/// long.MaxValue do not fit a long; 18446744073709551615 is written in full.
	/// </summary>
	public bool TrySerialise( string _key, ref ulong io_value )		{ return TryWrite( _key, io_value.ToString( CultureInfo.InvariantCulture ) ); }
	public bool TrySerialise( string _key, ref long io_value )		{ return TryWrite( _key, io_value ); }
	// "R" keeps every bit, so a value read back compares equal.
	public bool TrySerialise( string _key, ref float io_value )		{ return TryWrite( _key, io_value.ToString( "R", CultureInfo.InvariantCulture ) ); }
	public bool TrySerialise( string _key, ref double io_value )	{ return TryWrite( _key, io_value.ToString( "R", CultureInfo.InvariantCulture ) ); }
	public bool TrySerialise( string _key, ref string io_value )	{ return TryWrite( _key, io_value ); }

	private Dictionary<string, string> m_properties;
}
