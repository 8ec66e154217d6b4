using UnityEngine;

/// <summary>
/// Screen component that leaves the current screen when the turn-based match manager reports a lost
/// network connection.
/// </summary>
public class PipeGUI_AsyncMatchDisconnection : MonoBehaviour
{
	GameManager m_gameManager = null;
	TurnBasedMatchManager m_turnBasedMatchManager = null;

	void Start()
	{
		// find the race control
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if(raceControl != null)
		{
			// store references to the race and game managers
			m_gameManager = raceControl.GetComponent<GameManager>();
			m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();

			// register for an event from the match manager when we lose our connection to the network
			if(m_turnBasedMatchManager != null)
			{
				m_turnBasedMatchManager.OnDisconnectedEvent += OnDisconnected;
			}
		}
	}

	void OnDestroy()
	{
		// unregister from all events
		if(m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnDisconnectedEvent -= OnDisconnected;
		}
	}

	/// <summary>
	/// Clearing the game manager after GoBack makes later disconnect events do nothing, so the
	/// screen is only left once.
	/// </summary>
	void OnDisconnected()
	{
		if(m_gameManager != null)
		{
			m_gameManager.GoBack();
			m_gameManager = null;
		}
	}
}
