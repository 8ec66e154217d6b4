/*
 * Holds references to the busy icon and the loadscreen, and renames its GameObject to its own type
 * name in Awake so the name is predictable.
 */
using UnityEngine;

public class PersistentGUI : MonoBehaviour
{	
	public BusyIcon m_busyIcon;
	public LoadscreenManager m_loadscreen;
	
	void Awake ()
	{
		gameObject.name = GetType().ToString();
	}
}
