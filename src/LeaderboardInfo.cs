using UnityEngine;

// A leaderboard of the game service: its ID ("" when the board is not on the service) and which
// way scores rank.
public class LeaderboardInfo : ScriptableObject
{
	public enum SortOrder
	{
		HighToLow,
		LowToHigh
	}

	public string m_id = string.Empty;
	public SortOrder m_sortOrder;

	public string ID { get { return m_id; } }
}
