using System;
using UnityEngine;

[Serializable]
public class RaceCampaign : ScriptableObject
{	
	public enum Type
	{
		SinglePlayer,
		Multiplayer,
		TurnBased
	}
	
	public enum EventUnlockType
	{
		None,
		LockLast
	}
	
	public string           m_displayName;
	public Type             m_type = Type.SinglePlayer;
	public EventUnlockType  m_eventUnlockType = EventUnlockType.None;
	public RaceTour[]       m_tours;

	public LeaderboardInfo	m_totalNutsLeaderboard;

	public string DisplayName
	{
		get { return m_displayName; }
	}

	//Points for an event finish. Position is 1-based.
	public static int GetPointsForPosition(int _position)
	{
		switch (_position)
		{
		case 1:  return 3;
		case 2:  return 2;
		case 3:  return 1;
		default: return 0;
		}
	}

	//Points for an event bonus. Always 0 for now.
	public static int GetPointsForBonus()
	{
		return 0;
	}
}
