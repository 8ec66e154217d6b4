using UnityEngine;
using System.Collections;

/// <summary>
/// Starts a test race from a scene only when no tagged RaceControl exists yet, so an existing
/// control is never reused or restarted here.
/// </summary>
public class RaceControlTest : MonoBehaviour
{
	public GameObject m_raceControlPrefab = null;

	public RaceEvent m_testEvent = null;

	public bool m_quickStart = true;
	
	IEnumerator Start()
	{
		// Check an event is set
		if (m_testEvent != null)
		{
			// See if there is already a RaceControl
			GameObject raceControlGO = GameObject.FindGameObjectWithTag("RaceControl");

			if (raceControlGO == null)
			{
				// No control found, so create one from the prefab
				raceControlGO = Object.Instantiate(m_raceControlPrefab) as GameObject;

				// One frame for the game manager to initialise
				yield return null;

				// Start the race
				GameManager gameManager = raceControlGO.GetComponent<GameManager>();
				gameManager.RaceSelected(m_testEvent, m_quickStart);
			}
		}
	}
}
