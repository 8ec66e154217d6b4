/*
 * Credits screen whose back action returns to the options screen. The manager reference is cleared
 * afterwards, so a repeated press does nothing.
 */
using UnityEngine;

public class PipeGUI_CreditsScreen : MonoBehaviour
{
	GameManager m_gameManager = null;

	void Start()
	{
		// find the race control
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if(raceControl != null)
		{
			m_gameManager = raceControl.GetComponent<GameManager>();
		}
	}

	void OnBackSelected()
	{
		if(m_gameManager != null)
		{
			m_gameManager.OnOptionsSelected();
			m_gameManager = null;
		}
	}
}
