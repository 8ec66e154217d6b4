// Stand-in for the sprite UI framework's control interfaces and delegates (EZGUI).
using UnityEngine;

public delegate void EZValueChangedDelegate( IUIObject obj );

public delegate void ItemSnappedDelegate( IUIListObject item );

public interface IUIObject
{
	GameObject gameObject { get; }
}

public interface IUIListObject : IUIObject
{
}

// What the host (UIHost) needs of every control; not part of the framework's API.
internal interface IHostControl
{
	bool HostEnabled { get; }

	// Does what a tap does; false if a tap means nothing to this control.
	bool HostTap();

	// Takes a value as the player would enter it; false if the control takes none.
	bool HostSet( string _value );

	// What the control shows, or null to leave it out of UIHost.VisibleTexts.
	string HostText();
}
