/*
 * Holds one race's settings and the list of results sent for it, and forwards player and turn
 * queries to the owning tournament. RaceState is worked out fresh on each read from the result
 * count, whether every result has a ghost, the match state, and whether this is the local player's
 * pending race. Serialise writes the settings and then each result in order; on reading it appends
 * placeholder results and lets each one fill itself in.
 */
using System.Collections.Generic;

/// <summary>
/// One race of a turn-based match: the race event with its laps, direction and variant, and the
/// results sent for it so far, in the order sent. Its state is the one the local player sees.
/// </summary>
public class TurnBasedRace : ITBRace
{
	private TurnBasedTournament m_tournament;
	private string m_raceEventName;
	private int m_numLaps;
	private bool m_reversed;
	private RaceLayout.Variant m_variant;
	/// <summary>
	/// Kept in send order: TurnBasedPlayerResults.Position uses this order to rank equal times, and
	/// Serialise preserves it.
	/// </summary>
	private List<TurnBasedPlayerResults> m_results = new List<TurnBasedPlayerResults>();

	public TurnBasedRace(TurnBasedTournament _tournament, string _raceEventName, int _numLaps, bool _reversed, RaceLayout.Variant _variant)
	{
		m_tournament = _tournament;
		m_raceEventName = _raceEventName;
		m_numLaps = _numLaps;
		m_reversed = _reversed;
		m_variant = _variant;
	}

	public string RaceEventName
	{
		get { return m_raceEventName; }
	}

	public int NumLaps
	{
		get { return m_numLaps; }
	}

	public bool Reversed
	{
		get { return m_reversed; }
	}

	public RaceLayout.Variant Variant
	{
		get { return m_variant; }
	}

	public int NumPlayers
	{
		get { return m_tournament.NumPlayers; }
	}

	public ITBPlayer GetPlayer(int _playerIndex)
	{
		return m_tournament.GetPlayer(_playerIndex);
	}

	public ITBPlayer LocalPlayer
	{
		get { return m_tournament.LocalPlayer; }
	}

	public ITBPlayer CurrentPlayer
	{
		get { return m_tournament.CurrentPlayer; }
	}

	public TurnBasedRaceState RaceState
	{
		get
		{
			if (IsComplete)
			{
				// A complete race counts as CompleteWithGhost only if every result has non-empty
				// ghost data; one null or empty ghost makes it Completed.
				foreach (TurnBasedPlayerResults results in m_results)
				{
					if (results.GhostData == null || results.GhostData.Length == 0)
					{
						return TurnBasedRaceState.Completed;
					}
				}
				return TurnBasedRaceState.CompleteWithGhost;
			}

			if (m_tournament.MatchState == TurnBasedMatchState.Ended)
			{
				return TurnBasedRaceState.InActive;
			}

			// FindPendingRace returns the first race the local player has not run, so at most one
			// race at a time can be WaitingLocalPlayer.
			if (m_tournament.IsLocalPlayersTurn && m_tournament.FindPendingRace(LocalPlayer.PlayerIndex) == this)
			{
				return TurnBasedRaceState.WaitingLocalPlayer;
			}

			// A race nobody has run yet waits for its turn to come
			return (m_results.Count > 0) ? TurnBasedRaceState.WaitingNetworkPlayer : TurnBasedRaceState.InActive;
		}
	}

	public int NumRaceResults
	{
		get { return m_results.Count; }
	}

	/// <summary>
	/// The index counts results in the order sent, from 0 to NumRaceResults - 1, and is not matched
	/// against PlayerIndex.
	/// </summary>
	public ITBPlayerResults GetRaceResults(int _playerIndex)
	{
		return m_results[_playerIndex];
	}

	public bool HasResults(int _playerIndex)
	{
		foreach (TurnBasedPlayerResults results in m_results)
		{
			if (results.PlayerIndex == _playerIndex)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Every player of the match has run it.
	/// </summary>
	public bool IsComplete
	{
		get { return m_results.Count == m_tournament.NumPlayers; }
	}

	public void AddResults(int _playerIndex, float _raceTime, float _bestLap, byte[] _ghostData)
	{
		m_results.Add(new TurnBasedPlayerResults(this, _playerIndex, _raceTime, _bestLap, _ghostData));
	}

	public bool Serialise(ISerialiser _serialiser)
	{
		// The enum goes through an int copy; when reading, the cast afterwards stores the value
		// that was read.
		int variant = (int)m_variant;
		_serialiser.Serialise(ref m_raceEventName);
		_serialiser.Serialise(ref m_numLaps);
		_serialiser.Serialise(ref m_reversed);
		_serialiser.Serialise(ref variant);
		m_variant = (RaceLayout.Variant)variant;

		int numResults = m_results.Count;
		_serialiser.Serialise(ref numResults);
		for (int i = 0; i < numResults; ++i)
		{
			// This relies on m_results starting empty, which holds because the tournament adds a
			// fresh race before reading each one.
			if (_serialiser.IsReading)
			{
				m_results.Add(new TurnBasedPlayerResults(this, 0, 0.0f, 0.0f, null));
			}
			m_results[i].Serialise(_serialiser);
		}

		// A false result here makes the tournament's Serialise fail, and FromBytes then clears
		// every race.
		return _serialiser.Sentinal();
	}
}
