using System.Collections.Generic;

/// <summary>
/// A node of a graph written by SerialiseNodeWriter: its tag, its properties and its child nodes.
/// </summary>
public class SerialiseNode
{
	/// <summary>
	/// Reads a whole graph and returns its single top-level node; false if the stream is not in
	/// step with the layout SerialiseNodeWriter writes.
	/// </summary>
	public static bool ReadGraph( ReadSerialiser _serialiser, out SerialiseNode o_root )
	{
		o_root = null;
		uint magic = 0;
		int version = 0;
		_serialiser.Serialise( ref magic );
		if( magic != SerialiseUtils.c_beginNodeGraph )
		{
			return false;
		}
		_serialiser.Serialise( ref version );
		if( version != SerialiseUtils.c_nodeGraphVersion )
		{
			return false;
		}

		_serialiser.Serialise( ref magic );
		if( magic != SerialiseUtils.c_beginNode )
		{
			return false;
		}
		SerialiseNode root = new SerialiseNode();
		if( !root.Read( _serialiser ) )
		{
			return false;
		}

		_serialiser.Serialise( ref magic );
		if( magic != SerialiseUtils.c_endNodeGraph )
		{
			return false;
		}
		o_root = root;
		return true;
	}

	// Reads the rest of a node whose begin marker has been read, up to and including its end marker.
	private bool Read( ReadSerialiser _serialiser )
	{
		_serialiser.Serialise( ref m_tag );
		while( true )
		{
			uint magic = 0;
			_serialiser.Serialise( ref magic );
			if( magic == SerialiseUtils.c_endNode )
			{
				return true;
			}
			else if( magic == SerialiseUtils.c_nodeProperties )
			{
				Dictionary<string, string> block = new Dictionary<string, string>();
				if( !_serialiser.Serialise( block ) )
				{
					return false;
				}
				foreach( KeyValuePair<string, string> a in block )
				{
					m_properties[a.Key] = a.Value;
				}
			}
			else if( magic == SerialiseUtils.c_beginNode )
			{
				SerialiseNode child = new SerialiseNode();
				if( !child.Read( _serialiser ) )
				{
					return false;
				}
				m_children.Add( child );
			}
			else
			{
				return false;
			}
		}
	}

	public string Tag
	{
		get { return m_tag; }
	}

	public List<SerialiseNode> Children
	{
		get { return m_children; }
	}

	public Dictionary<string, string> Properties
	{
		get { return m_properties; }
	}

	public ReadPropertySerialiser ReadProperties
	{
		get { return new ReadPropertySerialiser( m_properties ); }
	}

	private string m_tag;
	private List<SerialiseNode> m_children = new List<SerialiseNode>();
	private Dictionary<string, string> m_properties = new Dictionary<string, string>();
}
