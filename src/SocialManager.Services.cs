using System.Security.Cryptography;
using UnityEngine;

public partial class SocialManager : MonoBehaviour
{
	// twitter keys
	private const string s_twitterConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
	private const string s_twitterConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";
	
	// facebook keys
	private const string s_facebookAppID = "YOUR_FACEBOOK_APP_ID";
	private const string s_facebookAppSecret = "YOUR_FACEBOOK_APP_SECRET";

	// policy
	private void DoStartup()
	{
		// Startup runs again on resume. Shutdown cleared m_playerData, so reloading the cache does
		// not merge into stale entries.
		if( IsGameCenterSupported )
		{
			// make sure the game centre completion banners are displayed
			GameCenterBinding.showCompletionBannerForAchievements();

			// load the update cache in a synchronous call so we have all our updates as early as possible
			LoadUpdateCache();
			// Set only after loading, so a shutdown that was not preceded by a startup never
			// overwrites the cache.
			m_saveCache = true;
			
			// authenticate with gamecenter
			if( !GameCenterBinding.isPlayerAuthenticated() )
			{
				m_gameCenterAuthenticationDone = false;
				m_achievementsLoaded = false;
				GameCenterBinding.authenticateLocalPlayer();
			}
		}
	}

	// policy
	private void DoShutdown()
	{
		if( IsGameCenterSupported )
		{
			// cancel callbacks
			CancelCallbacks();
			
			// save updates
			if( m_saveCache )
			{
				SaveUpdateCache();
				
				// clear so we don't accidentally save again
				m_playerData.Clear();
				
				// Clearing this makes a second shutdown (quit then destroy) skip saving.
				m_saveCache = false;
			}
		}
	}
}
