// Stand-in for the game-service plug-in's achievement record: an achievement's progress as the
// service holds it for the signed-in player.
public class GameCenterAchievement
{
	public string identifier;
	public float percentComplete;
}
