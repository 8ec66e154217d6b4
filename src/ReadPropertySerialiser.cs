/*
 * Reads typed values out of a string-to-string dictionary, parsing numbers with the invariant
 * culture so a decimal point reads the same on any locale. The int, long, float and bool overloads
 * go through TryRead, which always sets its out value, to zero or false on failure. The other
 * types look up and parse in place.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Parses named values from a property dictionary read by ReadSerialiser; a missing or unreadable
/// key leaves the value as it was and returns false.
/// </summary>
public class ReadPropertySerialiser : IPropertySerialiser
{
	public ReadPropertySerialiser( Dictionary<string, string> _properties )
	{
		m_properties = _properties;
	}

	public bool TryRead( string _key, out int o_value )
	{
		string s;
		o_value = 0;
		// && short-circuits, so a missing key skips parsing. NumberStyles.Integer accepts
		// surrounding white space and a leading sign but no decimal point, so "12.0" fails. An
		// out-of-range string such as "3000000000" also fails.
		return m_properties.TryGetValue( _key, out s ) && int.TryParse( s, NumberStyles.Integer, CultureInfo.InvariantCulture, out o_value );
	}

	public bool TryRead( string _key, out long o_value )
	{
		string s;
		o_value = 0;
		return m_properties.TryGetValue( _key, out s ) && long.TryParse( s, NumberStyles.Integer, CultureInfo.InvariantCulture, out o_value );
	}

	public bool TryRead( string _key, out float o_value )
	{
		string s;
		o_value = 0.0f;
		// NumberStyles.Float accepts a decimal point and an exponent, so "1.5e3" reads as 1500,
		// but it rejects thousands separators.
		return m_properties.TryGetValue( _key, out s ) && float.TryParse( s, NumberStyles.Float, CultureInfo.InvariantCulture, out o_value );
	}

	public bool TryRead( string _key, out bool o_value )
	{
		string s;
		o_value = false;
		// bool.TryParse takes "true" or "false" in any letter case, not "1" or "0".
		return m_properties.TryGetValue( _key, out s ) && bool.TryParse( s, out o_value );
	}

	/// <summary>
	/// The result goes into a local first because TryRead zeroes its out parameter. io_value is
	/// assigned only after a successful read.
	/// </summary>
	public bool TrySerialise( string _key, ref bool io_value )		{ bool v; if( !TryRead( _key, out v ) ) return false; io_value = v; return true; }
	public bool TrySerialise( string _key, ref int io_value )		{ int v; if( !TryRead( _key, out v ) ) return false; io_value = v; return true; }
	public bool TrySerialise( string _key, ref long io_value )		{ long v; if( !TryRead( _key, out v ) ) return false; io_value = v; return true; }
	public bool TrySerialise( string _key, ref float io_value )		{ float v; if( !TryRead( _key, out v ) ) return false; io_value = v; return true; }
	public bool TrySerialise( string _key, ref byte io_value )		{ string s; byte v; if( !m_properties.TryGetValue( _key, out s ) || !byte.TryParse( s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v ) ) return false; io_value = v; return true; }
	/// <summary>
	/// char.TryParse succeeds only for a string of exactly one character.
	/// </summary>
	public bool TrySerialise( string _key, ref char io_value )		{ string s; char v; if( !m_properties.TryGetValue( _key, out s ) || !char.TryParse( s, out v ) ) return false; io_value = v; return true; }
	public bool TrySerialise( string _key, ref ushort io_value )	{ string s; ushort v; if( !m_properties.TryGetValue( _key, out s ) || !ushort.TryParse( s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v ) ) return false; io_value = v; return true; }
	public bool TrySerialise( string _key, ref short io_value )		{ string s; short v; if( !m_properties.TryGetValue( _key, out s ) || !short.TryParse( s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v ) ) return false; io_value = v; return true; }
	public bool TrySerialise( string _key, ref uint io_value )		{ string s; uint v; if( !m_properties.TryGetValue( _key, out s ) || !uint.TryParse( s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v ) ) return false; io_value = v; return true; }
	public bool TrySerialise( string _key, ref ulong io_value )		{ string s; ulong v; if( !m_properties.TryGetValue( _key, out s ) || !ulong.TryParse( s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v ) ) return false; io_value = v; return true; }
	public bool TrySerialise( string _key, ref double io_value )	{ string s; double v; if( !m_properties.TryGetValue( _key, out s ) || !double.TryParse( s, NumberStyles.Float, CultureInfo.InvariantCulture, out v ) ) return false; io_value = v; return true; }
	/// <summary>
	/// Strings need no parsing, so any value present under the key succeeds.
	/// </summary>
	public bool TrySerialise( string _key, ref string io_value )	{ string s; if( !m_properties.TryGetValue( _key, out s ) ) return false; io_value = s; return true; }

	/// <summary>
	/// The dictionary is held by reference, not copied, so changes made to it after construction
	/// are seen by later reads.
	/// </summary>
	private Dictionary<string, string> m_properties;
}
