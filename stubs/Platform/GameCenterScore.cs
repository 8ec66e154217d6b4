// Stand-in for the game-service plug-in's score record: one score reported to a leaderboard.
public class GameCenterScore
{
	public string category;
	public string playerId;
	public string alias;
	public long value;
}
