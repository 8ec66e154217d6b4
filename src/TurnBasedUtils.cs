using UnityEngine;

/// <summary>
/// Builds the race events that run a turn-based race: a copy of the campaign's event, set to the
/// match's laps, direction and variant, whose player data carries, under each colour, the player's
/// name and ghost.
/// </summary>
public static class TurnBasedUtils
{
	/// <summary>
	/// The local player races the ghosts of those who have run the race already; their own run is
	/// recorded as the ghost that goes with the turn. All start from the same place on the grid.
	/// </summary>
	public static RaceEvent CreateTurn(ITBRace _race, RaceCampaign _campaign)
	{
		RaceEvent turn = CreateRaceEvent(_race, _campaign);

		ITBPlayer localPlayer = _race.LocalPlayer;
		turn.m_humanMask = 1 << localPlayer.ColourIndex;
		turn.m_playerData[localPlayer.ColourIndex].m_name = localPlayer.Name;

		// The ghosts take the player numbers after the human's
		for (int i = 0; i < _race.NumRaceResults; ++i)
		{
			AddGhost(turn, _race.GetRaceResults(i), -1);
		}

		turn.m_runFlags = RaceEvent.RunFlags.RecordPlayerGhost | RaceEvent.RunFlags.SameStartPosition;
		return turn;
	}

	/// <summary>
	/// Every player's ghost, numbered by their place in the match, races again.
	/// </summary>
	public static RaceEvent CreateReplay(ITBRace _race, RaceCampaign _campaign)
	{
		RaceEvent replay = CreateRaceEvent(_race, _campaign);

		for (int i = 0; i < _race.NumRaceResults; ++i)
		{
			ITBPlayerResults results = _race.GetRaceResults(i);
			AddGhost(replay, results, results.Player.PlayerIndex);
		}

		replay.m_runFlags = RaceEvent.RunFlags.SameStartPosition;
		return replay;
	}

	private static RaceEvent CreateRaceEvent(ITBRace _race, RaceCampaign _campaign)
	{
		RaceEvent raceEvent = (RaceEvent)Object.Instantiate(_campaign.m_tours[0].FindRace(_race.RaceEventName));
		raceEvent.name = _race.RaceEventName;
		raceEvent.m_numLaps = _race.NumLaps;
		raceEvent.m_forceReverseTrack = _race.Reversed;
		raceEvent.m_variant = _race.Variant;
		raceEvent.m_humanMask = 0;
		raceEvent.m_aiMask = 0;
		raceEvent.m_playerData = new RaceEvent.PlayerData[4];
		return raceEvent;
	}

	private static void AddGhost(RaceEvent _raceEvent, ITBPlayerResults _results, int _playerIndex)
	{
		ITBPlayer player = _results.Player;
		if (_results.GhostData != null)
		{
			_raceEvent.m_aiMask |= 1 << player.ColourIndex;
			_raceEvent.m_playerData[player.ColourIndex].m_name = player.Name;
			_raceEvent.m_playerData[player.ColourIndex].m_playerIndex = _playerIndex;
			_raceEvent.m_playerData[player.ColourIndex].m_ghostData = _results.GhostData;
		}
	}
}
