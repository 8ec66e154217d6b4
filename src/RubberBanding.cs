/// <summary>
/// Five rubber-banding settings ordered from VerySlow through None to VeryFast.
/// </summary>
public enum RubberBanding
{
	VerySlow,
	Slow,
	None,
	Fast,
	VeryFast
}
