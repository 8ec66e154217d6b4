/// <summary>
/// One line inside a BatchedLineRendererBase: its pairs of vertices start at m_vertexOffset in
/// the renderer's shared arrays, two per point.
/// </summary>
public class LineBase
{
	public int m_vertexOffset;
	public int m_pointCount;

	/// <summary>
	/// Called by the renderer once the line's vertices have been removed from the batch.
	/// </summary>
	public virtual void OnDestroy()
	{
	}
}
