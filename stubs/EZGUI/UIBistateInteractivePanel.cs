// Stand-in for the sprite UI framework's two-state panel (EZGUI UIBistateInteractivePanel): showing
// activates the panel and everything under it, hiding deactivates what is under it (the panel
// itself stays active, so messages still reach it). It starts in initialState.
using UnityEngine;

public class UIBistateInteractivePanel : MonoBehaviour
{
	public enum STATE
	{
		SHOWING,
		HIDDEN
	}

	public STATE initialState = STATE.HIDDEN;
	bool m_showing;

	void Awake()
	{
		if ( initialState == STATE.SHOWING )
		{
			m_showing = true;
		}
		else
		{
			SetChildrenActive( false );
		}
	}

	public bool IsShowing
	{
		get { return m_showing; }
	}

	public void Reveal()
	{
		m_showing = true;
		gameObject.SetActiveRecursively( true );
	}

	public void Hide()
	{
		m_showing = false;
		SetChildrenActive( false );
	}

	public void BringIn()
	{
		Reveal();
	}

	public void Dismiss()
	{
		Hide();
	}

	public void ToggleState()
	{
		if ( m_showing )
		{
			Hide();
		}
		else
		{
			Reveal();
		}
	}

	void SetChildrenActive( bool _active )
	{
		for ( int i = 0; i < transform.childCount; ++i )
		{
			transform.GetChild( i ).gameObject.SetActiveRecursively( _active );
		}
	}
}
