/// <summary>
/// One participant's run of a race in a turn-based match, as kept in the match data: its times and
/// its ghost. The position is the rank of the race time among the race's results.
/// </summary>
public class TurnBasedPlayerResults : ITBPlayerResults
{
	private TurnBasedRace m_race;
	private int m_playerIndex;
	private float m_raceTime;
	private float m_bestLap;
	private byte[] m_ghostData;

	public TurnBasedPlayerResults(TurnBasedRace _race, int _playerIndex, float _raceTime, float _bestLap, byte[] _ghostData)
	{
		m_race = _race;
		m_playerIndex = _playerIndex;
		m_raceTime = _raceTime;
		m_bestLap = _bestLap;
		m_ghostData = _ghostData;
	}

	public ITBPlayer Player
	{
		get { return m_race.GetPlayer(m_playerIndex); }
	}

	public int PlayerIndex
	{
		get { return m_playerIndex; }
	}

	/// <summary>
	/// One-based; an equal time ranks behind the result sent first.
	/// </summary>
	public int Position
	{
		get
		{
			int position = 1;
			bool sentBefore = true;
			for (int i = 0; i < m_race.NumRaceResults; ++i)
			{
				ITBPlayerResults other = m_race.GetRaceResults(i);
				if (other == this)
				{
					sentBefore = false;
				}
				else if (other.RaceTime < m_raceTime || (sentBefore && other.RaceTime == m_raceTime))
				{
					++position;
				}
			}
			return position;
		}
	}

	public float RaceTime
	{
		get { return m_raceTime; }
	}

	public float BestLap
	{
		get { return m_bestLap; }
	}

	public byte[] GhostData
	{
		get { return m_ghostData; }
	}

	public void Serialise(ISerialiser _serialiser)
	{
		_serialiser.Serialise(ref m_playerIndex);
		_serialiser.Serialise(ref m_raceTime);
		_serialiser.Serialise(ref m_bestLap);

		// A length, -1 for none, then the bytes
		int length = (m_ghostData != null) ? m_ghostData.Length : -1;
		_serialiser.Serialise(ref length);
		if (_serialiser.IsReading)
		{
			m_ghostData = (length >= 0) ? new byte[length] : null;
		}
		for (int i = 0; i < length; ++i)
		{
			_serialiser.Serialise(ref m_ghostData[i]);
		}
	}
}
