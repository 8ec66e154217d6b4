/*
 * Reveals or hides the end-of-race panel when the race manager raises its display event. The
 * replay and continue choices are sent as broadcast messages to the race control object and its
 * children.
 */
using UnityEngine;

public class PipeGUI_EndRaceOptions : MonoBehaviour
{
	GameObject m_raceControl = null;
	RaceManager m_raceManager = null;

	public InRacePause m_pause = null;
	public UIBistateInteractivePanel m_panel = null;
	public float m_messageDelay = 1.0f;
	public GameObject m_replayButton = null;

	void Start()
	{
		// find the race control
		m_raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if(m_raceControl != null)
		{
			// get a reference to the race manager and register for an event
			m_raceManager = m_raceControl.GetComponent<RaceManager>();
			m_raceManager.OnDisplayEndRaceOptions += OnDisplayOptions;
		}
	}

	void OnDestroy()
	{
		// unregister from all events
		if(m_raceManager != null)
		{
			m_raceManager.OnDisplayEndRaceOptions -= OnDisplayOptions;
		}
	}

	public void OnDisplayOptions(bool _display)
	{
		if(_display)
		{
			m_panel.Reveal();
		}
		else
		{
			m_panel.Hide();
		}

		// Hides the replay button once no replays are left, and nothing here turns it back on.
		if(m_raceManager != null && m_raceManager.CurrentRace.m_replaysRemaining == 0 && m_replayButton != null)
		{
			m_replayButton.SetActiveRecursively(false);
		}
	}

	void OnReplaySelected()
	{
		if(m_raceControl != null)
		{
			// DontRequireReceiver stops the broadcast from logging an error when no component
			// handles the message.
			m_raceControl.BroadcastMessage("UIEvent_Replay", SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnContinueSelected()
	{
		if(m_raceControl != null)
		{
			m_raceControl.BroadcastMessage("UIEvent_NextScreen", SendMessageOptions.DontRequireReceiver);
		}
	}
}
