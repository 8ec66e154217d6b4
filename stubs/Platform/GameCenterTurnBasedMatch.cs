// Stand-in for the game-service plug-in's turn-based match record: the match as the service
// reported it (and keeps it in its file), with its participants in turn order, whose turn it is,
// whether it has ended and the data the game keeps with it.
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
}
