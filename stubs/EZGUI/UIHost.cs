// The host's side of the sprite UI framework stand-in: NOT part of the framework's API. The example
// program's `press`, `set` and `show` commands (and tests) use it to tap a control as a finger
// would, enter a slider value, text or list page, and read what the UI shows.
using System.Collections.Generic;
using UnityEngine;

public static class UIHost
{
	// Taps the control on this object: false if there is none, it is disabled, its object is
	// inactive, or no UIManager camera takes input on its layer.
	public static bool Press( GameObject _go )
	{
		IHostControl control = Reachable( _go );
		return control != null && control.HostTap();
	}

	// Sets a slider (a number from 0 to 1), a text field (its content) or a scroll list (the index
	// of the item to stop on) as the player would, then fires as a tap does.
	public static bool Set( GameObject _go, string _value )
	{
		IHostControl control = Reachable( _go );
		return control != null && control.HostSet( _value );
	}

	// "name: text" for every visible label (active, rendered, not transparent, not empty) and every
	// control on an active object: a button's text, a toggle's state name, a radio button's text
	// and value, a slider's value, a field's content; " (disabled)" marks a disabled control.
	public static List<string> VisibleTexts()
	{
		List<string> lines = new List<string>();
		foreach ( GameObject go in EngineHost.SceneObjects() )
		{
			if ( !go.activeInHierarchy )
			{
				continue;
			}
			foreach ( Component c in go.GetComponents<Component>() )
			{
				SpriteText label = c as SpriteText;
				if ( label != null && label.Text.Length > 0 && label.Color.a > 0.0f && label.renderer != null && label.renderer.enabled )
				{
					lines.Add( go.name + ": " + label.Text );
				}
				IHostControl control = c as IHostControl;
				string text = control != null ? control.HostText() : null;
				if ( text != null )
				{
					lines.Add( go.name + ": " + text + ( control.HostEnabled ? "" : " (disabled)" ) );
				}
			}
		}
		return lines;
	}

	static IHostControl Reachable( GameObject _go )
	{
		if ( _go == null || !_go.activeInHierarchy )
		{
			return null;
		}
		IHostControl control = _go.GetComponent( typeof( IHostControl ) ) as IHostControl;
		if ( control == null || !control.HostEnabled )
		{
			return null;
		}
		if ( UIManager.Exists() && !UIManager.instance.TakesInputOn( _go.layer ) )
		{
			return null;
		}
		return control;
	}
}
