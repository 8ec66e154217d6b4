// Stand-in for the game-service plug-in's leaderboard time scope.
public enum GameCenterLeaderboardTimeScope
{
	Today,
	Week,
	AllTime
}
