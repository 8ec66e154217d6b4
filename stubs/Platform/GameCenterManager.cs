// Stand-in for the game-service plug-in's manager: the object that receives the service's answers
// and raises them as static events, a frame after the request, as the native side answers.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameCenterManager : PluginManager<GameCenterManager>
{
	public static event Action playerAuthenticated;
	public static event Action<string> playerFailedToAuthenticate;
	public static event Action playerLoggedOut;
	public static event Action<List<GameCenterAchievement>> achievementsLoaded;
	public static event Action<string> loadAchievementsFailed;
	public static event Action resetAchievementsFinished;
	public static event Action<string> resetAchievementsFailed;
	public static event Action<string> reportAchievementFinished;
	public static event Action<string> reportAchievementFailed;
	public static event Action<List<GameCenterScore>> scoresLoaded;
	public static event Action<string> retrieveScoresFailed;
	public static event Action<string> reportScoreFinished;
	public static event Action<string> reportScoreFailed;

	protected override void Awake()
	{
		base.Awake();
		DontDestroyOnLoad( gameObject );
	}

	internal static void OnPlayerAuthenticated() { if( playerAuthenticated != null ) playerAuthenticated(); }
	internal static void OnPlayerFailedToAuthenticate( string _error ) { if( playerFailedToAuthenticate != null ) playerFailedToAuthenticate( _error ); }
	internal static void OnPlayerLoggedOut() { if( playerLoggedOut != null ) playerLoggedOut(); }
	internal static void OnAchievementsLoaded( List<GameCenterAchievement> _achievements ) { if( achievementsLoaded != null ) achievementsLoaded( _achievements ); }
	internal static void OnLoadAchievementsFailed( string _error ) { if( loadAchievementsFailed != null ) loadAchievementsFailed( _error ); }
	internal static void OnResetAchievementsFinished() { if( resetAchievementsFinished != null ) resetAchievementsFinished(); }
	internal static void OnResetAchievementsFailed( string _error ) { if( resetAchievementsFailed != null ) resetAchievementsFailed( _error ); }
	internal static void OnReportAchievementFinished( string _id ) { if( reportAchievementFinished != null ) reportAchievementFinished( _id ); }
	internal static void OnReportAchievementFailed( string _error ) { if( reportAchievementFailed != null ) reportAchievementFailed( _error ); }
	internal static void OnScoresLoaded( List<GameCenterScore> _scores ) { if( scoresLoaded != null ) scoresLoaded( _scores ); }
	internal static void OnRetrieveScoresFailed( string _error ) { if( retrieveScoresFailed != null ) retrieveScoresFailed( _error ); }
	internal static void OnReportScoreFinished( string _id ) { if( reportScoreFinished != null ) reportScoreFinished( _id ); }
	internal static void OnReportScoreFailed( string _error ) { if( reportScoreFailed != null ) reportScoreFailed( _error ); }
}
