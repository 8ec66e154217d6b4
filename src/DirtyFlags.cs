using System;

/// <summary>
/// Which of a line mesh's arrays changed since the last upload. The groups name the sets the
/// trails change together: Group0 after the whole strip moves, Group1 after its head moves. The
/// whole arrays are uploaded either way, so both groups hold the same arrays.
/// </summary>
[Flags]
public enum DirtyFlags
{
	None		= 0,
	Position	= 1 << 0,
	Normals		= 1 << 1,
	Colours		= 1 << 2,
	UVs			= 1 << 3,
	Group0		= Position | Normals | Colours,
	Group1		= Position | Normals | Colours
}
