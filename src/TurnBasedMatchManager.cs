using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's side of the service's turn-based matches, on the race-control object: finds the
/// player's match and keeps its data, starts it with the races chosen, sends each turn's result
/// with the ghost recorded in it, resigns and removes matches, and tells the screens when the
/// match changes or the service is lost.
/// </summary>
[AddComponentMenu("Social/Turn Based Match Manager")]
public class TurnBasedMatchManager : MonoBehaviour
{
	public event Action OnGotoMatchEvent;
	public event Action OnGotoMatchFailedEvent;
	public event Action OnMatchDataUpdatedEvent;
	public event Action OnDisconnectedEvent;

	private bool m_isSupported = false;
	private RaceManager m_raceManager = null;
	private GameCenterTurnBasedMatch m_match = null;
	private TurnBasedTournament m_tournament = null;

	void Awake()
	{
		m_isSupported = GameCenterTurnBasedBinding.isTurnBasedMultiplayerAvailable();
		if (m_isSupported)
		{
			GameObject go = new GameObject();
			go.AddComponent<GameCenterTurnBasedManager>();

			GameCenterTurnBasedManager.matchFound += OnMatchFound;
			GameCenterTurnBasedManager.findMatchFailed += OnFindMatchFailed;
			GameCenterTurnBasedManager.matchUpdated += OnMatchUpdated;
			GameCenterTurnBasedManager.updateMatchFailed += OnUpdateMatchFailed;
			GameCenterManager.playerLoggedOut += OnPlayerLoggedOut;
		}

		m_raceManager = GetComponent<RaceManager>();
		if (m_raceManager != null)
		{
			m_raceManager.OnGhostRecorded += OnGhostRecorded;
		}
	}

	void OnDestroy()
	{
		if (m_isSupported)
		{
			GameCenterTurnBasedManager.matchFound -= OnMatchFound;
			GameCenterTurnBasedManager.findMatchFailed -= OnFindMatchFailed;
			GameCenterTurnBasedManager.matchUpdated -= OnMatchUpdated;
			GameCenterTurnBasedManager.updateMatchFailed -= OnUpdateMatchFailed;
			GameCenterManager.playerLoggedOut -= OnPlayerLoggedOut;
		}

		if (m_raceManager != null)
		{
			m_raceManager.OnGhostRecorded -= OnGhostRecorded;
		}
	}

	public bool IsSupported
	{
		get { return m_isSupported; }
	}

	/// <summary>
	/// Null until a match is found.
	/// </summary>
	public ITBTournament CurrentMatchData
	{
		get { return m_tournament; }
	}

	/// <summary>
	/// Answered by OnGotoMatchEvent once the match is current, or OnGotoMatchFailedEvent.
	/// </summary>
	public void FindMatch()
	{
		if (m_isSupported && GameCenterBinding.isPlayerAuthenticated())
		{
			GameCenterTurnBasedBinding.findMatch();
		}
		else if (OnGotoMatchFailedEvent != null)
		{
			OnGotoMatchFailedEvent();
		}
	}

	public bool IsCurrentPlayersTurn()
	{
		return m_tournament != null && m_tournament.IsLocalPlayersTurn;
	}

	/// <summary>
	/// Gives a new match, on the local player's turn, the races to run, in order.
	/// </summary>
	public bool StartMatch(List<RaceEvent> _races)
	{
		if (!IsCurrentPlayersTurn() || m_tournament.NumRaces != 0)
		{
			return false;
		}

		foreach (RaceEvent race in _races)
		{
			m_tournament.AddRace(race.name, race.m_numLaps, race.m_layout.m_reverseTrack || race.m_forceReverseTrack, race.m_variant);
		}
		GameCenterTurnBasedBinding.saveCurrentTurn(m_match.matchID, m_tournament.ToBytes());
		return true;
	}

	public bool QuitLocalPlayer()
	{
		if (m_tournament == null || !m_tournament.IsLocalPlayerInMatch)
		{
			return false;
		}

		GameCenterTurnBasedBinding.quitMatch(m_match.matchID);
		return true;
	}

	public bool RemoveCurrentMatch()
	{
		if (m_match == null)
		{
			return false;
		}

		GameCenterTurnBasedBinding.removeMatch(m_match.matchID);
		m_match = null;
		m_tournament = null;
		return true;
	}

	/// <summary>
	/// The run that ends the local player's turn on their pending race goes with the turn: its times
	/// from the race's save data, and its ghost.
	/// </summary>
	private void OnGhostRecorded(Vehicle _vehicle, RaceCampaignSave.RaceEventSaveData _saveData, byte[] _ghostData)
	{
		if (!IsCurrentPlayersTurn())
		{
			return;
		}

		int localPlayer = m_tournament.LocalPlayer.PlayerIndex;
		TurnBasedRace race = m_tournament.FindPendingRace(localPlayer);
		if (race == null || race.RaceEventName != _saveData.Race.name)
		{
			return;
		}

		int nextPlayer = m_tournament.AddResults(localPlayer, _saveData.BestTotalTime, _saveData.BestLapTime, _ghostData);
		byte[] matchData = m_tournament.ToBytes();
		if (nextPlayer == localPlayer)
		{
			GameCenterTurnBasedBinding.saveCurrentTurn(m_match.matchID, matchData);
		}
		else if (nextPlayer < 0)
		{
			GameCenterTurnBasedBinding.endMatch(m_match.matchID, matchData);
		}
		else
		{
			GameCenterTurnBasedBinding.endTurn(m_match.matchID, matchData);
		}
	}

	private void SetMatch(GameCenterTurnBasedMatch _match)
	{
		m_match = _match;

		string[] names = new string[_match.participants.Length];
		int localPlayer = 0;
		TurnBasedMatchState state = _match.isEnded ? TurnBasedMatchState.Ended : TurnBasedMatchState.InProgress;
		for (int i = 0; i < names.Length; ++i)
		{
			string playerID = _match.participants[i].playerID;
			if (playerID.Length == 0)
			{
				if (state == TurnBasedMatchState.InProgress)
				{
					state = TurnBasedMatchState.WaitingForPlayers;
				}
			}
			else
			{
				names[i] = _match.participants[i].alias;
				if (playerID == GameCenterBinding.playerIdentifier())
				{
					localPlayer = i;
				}
			}
		}

		m_tournament = new TurnBasedTournament(names, localPlayer, _match.currentParticipant, state);
		if (!m_tournament.FromBytes(_match.matchData))
		{
			Debug.LogError("TurnBased: Unable to read the data of match " + _match.matchID);
		}
	}

	private void OnMatchFound(GameCenterTurnBasedMatch _match)
	{
		SetMatch(_match);

		if (OnGotoMatchEvent != null)
		{
			OnGotoMatchEvent();
		}
	}

	private void OnFindMatchFailed(string _error)
	{
		Debug.Log("TurnBased: Failed to find a match: " + _error);

		if (OnGotoMatchFailedEvent != null)
		{
			OnGotoMatchFailedEvent();
		}
	}

	private void OnMatchUpdated(GameCenterTurnBasedMatch _match)
	{
		if (m_match != null && m_match.matchID == _match.matchID)
		{
			SetMatch(_match);
			MatchDataUpdated();
		}
	}

	/// <summary>
	/// What was not sent is dropped: the match goes back to the service's copy.
	/// </summary>
	private void OnUpdateMatchFailed(string _error)
	{
		Debug.LogError("TurnBased: Failed to update the match: " + _error);

		if (m_match != null)
		{
			SetMatch(m_match);
			MatchDataUpdated();
		}
	}

	private void OnPlayerLoggedOut()
	{
		if (OnDisconnectedEvent != null)
		{
			OnDisconnectedEvent();
		}
	}

	private void MatchDataUpdated()
	{
		if (OnMatchDataUpdatedEvent != null)
		{
			OnMatchDataUpdatedEvent();
		}
	}
}
