using System.Collections.Generic;
using System.IO;

/// <summary>
/// A turn-based match as the local player sees it: the races and the results sent for them, which
/// the game keeps with the service as the match data, and the players in turn order, whose turn it
/// is and the match's state, as the service reports them. A player's turn runs the first race they
/// have not run; having finished a race the others had already run, they go on to their next one,
/// otherwise the turn passes on. The match is over when every race is complete.
/// </summary>
public class TurnBasedTournament : ITBTournament
{
	private static readonly byte[] s_fourCC = CoreUtils.MakeFourCC("TBMD");
	private const int c_version = 1;

	private List<TurnBasedRace> m_races = new List<TurnBasedRace>();
	private TurnBasedPlayer[] m_players;
	private int m_localPlayer;
	private int m_currentPlayer;
	private TurnBasedMatchState m_matchState;

	/// <summary>
	/// _playerNames in turn order, null for a seat nobody has joined yet. The local player takes the
	/// colour chosen in Settings, the others the lowest colours left.
	/// </summary>
	public TurnBasedTournament(string[] _playerNames, int _localPlayer, int _currentPlayer, TurnBasedMatchState _matchState)
	{
		m_players = new TurnBasedPlayer[_playerNames.Length];
		int colour = 0;
		for (int i = 0; i < _playerNames.Length; ++i)
		{
			int colourIndex = Settings.PlayerColour;
			if (i != _localPlayer)
			{
				if (colour == Settings.PlayerColour)
				{
					++colour;
				}
				colourIndex = colour++;
			}
			if (_playerNames[i] != null)
			{
				m_players[i] = new TurnBasedPlayer(colourIndex, i, _playerNames[i]);
			}
		}
		m_localPlayer = _localPlayer;
		m_currentPlayer = _currentPlayer;
		m_matchState = _matchState;
	}

	public int NumRaces
	{
		get { return m_races.Count; }
	}

	public ITBRace GetRace(int _index)
	{
		return m_races[_index];
	}

	public TurnBasedMatchState MatchState
	{
		get { return m_matchState; }
	}

	public bool IsLocalPlayerInMatch
	{
		get { return m_matchState != TurnBasedMatchState.Ended; }
	}

	public bool IsLocalPlayersTurn
	{
		get { return IsLocalPlayerInMatch && m_currentPlayer == m_localPlayer; }
	}

	public int NumPlayers
	{
		get { return m_players.Length; }
	}

	public ITBPlayer GetPlayer(int _playerIndex)
	{
		return m_players[_playerIndex];
	}

	public ITBPlayer LocalPlayer
	{
		get { return m_players[m_localPlayer]; }
	}

	public ITBPlayer CurrentPlayer
	{
		get { return m_players[m_currentPlayer]; }
	}

	public void AddRace(string _raceEventName, int _numLaps, bool _reversed, RaceLayout.Variant _variant)
	{
		m_races.Add(new TurnBasedRace(this, _raceEventName, _numLaps, _reversed, _variant));
	}

	/// <summary>
	/// The first race the player has not run, null when none is left.
	/// </summary>
	public TurnBasedRace FindPendingRace(int _playerIndex)
	{
		foreach (TurnBasedRace race in m_races)
		{
			if (!race.HasResults(_playerIndex))
			{
				return race;
			}
		}
		return null;
	}

	/// <summary>
	/// Adds the player's run of their pending race and returns who takes the next turn: the same
	/// player when it completed the race and another is left for them, else the next player in turn
	/// order with a race left, or -1 when every race is complete.
	/// </summary>
	public int AddResults(int _playerIndex, float _raceTime, float _bestLap, byte[] _ghostData)
	{
		TurnBasedRace race = FindPendingRace(_playerIndex);
		race.AddResults(_playerIndex, _raceTime, _bestLap, _ghostData);

		if (race.IsComplete && FindPendingRace(_playerIndex) != null)
		{
			return _playerIndex;
		}

		for (int i = 1; i <= m_players.Length; ++i)
		{
			int next = (_playerIndex + i) % m_players.Length;
			if (FindPendingRace(next) != null)
			{
				return next;
			}
		}
		return -1;
	}

	public byte[] ToBytes()
	{
		MemoryStream stream = new MemoryStream();
		using (WriteSerialiser writer = new WriteSerialiser(stream))
		{
			Serialise(writer);
		}
		return stream.ToArray();
	}

	/// <summary>
	/// No data is a match without races yet; data that does not read back whole leaves no races and
	/// returns false.
	/// </summary>
	public bool FromBytes(byte[] _data)
	{
		m_races.Clear();
		if (_data == null || _data.Length == 0)
		{
			return true;
		}

		try
		{
			using (ReadSerialiser reader = new ReadSerialiser(new MemoryStream(_data)))
			{
				if (Serialise(reader))
				{
					return true;
				}
			}
		}
		catch (IOException)
		{
		}
		catch (System.FormatException)
		{
		}

		m_races.Clear();
		return false;
	}

	private bool Serialise(ISerialiser _serialiser)
	{
		int version = c_version;
		if (!_serialiser.FourCC(s_fourCC))
		{
			return false;
		}
		_serialiser.Serialise(ref version);
		if (version != c_version)
		{
			return false;
		}

		int numRaces = m_races.Count;
		_serialiser.Serialise(ref numRaces);
		for (int i = 0; i < numRaces; ++i)
		{
			if (_serialiser.IsReading)
			{
				AddRace(null, 0, false, RaceLayout.Variant.Standard);
			}
			if (!m_races[i].Serialise(_serialiser))
			{
				return false;
			}
		}

		return _serialiser.EndOfSerialise();
	}
}
