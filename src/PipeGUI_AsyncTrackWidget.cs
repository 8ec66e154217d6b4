/*
 * Shows one turn-based race as a row in the match list. SetData stores the race, its zero-based
 * position and the race count, then Refresh turns these into a status line, a "race N of M" label,
 * a lap count, a pulse while the local player must act, and a replay marker for races completed
 * with a ghost. The match view calls SetData for each row and reads the race back through Race
 * when a row is selected.
 */
using UnityEngine;

[AddComponentMenu("GUI/PipeGUI/AsyncTrackWidget")]
public class PipeGUI_AsyncTrackWidget : MonoBehaviour
{
	ITBRace m_race;
	int m_raceIndex;
	int m_numRaces;

	public SpriteText m_status = null;
	public SpriteText m_raceNumber = null;
	public SpriteText m_lapCount = null;

	public GameObject m_replayIndicator = null;

	/// <summary>
	/// Refresh reads m_race directly, so a race must be passed in here before the widget is
	/// refreshed.
	/// </summary>
	public void SetData(ITBRace _race, int _raceIndex, int _numRaces)
	{
		m_race = _race;
		m_raceIndex = _raceIndex;
		m_numRaces = _numRaces;
		Refresh();
	}

	public ITBRace Race
	{
		get { return m_race; }
	}

	//=================================================================================================
	// Helper functions

	void Refresh()
	{
		// get the status message
		bool waitingOnLocal = false;
		// Stays empty for any race state that the switch below does not list.
		string message = string.Empty;

		// get the state from the race
		switch(m_race.RaceState)
		{
			case TurnBasedRaceState.InActive:
				{
					message = Localisation.Strings.GetString("ID_AsyncRaceInactive");
				}
				break;

			case TurnBasedRaceState.WaitingLocalPlayer:
				{
					message = Localisation.Strings.GetString("ID_AsyncRaceWaitingLocalPlayer");
					waitingOnLocal = true;
				}
				break;

			case TurnBasedRaceState.WaitingNetworkPlayer:
				{
					// get the current player
					ITBPlayer currentPlayer = m_race.CurrentPlayer;
					// During a network player's turn the status shows that player's name, and
					// falls back to a generic waiting text when no current player is known.
					if(currentPlayer != null)
					{
						message = currentPlayer.Name;
					}
					else
					{
						message = Localisation.Strings.GetString("ID_AsyncRaceWaitingNetworkPlayer");
					}
				}
				break;

			case TurnBasedRaceState.WaitingServer:
				{
					message = Localisation.Strings.GetString("ID_AsyncRaceWaitingServer");
				}
				break;

			case TurnBasedRaceState.Completed:
				{
					message = Localisation.Strings.GetString("ID_AsyncRaceCompleted");
				}
				break;

			case TurnBasedRaceState.CompleteWithGhost:
				{
					message = Localisation.Strings.GetString("ID_AsyncRaceCompletedWithGhost");
				}
				break;
		}

		// enable/disable the pulse on the race
		PipeGUI_Pulse[] pulses = GetComponentsInChildren<PipeGUI_Pulse>();
		// Pulses run only during the local player's turn and are switched off in every other
		// state.
		if(pulses != null)
		{
			foreach(PipeGUI_Pulse p in pulses)
			{
				p.enabled = waitingOnLocal;
			}
		}

		// set the play state
		m_status.Text = message;

		// set the race number
		if(m_raceNumber != null)
		{
			// The format string takes the one-based number and the total, so the third of five
			// races is shown as 3 and 5.
			m_raceNumber.Text = string.Format(Localisation.Strings.GetString("ID_Summary_RaceNumber"), m_raceIndex + 1, m_numRaces);
		}

		// set the lap number
		if(m_lapCount != null)
		{
			m_lapCount.Text = string.Format("{0} {1}", m_race.NumLaps, Localisation.Strings.GetString("ID_laps"));
		}

		// enable the replay indicator if we have one and we should
		if(m_replayIndicator != null)
		{
			m_replayIndicator.SetActiveRecursively(m_race.RaceState == TurnBasedRaceState.CompleteWithGhost);
		}
	}
}
