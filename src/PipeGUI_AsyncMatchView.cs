using UnityEngine;

/// <summary>
/// Lists every race of the current turn-based match, shows whose turn it is and offers take-turn,
/// replay, resign and delete actions.
/// </summary>
public class PipeGUI_AsyncMatchView : MonoBehaviour
{
	AudioPlayer m_audioPlayer = null;

	GameManager m_gameManager = null;
	TurnBasedMatchManager m_turnBasedMatchManager = null;
	ITBTournament m_tournament = null;

	public RaceCampaign m_campaign = null;
	public UIScrollList m_trackList = null;
	public GameObject m_listItemPrefab = null;
	public SpriteText m_title = null;
	
	public AudioBank m_alertBank = null;

	public PackedSprite m_resignDeleteSprite = null;
	public GameObject m_watchReplayButton = null;

	/// <summary>
	/// The audio player is created here, before Start, so PlayAlert can rely on it whenever match
	/// data arrives.
	/// </summary>
	void Awake()
	{
		// get a reference to the audio player
		m_audioPlayer = GetComponent<AudioPlayer>();
		if(m_audioPlayer == null)
		{
			m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		}
	}
	
	void Start()
	{
		ITBTournament onlineMatch = null;

		// find the race control
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if(raceControl != null)
		{
			// get a reference to the game manager and the multiplayer manager
			m_gameManager = raceControl.GetComponent<GameManager>();
			m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();

			// if we have one...
			if(m_turnBasedMatchManager != null)
			{
				// get the current match
				onlineMatch = m_turnBasedMatchManager.CurrentMatchData;

				// register for the refresh event
				m_turnBasedMatchManager.OnMatchDataUpdatedEvent += OnMatchDataUpdated;
			}
		}

		SetTour(onlineMatch);
	}
	
	void OnDestroy()
	{
		if(m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnMatchDataUpdatedEvent -= OnMatchDataUpdated;
		}
	}

	/// <summary>
	/// Replaces the shown match and rebuilds the list at once; a null tour leaves the list empty.
	/// </summary>
	public void SetTour(ITBTournament _tour)
	{
		m_tournament = _tour;
		Refresh();
	}

	/// <summary>
	/// Rebuilds the list in two passes: first all items are created, then each is filled from the
	/// race with the same index.
	/// </summary>
	void Refresh()
	{
		// clear the list
		m_trackList.ClearList(true);

		// bail if we've got no tournament
		if(m_tournament == null)
		{
			return;
		}

		// find out if we have a player's turn and what race that is
		ITBRace raceToSelect = FindPlayerTurn();

		// if we didn't find that, we might in the middle of a race
		ITBRace activeRace = FindActiveRace();

		// default to the last race if there is one
		int defaultRace = m_tournament.NumRaces - 1;

		// get the number of races
		int numRaces = m_tournament.NumRaces;

		// create the correct number of races
		for(int i = 0; i < numRaces; i++)
		{
			// create the item
      PipeGUI_FreeplayTrackWidget trackWidget = m_trackList.CreateItem(m_listItemPrefab).gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();

			// fill it in
      trackWidget.Manager = this;
    }

		// get the decoded race list
		RaceTour tour = m_campaign.m_tours[0];

		// set each item from the list
		for(int i = 0; i < numRaces; i++)
		{
			// get the race we want
			ITBRace race = m_tournament.GetRace(i);

			// get the widget for the item
			IUIListObject item = m_trackList.GetItem(i);

			// get the freeplay widget
			PipeGUI_FreeplayTrackWidget freeplayWidget = item.gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
			if(freeplayWidget != null)
			{
				// find the race event
				RaceEvent raceEvent = tour.FindRace(race.RaceEventName);

				// fill in what we already have
				freeplayWidget.SetRaceData(raceEvent);
			}

			// get the async widget
			PipeGUI_AsyncTrackWidget asyncWidget = item.gameObject.GetComponent<PipeGUI_AsyncTrackWidget>();
			if(asyncWidget != null)
			{
				// set the data from the race
				asyncWidget.SetData(race, i, numRaces);
			}

			// decide whether to mark this one as active or not
			if(race == activeRace)
			{
				// Only the first race that is neither Completed nor CompleteWithGhost can match
				// here, so that race wins over the default.
				defaultRace = i;
			}
		}

		// select the correct race
		if(defaultRace >= 0)
		{
			// select the chosen race
			m_trackList.ScrollToItem(defaultRace, 0.0f);
		}

		// update the match text
		if(m_title != null)
		{
			string titleText = string.Empty;
			// The local player's turn takes priority over the match state in the title; unlisted
			// states leave the title empty.
			if(raceToSelect != null)
			{
				titleText = Localisation.Strings.GetString("ID_AsyncTitlePlayerTurn");
			}
			else
			{
				// display the match state
				switch(m_tournament.MatchState)
				{
					case TurnBasedMatchState.InProgress:
						titleText = Localisation.Strings.GetString("ID_AsyncTitleInProgress");
						break;

					case TurnBasedMatchState.WaitingForPlayers:
						titleText = Localisation.Strings.GetString("ID_AsyncTitleWaitingForPlayers");
						break;

					case TurnBasedMatchState.Ended:
						titleText = Localisation.Strings.GetString("ID_AsyncTitleMatchFinished");
						break;
				}
			}

			m_title.Text = titleText;
		}

		// set the resign button
		if(m_resignDeleteSprite != null)
		{
			// The button is shown again on every refresh, since a resign hides it and a later
			// update may bring back a match.
			m_resignDeleteSprite.gameObject.SetActiveRecursively(true);

			// get the corresponding animation
			UVAnimation anim = m_resignDeleteSprite.GetAnim(m_tournament.IsLocalPlayerInMatch ? "Resign" : "Delete");
			if(anim != null)
			{
				m_resignDeleteSprite.PlayAnim(anim);
				m_resignDeleteSprite.defaultAnim = anim.index;
			}
		}

		// update the replay button
		if(m_watchReplayButton != null)
		{
			m_watchReplayButton.SetActiveRecursively(FindLastCompleteWithGhost() != null);
		}
	}

	/// <summary>
	/// The alert only plays when fresh data arrives from the match manager, not on the first Start
	/// refresh.
	/// </summary>
	void OnMatchDataUpdated()
	{
		// if we have a match manager...
		if(m_turnBasedMatchManager != null)
		{
			// refresh us from the match data
			ITBTournament currentTour = m_turnBasedMatchManager.CurrentMatchData;
			SetTour(currentTour);

			// if there's a match and it's the player's turn, play the alert
			if(m_tournament != null && FindPlayerTurn() != null)
			{
				PlayAlert();
			}
		}
		else
		{
			Refresh();
		}
	}
	
	/// <summary>
	/// Called by PipeGUI_FreeplayTrackWidget through SendMessage; races in other states do nothing.
	/// </summary>
	void OnWidgetSelected(PipeGUI_FreeplayTrackWidget _widget)
	{
		// get the async stuff from the widget
		PipeGUI_AsyncTrackWidget asyncWidget = _widget.GetComponent<PipeGUI_AsyncTrackWidget>();
		if(asyncWidget != null)
		{
			// see what the track status is
			switch(asyncWidget.Race.RaceState)
			{
				case TurnBasedRaceState.InActive:
				case TurnBasedRaceState.WaitingNetworkPlayer:
					{
						// do nothing
					}
					break;

				case TurnBasedRaceState.WaitingLocalPlayer:
					{
						// we have to take this turn
						if(m_gameManager != null)
						{
							RaceEvent turn = TurnBasedUtils.CreateTurn(asyncWidget.Race, m_campaign);
							m_gameManager.RaceSelected(turn);
						}
					}
					break;

				case TurnBasedRaceState.CompleteWithGhost:
					{
						// we just want to replay this race
						if(m_gameManager != null)
						{
							RaceEvent replay = TurnBasedUtils.CreateReplay(asyncWidget.Race, m_campaign);
							// The race number shown is one-based, and the scores cover only the
							// races before this one.
							m_gameManager.TournamentReplaySelected(replay, FindRaceIndex(asyncWidget.Race) + 1, m_tournament.NumRaces, CalculateScores(asyncWidget.Race));
						}
					}
					break;
			}
		}
	}

	void OnBackSelected()
	{
		if(m_gameManager != null)
		{
			m_gameManager.GoBack();
		}
	}

	void OnResignDeleteSelected()
	{
		// do nothing if we don't have a match manager or a match
		if(m_turnBasedMatchManager == null || m_tournament == null)
		{
			return;
		}

		// decide whether we're resigning or not
		if(m_tournament.IsLocalPlayerInMatch)
		{
			// ask if we can resign or not
			Platform.ShowDialog(Localisation.Strings.GetString("ID_AsyncResignTitle"),
								Localisation.Strings.GetString("ID_AsyncResignBody"),
								Localisation.Strings.GetString("ID_AsyncCancel"),
								Localisation.Strings.GetString("ID_AsyncConfirm"),
								new Platform.OnDialogResult(OnResignMatch));
		}
		else
		{
			// ask if we can delete or not
			Platform.ShowDialog(Localisation.Strings.GetString("ID_AsyncDeleteTitle"),
								Localisation.Strings.GetString("ID_AsyncDeleteBody"),
								Localisation.Strings.GetString("ID_AsyncCancel"),
								Localisation.Strings.GetString("ID_AsyncConfirm"),
								new Platform.OnDialogResult(OnDeleteMatch));
		}
	}

	/// <summary>
	/// Dialog callback; the resign button is hidden only when leaving the match succeeds.
	/// </summary>
	void OnResignMatch(bool _confirmed)
	{
		if(_confirmed)
		{
			// remove the local player from the match
			if(m_turnBasedMatchManager.QuitLocalPlayer())
			{
				// remove the resign button
				m_resignDeleteSprite.gameObject.SetActiveRecursively(false);
			}
			else
			{
				Debug.LogError("Failed to resign match");
			}
		}
	}

	/// <summary>
	/// Dialog callback; the screen goes back to the main menu only after the match is removed.
	/// </summary>
	void OnDeleteMatch(bool _confirmed)
	{
		if(_confirmed)
		{
			// remove the match our of cloud saves
			if(m_turnBasedMatchManager.RemoveCurrentMatch())
			{
				// load up the next frontend element
				if(m_gameManager != null)
				{
					m_gameManager.OnOptionsReturnToMainMenu();
				}
			}
			else
			{
				Debug.LogError("Failed to remove match");
			}
		}
	}

	void OnWatchReplaySelected()
	{
		// find the relevant race to replay
		ITBRace race = FindLastCompleteWithGhost();
		if(race != null)
		{
			// select that track
			m_trackList.ScrollToItem(FindRaceIndex(race), 0.5f);

			// send a replay event
			if(m_gameManager != null)
			{
				RaceEvent replay = TurnBasedUtils.CreateReplay(race, m_campaign);
				m_gameManager.TournamentReplaySelected(replay, FindRaceIndex(race) + 1, m_tournament.NumRaces, CalculateScores(race));
			}
		}
	}

	ITBRace FindPlayerTurn()
	{
		for(int i = 0; i < m_tournament.NumRaces; i++)
		{
			ITBRace race = m_tournament.GetRace(i);
			if(race.RaceState == TurnBasedRaceState.WaitingLocalPlayer)
			{
				return race;
			}
		}

		return null;
	}

	ITBRace FindActiveRace()
	{
		for(int i = 0; i < m_tournament.NumRaces; i++)
		{
			ITBRace race = m_tournament.GetRace(i);
			if(race.RaceState != TurnBasedRaceState.Completed &&
			   race.RaceState != TurnBasedRaceState.CompleteWithGhost)
			{
				return race;
			}
		}

		return null;
	}
	
	ITBRace FindLastCompleteWithGhost()
	{
		// go backwards
		for(int i = m_tournament.NumRaces - 1; i >= 0; i--)
		{
			ITBRace race = m_tournament.GetRace(i);
			if(race.RaceState == TurnBasedRaceState.CompleteWithGhost)
			{
				return race;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Returns 0 rather than -1 for a race not in the tournament, so callers always get a valid
	/// index.
	/// </summary>
	int FindRaceIndex(ITBRace _race)
	{
		for(int i = 0; i < m_tournament.NumRaces; i++)
		{
			if(_race == m_tournament.GetRace(i))
			{
				return i;
			}
		}

		return 0;
	}

	/// <summary>
	/// Adds up position points per player for every completed race before the given one; the given
	/// race itself is not counted.
	/// </summary>
	GameManager.TournamentScores[] CalculateScores(ITBRace _race)
	{
		// create the result array to return
		GameManager.TournamentScores[] scores = new GameManager.TournamentScores[4];

		// iterate through all the tracks in turn, from 0 until this track
		for(int i = 0; i < m_tournament.NumRaces; i++)
		{
			ITBRace race = m_tournament.GetRace(i);
			if(race == _race)
			{
				break;
			}

			if(race.RaceState == TurnBasedRaceState.Completed ||
			   race.RaceState == TurnBasedRaceState.CompleteWithGhost)
			{
				for(int j = 0; j < race.NumRaceResults; j++)
				{
					ITBPlayerResults result = race.GetRaceResults(j);
					if(result != null)
					{
						int points = RaceCampaign.GetPointsForPosition(result.Position);
						scores[result.Player.PlayerIndex].m_points += points;
					}
				}
			}
		}

		return scores;
	}

	void PlayAlert()
	{
		if(m_alertBank != null)
		{
			m_audioPlayer.PlayRandomGUIClip(m_alertBank, 1.0f, 1.0f);
		}
	}
}
