// Stand-in for the game-service plug-in's turn-based match record: a copy of the match as the
// service reported it, with its participants in turn order, whose turn it is, whether it has
// ended and the data the game keeps with it.
public class GameCenterTurnBasedMatch
{
	public class Participant
	{
		// empty until the participant has joined the match
		public string playerID = "";
		public string alias = "";
	}

	public string matchID;
	public Participant[] participants;
	public int currentParticipant;
	public bool isEnded;
	public byte[] matchData;

	internal GameCenterTurnBasedMatch Copy()
	{
		GameCenterTurnBasedMatch copy = (GameCenterTurnBasedMatch)MemberwiseClone();
		copy.participants = new Participant[participants.Length];
		for( int i = 0; i < participants.Length; ++i )
		{
			copy.participants[i] = new Participant { playerID = participants[i].playerID, alias = participants[i].alias };
		}
		copy.matchData = matchData != null ? (byte[])matchData.Clone() : null;
		return copy;
	}
}
