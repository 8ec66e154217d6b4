/// <summary>
/// Groups four floats, s, t, dsdt and dtds, into one plain value type.
/// </summary>
public struct ReParamNode
{
	public float s;
	public float t;
	public float dsdt;
	public float dtds;
}
