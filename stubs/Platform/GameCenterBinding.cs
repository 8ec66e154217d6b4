// Stand-in for the game-service plug-in's static binding: sign-in, achievements and leaderboards
// kept by the service in memory, its own screens logged; requests are answered through
// GameCenterManager's events a frame later, and fail when the player is not signed in by then.
using System.Collections.Generic;
using UnityEngine;

public static class GameCenterBinding
{
	private const string c_notAuthenticated = "The local player is not authenticated";

	internal static bool s_authenticated;
	// per player: achievement identifier to percent complete
	internal static readonly Dictionary<string, Dictionary<string, float>> s_achievements = new Dictionary<string, Dictionary<string, float>>();
	// per leaderboard: the scores in the order they were reported
	internal static readonly Dictionary<string, List<GameCenterScore>> s_scores = new Dictionary<string, List<GameCenterScore>>();

	public static bool isGameCenterAvailable()
	{
		return true;
	}

	public static bool isPlayerAuthenticated()
	{
		return s_authenticated;
	}

	public static string playerIdentifier()
	{
		return s_authenticated ? PlatformHost.PlayerID : string.Empty;
	}

	public static string playerAlias()
	{
		return s_authenticated ? PlatformHost.PlayerAlias : string.Empty;
	}

	// succeeds when the device has a signed-in account (PlatformHost.GameCenterAccount)
	public static void authenticateLocalPlayer()
	{
		if( PlatformHost.GameCenterAccount )
		{
			s_authenticated = true;
			GameCenterManager.Answer( GameCenterManager.OnPlayerAuthenticated );
		}
		else
		{
			GameCenterManager.Answer( () => GameCenterManager.OnPlayerFailedToAuthenticate("No account is signed in on this device") );
		}
	}

	// the service's banners are drawn by the service itself: nothing here draws
	public static void showCompletionBannerForAchievements()
	{
	}

	public static void getAchievements()
	{
		GameCenterManager.Answer( () =>
		{
			if( !s_authenticated )
			{
				GameCenterManager.OnLoadAchievementsFailed( c_notAuthenticated );
				return;
			}
			List<GameCenterAchievement> achievements = new List<GameCenterAchievement>();
			foreach( KeyValuePair<string, float> item in PlayerAchievements() )
			{
				achievements.Add( new GameCenterAchievement { identifier = item.Key, percentComplete = item.Value } );
			}
			GameCenterManager.OnAchievementsLoaded( achievements );
		} );
	}

	public static void reportAchievement( string _identifier, float _percentComplete )
	{
		GameCenterManager.Answer( () =>
		{
			if( !s_authenticated )
			{
				GameCenterManager.OnReportAchievementFailed( c_notAuthenticated );
				return;
			}
			// the service never lowers an achievement's progress
			Dictionary<string, float> achievements = PlayerAchievements();
			float percent;
			if( !achievements.TryGetValue(_identifier, out percent) || _percentComplete > percent )
			{
				achievements[_identifier] = _percentComplete;
			}
			GameCenterManager.OnReportAchievementFinished( _identifier );
		} );
	}

	public static void resetAchievements()
	{
		GameCenterManager.Answer( () =>
		{
			if( !s_authenticated )
			{
				GameCenterManager.OnResetAchievementsFailed( c_notAuthenticated );
				return;
			}
			PlayerAchievements().Clear();
			GameCenterManager.OnResetAchievementsFinished();
		} );
	}

	public static void showAchievements()
	{
		Debug.Log( "[GameCenter] achievements shown" );
	}

	public static void reportScore( long _score, string _leaderboardId )
	{
		GameCenterManager.Answer( () =>
		{
			if( !s_authenticated )
			{
				GameCenterManager.OnReportScoreFailed( c_notAuthenticated );
				return;
			}
			List<GameCenterScore> scores;
			if( !s_scores.TryGetValue(_leaderboardId, out scores) )
			{
				scores = new List<GameCenterScore>();
				s_scores[_leaderboardId] = scores;
			}
			scores.Add( new GameCenterScore { category = _leaderboardId, playerId = PlatformHost.PlayerID, alias = PlatformHost.PlayerAlias, value = _score } );
			GameCenterManager.OnReportScoreFinished( _leaderboardId );
		} );
	}

	// _start and _end are 1 based and inclusive; the only friend a player has here is themself
	public static void retrieveScores( bool _friendsOnly, GameCenterLeaderboardTimeScope _timeScope, int _start, int _end, string _leaderboardId )
	{
		GameCenterManager.Answer( () =>
		{
			if( !s_authenticated )
			{
				GameCenterManager.OnRetrieveScoresFailed( c_notAuthenticated );
				return;
			}
			List<GameCenterScore> found = new List<GameCenterScore>();
			List<GameCenterScore> scores;
			if( s_scores.TryGetValue(_leaderboardId, out scores) )
			{
				foreach( GameCenterScore score in scores )
				{
					if( !_friendsOnly || score.playerId == PlatformHost.PlayerID )
					{
						found.Add( score );
					}
				}
			}
			int first = Mathf.Max( _start, 1 ) - 1;
			int count = Mathf.Max( 0, Mathf.Min(_end, found.Count) - first );
			GameCenterManager.OnScoresLoaded( found.GetRange(System.Math.Min(first, found.Count), count) );
		} );
	}

	public static void showLeaderboardWithTimeScopeAndLeaderboard( GameCenterLeaderboardTimeScope _timeScope, string _leaderboardId )
	{
		Debug.Log( string.Format("[GameCenter] leaderboard {0} shown ({1})", _leaderboardId, _timeScope) );
	}

	private static Dictionary<string, float> PlayerAchievements()
	{
		Dictionary<string, float> achievements;
		if( !s_achievements.TryGetValue(PlatformHost.PlayerID, out achievements) )
		{
			achievements = new Dictionary<string, float>();
			s_achievements[PlatformHost.PlayerID] = achievements;
		}
		return achievements;
	}
}
