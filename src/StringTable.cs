/*
 * Holds a serialized array of id/text pairs and answers text lookups through an id-to-index
 * dictionary, which is rebuilt on Awake and whenever the Entries setter replaces the array.
 */
using UnityEngine;
using System.Collections.Generic;

public class StringTable : ScriptableObject
{
    [System.Serializable]
    public class Entry
    {
        public string m_id;
        public string m_text;

        public Entry() {
            m_id = "ID";
            m_text = "---";
        }

        public Entry( Entry _other ) {
            m_id = _other.m_id;
            m_text = _other.m_text;
        }
    }

    Dictionary<string, int> m_lookup;
    [SerializeField]
    Entry[] m_entries;

	void Awake () 
    {
        BuildLookup();
	}
	
    public string GetString( string _identifier )
    {
        // Unknown ids yield an empty string rather than an error, and a null id makes ContainsKey
        // throw.
        if ( m_lookup.ContainsKey( _identifier ) )
        {
            int index = m_lookup[_identifier];
            return m_entries[index].m_text;
        }

        return string.Empty;
    }

    public Entry[] Entries
    {
        set { 
            m_entries = value; 
            BuildLookup();
        }
        get {
            if ( m_entries == null )
            {
                return null;
            }

            int count = m_entries.Length;
            // Returns copies of every entry, so editing them cannot change the stored table or put
            // it out of step with the lookup.
            Entry[] clone = new Entry[ count ];
            for ( int i=0; i<count; ++i )
            {
                clone[i] = new Entry( m_entries[i] );
            }
            return clone;
        }
    }

    void BuildLookup()
    {
        m_lookup = new Dictionary<string, int>();
        if ( m_entries != null )
        {
            for ( int i=0; i<m_entries.Length; ++i )
            {
                // With duplicate ids the later entry's index overwrites the earlier one, so the
                // last one wins.
                m_lookup[m_entries[i].m_id] = i;
            }
        }
    }
}
