/*
 * Ties the component to Unity's lifecycle. Awake checks Game Center availability, creates a
 * GameCenterManager and subscribes the callback handlers to its static events, and Start loads
 * cached updates and signs in. Pausing, quitting or destruction save the cache through DoShutdown,
 * and resuming after a pause runs DoStartup again, which reloads that cache.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

[AddComponentMenu("Social/Manager")]
public partial class SocialManager : MonoBehaviour
{
	// inherited from UnityEngine.MonoBehaviour
	private void Awake()
	{		
		m_isGameCenterSupported = GameCenterBinding.isGameCenterAvailable();
		if( IsGameCenterSupported )
		{
			// The handlers below are attached to GameCenterManager's static events, so OnDestroy
			// must remove the same thirteen pairs, or the events would keep calling a destroyed
			// manager.
			GameObject go = new GameObject();
			go.AddComponent<GameCenterManager>();
		
			GameCenterManager.playerAuthenticated									+= OnAuthenticate;
			GameCenterManager.playerFailedToAuthenticate							+= OnAuthenticateFailed;
			GameCenterManager.playerLoggedOut										+= OnPlayerLoggedOut;
			GameCenterManager.achievementsLoaded									+= OnLoadAchievements;
			GameCenterManager.loadAchievementsFailed								+= OnLoadAchievementsFailed;
			GameCenterManager.resetAchievementsFinished								+= OnResetAchievements;
			GameCenterManager.resetAchievementsFailed								+= OnResetAchievementsFailed;
			GameCenterManager.reportAchievementFinished								+= OnReportAchievement;
			GameCenterManager.reportAchievementFailed								+= OnReportAchievementFailed;
			GameCenterManager.scoresLoaded											+= OnRetrieveScores;
			GameCenterManager.retrieveScoresFailed									+= OnRetrieveScoresFailed;
			GameCenterManager.reportScoreFinished									+= OnReportScore;
			GameCenterManager.reportScoreFailed										+= OnReportScoreFailed;
		}

		// This public field is set in the inspector, and Twitter is set up whether or not Game
		// Center is available.
		if( m_initialiseTwitter )
		{
			GameObject go = new GameObject();
			go.AddComponent<TwitterManager>();

			TwitterBinding.init( s_twitterConsumerKey, s_twitterConsumerSecret );
		}
	}
	
	// inherited from UnityEngine.MonoBehaviour
	private void Start()
	{
		DoStartup();
	}

	// inherited from UnityEngine.MonoBehaviour
	private void OnDestroy()
	{
		// DoShutdown may already have run from OnApplicationQuit. m_saveCache is cleared after the
		// first save, which stops a second write that would see the emptied player data and delete
		// the cache file.
		DoShutdown();

		if( IsGameCenterSupported )
		{
			GameCenterManager.playerAuthenticated									-= OnAuthenticate;
			GameCenterManager.playerFailedToAuthenticate							-= OnAuthenticateFailed;
			GameCenterManager.playerLoggedOut										-= OnPlayerLoggedOut;
			GameCenterManager.achievementsLoaded									-= OnLoadAchievements;
			GameCenterManager.loadAchievementsFailed								-= OnLoadAchievementsFailed;
			GameCenterManager.resetAchievementsFinished								-= OnResetAchievements;
			GameCenterManager.resetAchievementsFailed								-= OnResetAchievementsFailed;
			GameCenterManager.reportAchievementFinished								-= OnReportAchievement;
			GameCenterManager.reportAchievementFailed								-= OnReportAchievementFailed;
			GameCenterManager.scoresLoaded											-= OnRetrieveScores;
			GameCenterManager.retrieveScoresFailed									-= OnRetrieveScoresFailed;
			GameCenterManager.reportScoreFinished									-= OnReportScore;
			GameCenterManager.reportScoreFailed										-= OnReportScoreFailed;
		}
	}

	// inherited from UnityEngine.MonoBehaviour
	private void OnApplicationQuit()
	{
		DoShutdown();
	}

	// inherited from UnityEngine.MonoBehaviour
	private IEnumerator OnApplicationPause( bool _pause )
	{
		if( _pause )
		{
			// This saves and clears the queued updates, after first returning any report still
			// awaiting a callback to the failed queue.
			DoShutdown();
		}
		else
		{
			// wait a frame to give other components a chance to react to the application pause message
			yield return null;

			DoStartup();
		}
	}
}
