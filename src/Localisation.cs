using System;
using UnityEngine;

/// <summary>
/// Loads one string table for the current locale when the class is first used.
/// </summary>
public static class Localisation
{
    static readonly string c_defaultLocale = "en-UK";

    public static string s_locale;

    static StringTable s_stringTable;

    /// <summary>
    /// Constructor
    /// </summary>
    static Localisation()
    {
        // The locale must be set before the table loads, since LoadStringTable reads s_locale.
        s_locale = c_defaultLocale;
        s_stringTable = LoadStringTable( "DefaultText" );
    }

    /// <summary>
    /// Load a string table
    /// </summary>
    /// <param name="_path">The path to the table</param>
    /// <returns>A StringTable or null if the table doesn't exist</returns>
    public static StringTable LoadStringTable( string _path )
    {
        return LoadStringTable( _path, s_locale );
    }

    /// <summary>
    /// Load a string table for a specific locale
    /// </summary>
    /// <param name="_path">The path to the table</param>
    /// <param name="_locale">The locale to use</param>
    /// <returns>A StringTable or null if the table doesn't exist</returns>
    public static StringTable LoadStringTable( string _path, string _locale )
    {
        // Resource path is table name then locale, e.g. "Localisation/DefaultText/en-UK".
        string fullPath = string.Format( "Localisation/{0}/{1}", _path, _locale );
        // The cast yields null when the resource is missing or of another type.
        return (StringTable)Resources.Load( fullPath, typeof( StringTable ) );
    }

    /// <summary>
    /// Return the current string table
    /// </summary>
    static public StringTable Strings
    {
        // Set once in the static constructor; changing s_locale afterwards does not reload it.
        get { return s_stringTable; }
    }
}

/// <summary>
/// Convenience wrapper for looking up a string from localised text. Strings can contain
/// placeholders of the form "{N}", where "N" is an index starting at zero. The placeholders are
/// replaced with the values set through the corresponding 'this' index.
/// </summary>
[Serializable]
public class LocString
{
    /// <summary>
    /// The string that will be returned through Text
    /// </summary>
    String m_text;

    /// <summary>
    /// The args to pass to the string for formatting when Text is queried
    /// </summary>
    object[] m_args;

    /// <summary>
    /// The string identifier that this wrapper represents
    /// </summary>
    [SerializeField]
    String m_id;

    /// <summary>
    /// Indicates whether the wrapper is 'dirty' and requires re-building its contained string
    /// </summary>
    bool m_dirty = true;

    /// <summary>
    /// The number of parameters that the string has
    /// </summary>
    [SerializeField]
    int m_numArgs; 

    /// <summary>
    /// Indicates whether the IDs should be displayed
    /// </summary>
    public static bool s_displayIDs;

    /// <summary>
    /// Access the string via here
    /// </summary>
    public String Text
    {
        get
        {
            // Built lazily and cached until the ID or an argument changes.
            if( m_dirty )
            {
                BuildString();
            }
            return m_text;
        }
    }

    /// <summary>
    /// Set or retrieve the string ID via here
    /// </summary>
    public String ID
    {
        get { return m_id; }
        set
        {
            m_id = value;
            m_dirty = true;
        }
    }

    /// <summary>
    /// Set the corresponding index placeholder e.g. "{0}" as in text string IDs
    /// </summary>
    /// <param name="index">The index corresponding to the placeholder</param>
    public object this[ int index ]
    {
        set
        {
            // Sized from m_numArgs, so indices at or beyond it throw.
            if( m_args == null )
                m_args = new object[m_numArgs];

            m_args[index] = value;
            m_dirty = true;
        }
    }

    /// <summary>
    /// Build the string
    /// </summary>
    private void BuildString()
    {
        // Debug IDs skip the table and display as "#" plus the remainder, e.g. "ID_Dbg_Foo"
        // becomes "#Foo".
        if( m_id.Contains( "ID_Dbg_" ) )
        {
            m_text = m_id;
            m_text = "#" + m_text.Replace( "ID_Dbg_", string.Empty );
        }
        else
        {
            // With no arguments the table string is returned unformatted, so literal braces
            // survive.
            if( m_args != null && m_args.Length > 0 )
                m_text = String.Format( Localisation.Strings.GetString( m_id ), m_args );
            else
                m_text = Localisation.Strings.GetString( m_id );
        }

        m_dirty = false;
    }
}
