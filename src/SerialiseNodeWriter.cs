/// <summary>
/// Writes a tree of tagged nodes, each with property blocks and child nodes, framed by the
/// SerialiseUtils magic numbers. SerialiseNode.ReadGraph reads it back.
/// </summary>
public class SerialiseNodeWriter
{
	public SerialiseNodeWriter( WriteSerialiser _serialiser )
	{
		m_serialiser = _serialiser;
	}

	public bool BeginGraph()
	{
		if( m_begun )
		{
			return false;
		}

		m_begun = true;
		m_serialiser.Write( SerialiseUtils.c_beginNodeGraph );
		m_serialiser.Write( SerialiseUtils.c_nodeGraphVersion );
		return true;
	}

	public void BeginNode( string _tag )
	{
		m_serialiser.Write( SerialiseUtils.c_beginNode );
		m_serialiser.Write( _tag );
		++m_depth;
	}

	/// <summary>
	/// Properties belong to the node begun last. The block reaches the stream at EndProperties, so
	/// nothing else may be written in between.
	/// </summary>
	public bool BeginProperties( out WritePropertySerialiser o_propertySerialiser )
	{
		if( !m_serialiser.BeginWriteProperties( out o_propertySerialiser ) )
		{
			return false;
		}

		m_serialiser.Write( SerialiseUtils.c_nodeProperties );
		return true;
	}

	public bool EndProperties()
	{
		return m_serialiser.EndProperties();
	}

	public void EndNode()
	{
		m_serialiser.Write( SerialiseUtils.c_endNode );
		--m_depth;
	}

	/// <summary>
	/// Fails if the graph was never begun or a node is still open.
	/// </summary>
	public bool EndGraph()
	{
		if( !m_begun || m_depth != 0 )
		{
			return false;
		}

		m_serialiser.Write( SerialiseUtils.c_endNodeGraph );
		m_begun = false;
		return true;
	}

	private WriteSerialiser m_serialiser;
	private bool m_begun = false;
	private int m_depth = 0;
}
