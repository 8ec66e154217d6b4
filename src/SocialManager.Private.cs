using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public partial class SocialManager : MonoBehaviour
{
	// components
	private class PlayerData
	{
		/// <summary>
		/// Each dictionary is keyed by achievement or leaderboard ID, so a queue holds at most one
		/// update per ID. The Add methods decide which value is kept when an ID is added twice.
		/// </summary>
		public Dictionary<string, AchievementData> m_currentAchievements = new Dictionary<string, AchievementData>();
		public Dictionary<string, AchievementUpdate> m_pendingAchievements = new Dictionary<string, AchievementUpdate>();
		public Dictionary<string, LeaderboardUpdate> m_pendingLeaderboards = new Dictionary<string, LeaderboardUpdate>();
		/// <summary>
		/// Failed updates are kept apart from pending ones. This lets a failure callback flush
		/// pending work without resending the update that just failed.
		/// </summary>
		public Dictionary<string, AchievementUpdate> m_failedAchievements = new Dictionary<string, AchievementUpdate>();
		public Dictionary<string, LeaderboardUpdate> m_failedLeaderboards = new Dictionary<string, LeaderboardUpdate>();
	}

	private class AchievementData
	{
		/// <summary>
		/// NaN means the server value is unknown. A comparison with NaN is always false, so every
		/// check tests IsNaN first and treats an unknown value as needing a report.
		/// </summary>
		public float m_confirmedPercentCompleted = float.NaN;
	}

	// types
	public delegate void OnRetreiveScores( List<GameCenterScore> _scores, LeaderboardInfo _leaderboardInfo, bool _success );

	/// <summary>
	/// One queued score retrieval. Its fields are fixed at construction and handed back to the
	/// caller's delegate with the results.
	/// </summary>
	private class RetrieveScoresData
	{
		public RetrieveScoresData( OnRetreiveScores _onRetreiveScores, LeaderboardInfo _leaderboardInfo, int _start, int _end )
		{
			m_onRetreiveScores = _onRetreiveScores;
			m_leaderboardInfo = _leaderboardInfo;
			m_start = _start;
			m_end = _end;
		}

		public readonly OnRetreiveScores m_onRetreiveScores;
		public readonly LeaderboardInfo m_leaderboardInfo;
		public readonly int m_start;
		public readonly int m_end;
	}

	// policy
	private AchievementUpdate m_currentAchievementUpdate;
	/// <summary>
	/// Only one achievement report, one score report and one retrieval are in flight at a time. The
	/// matching callback checks these flags and current-data fields to ignore results it was not
	/// waiting for.
	/// </summary>
	private bool m_isUpdatingAchievement;
	private LeaderboardUpdate m_currentLeaderboardUpdate;
	private bool m_isUpdatingLeaderboard;
	private RetrieveScoresData m_currentRetrieveScores;
	private bool m_gameCenterAuthenticationDone;
	private bool m_achievementsLoaded;
	private bool m_saveCache;
	private QueueList<RetrieveScoresData> m_retrieveScoresQueue = new QueueList<RetrieveScoresData>();
	private Dictionary<string, PlayerData> m_playerData = new Dictionary<string, PlayerData>();
	private bool m_isGameCenterSupported;
	public bool m_initialiseTwitter;
	public bool m_initialiseFacebook;

	/// <summary>
	/// This is empty while nobody is signed in. Updates made before authentication are filed under
	/// the empty key, and ClaimUpdatesWithNoPlayerID moves them later.
	/// </summary>
	private string PlayerID
	{
		get
		{
			if( GameCenterBinding.isPlayerAuthenticated() )
			{
				return GameCenterBinding.playerIdentifier();
			}
			else
			{
				return string.Empty;
			}
		}
	}

	/// <summary>
	/// Sends at most one achievement report per call; the report callback sends the next one. It
	/// needs achievements loaded so ReportProgressInternal can compare each update against the
	/// confirmed server values.
	/// </summary>
	private void FlushAchievements( bool _includeFailed )
	{
		// check whether we can report
		if( m_achievementsLoaded && !m_isUpdatingAchievement && GameCenterBinding.isPlayerAuthenticated() )
		{
			// obtain local player data
			PlayerData playerData;
			if( !m_playerData.TryGetValue(PlayerID, out playerData) )
			{
				return;
			}

			// flush pending updates
			while( playerData.m_pendingAchievements.Count > 0 )
			{
				// A fresh enumerator on each pass takes the first entry. The entry is removed
				// before reporting, because a Dictionary cannot change while it is enumerated and
				// a failed report may write the same ID back.
				var enumerator = playerData.m_pendingAchievements.GetEnumerator();
				enumerator.MoveNext();
				string achievementID = enumerator.Current.Key;
				AchievementUpdate achievementUpdate = enumerator.Current.Value;

				// clear this entry - ReportProgress may requeue it
				playerData.m_pendingAchievements.Remove( achievementID );

				// report progress
				if( ReportProgressInternal(achievementUpdate) )
				{
					// A report is now in flight, so stop until its callback. Entries that did not
					// need sending were already removed and are dropped.
					return;
				}
			}

			// Failed entries are sent only after the pending ones. Failure callbacks pass false,
			// so the update that just failed is not retried in the same pass.
			if( _includeFailed )
			{
				// flush failed updates
				while( playerData.m_failedAchievements.Count > 0 )
				{
					var enumerator = playerData.m_failedAchievements.GetEnumerator();
					enumerator.MoveNext();
					string achievementID = enumerator.Current.Key;
					AchievementUpdate achievementUpdate = enumerator.Current.Value;

					// clear this entry - ReportProgress may requeue it
					playerData.m_failedAchievements.Remove( achievementID );

					// report progress
					if( ReportProgressInternal(achievementUpdate) )
					{
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the same one-at-a-time scheme as FlushAchievements, but only needs authentication
	/// because there is no confirmed score to compare. ReportScoreInternal always sends, so the
	/// first entry found ends the call.
	/// </summary>
	private void FlushLeaderboards( bool _includeFailed )
	{
		// check whether we can report
		if( m_gameCenterAuthenticationDone && !m_isUpdatingLeaderboard && GameCenterBinding.isPlayerAuthenticated() )
		{
			// obtain local player data
			PlayerData playerData;
			if( !m_playerData.TryGetValue(PlayerID, out playerData) )
			{
				return;
			}

			// flush pending updates
			while( playerData.m_pendingLeaderboards.Count > 0 )
			{
				var enumerator = playerData.m_pendingLeaderboards.GetEnumerator();
				enumerator.MoveNext();
				string leaderboardID = enumerator.Current.Key;
				LeaderboardUpdate leaderboardUpdate = enumerator.Current.Value;

				// clear this entry - ReportScore may requeue it
				playerData.m_pendingLeaderboards.Remove( leaderboardID );

				// report progress
				if( ReportScoreInternal(leaderboardUpdate) )
				{
					return;
				}
			}

			if( _includeFailed )
			{
				// flush failed updates
				while( playerData.m_failedLeaderboards.Count > 0 )
				{
					var enumerator = playerData.m_failedLeaderboards.GetEnumerator();
					enumerator.MoveNext();
					string leaderboardID = enumerator.Current.Key;
					LeaderboardUpdate leaderboardUpdate = enumerator.Current.Value;

					// clear this entry - ReportScore may requeue it
					playerData.m_failedLeaderboards.Remove( leaderboardID );

					// report progress
					if( ReportScoreInternal(leaderboardUpdate) )
					{
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Starts at most one retrieval. The success and failure callbacks call this again, so queued
	/// retrievals start in call order.
	/// </summary>
	private void FlushRetrieveScores()
	{
		// check whether we can retrieve scores
		if( m_gameCenterAuthenticationDone && m_currentRetrieveScores == null && GameCenterBinding.isPlayerAuthenticated() && m_retrieveScoresQueue.Count > 0 )
		{
			// dequeue this item
			RetrieveScoresData retrieveScoresData = m_retrieveScoresQueue.Dequeue();

			// retrieve scores
			RetrieveScoresInternal( retrieveScoresData );
		}
	}

	private void OnAuthenticate()
	{
		Debug.Log( string.Format("Social: Authenticated '{0}'", GameCenterBinding.playerAlias()) );

		// This is set before claiming and flushing because FlushLeaderboards checks it.
		// Achievements are flushed later from OnLoadAchievements, once confirmed values are known.
		m_gameCenterAuthenticationDone = true;

		// if we updated before signing in on GameCenter then the updates will take place with a blank player id
		// we want these to be retrospectively applied to the signed in user which we should do now
		ClaimUpdatesWithNoPlayerID();

		// flush leaderboards
		FlushLeaderboards( true );

		// initialise achievements
		GameCenterBinding.getAchievements();
	}

	private void OnAuthenticateFailed( string _error )
	{
		Debug.Log( string.Format("Social: Failed to authenticate ({0})", _error) );
	}

	private void OnPlayerLoggedOut()
	{
		Debug.Log( "Social: Player logged out" );
		// Stops all flushing until the next authentication. Queued updates stay where they are.
		m_gameCenterAuthenticationDone = false;
		m_achievementsLoaded = false;
	}

	private void OnLoadAchievements( List<GameCenterAchievement> _achievements )
	{
		Debug.Log( "Social: Achievements loaded" );

		PlayerData playerData = EnsurePlayerData( PlayerID );

		// Server values replace the whole cache, and any locally created entries are discarded.
		playerData.m_currentAchievements.Clear();

		for( int i = 0; i < _achievements.Count; ++i )
		{
			AchievementData achievementData = new AchievementData();
			achievementData.m_confirmedPercentCompleted = _achievements[i].percentComplete;
			playerData.m_currentAchievements[_achievements[i].identifier] = achievementData;
		}

		// Set before flushing, since FlushAchievements does nothing without it.
		m_achievementsLoaded = true;

		FlushAchievements( true );
	}

	private void OnLoadAchievementsFailed( string _error )
	{
		Debug.Log( string.Format("Social: Achievements failed to load ({0})", _error) );
	}

	private void OnResetAchievements()
	{
		Debug.Log( "Social: Successfully reset all achievements" );
		
		PlayerData playerData;
		if( m_playerData.TryGetValue(PlayerID, out playerData) )
		{
			playerData.m_currentAchievements.Clear();
			playerData.m_pendingAchievements.Clear();
			playerData.m_failedAchievements.Clear();
		}
	}
	
	private void OnResetAchievementsFailed( string _error )
	{
		Debug.Log( string.Format("Social: Failed to reset all achievements ({0})", _error) );
	}

	private void OnReportAchievement( string _id )
	{
		if( !m_isUpdatingAchievement )
		{
			Debug.Log( "Social: Ignored OnReportAchievement" );
			return;
		}

		// A report for another ID leaves the flag set, so the current report still waits for its
		// own callback.
		if( _id != m_currentAchievementUpdate.AchievementID )
		{
			Debug.Log( "Social: Unexpected achievement report" );
			return;
		}

		// obtain the player data
		PlayerData playerData = EnsurePlayerData( m_currentAchievementUpdate.PlayerID );

		// obtain this achievement data
		AchievementData achievementData = playerData.m_currentAchievements[_id];

		// update current value
		if( float.IsNaN(achievementData.m_confirmedPercentCompleted) ||
		    m_currentAchievementUpdate.PercentCompleted > achievementData.m_confirmedPercentCompleted )
		{
			Debug.Log( string.Format("Social: Confirmed percent completed {0} ({1})", m_currentAchievementUpdate.PercentCompleted, m_currentAchievementUpdate.AchievementID) );
			// The confirmed value only ever rises. For example, with 60 confirmed, a late report
			// of 40 leaves 60.
			achievementData.m_confirmedPercentCompleted = m_currentAchievementUpdate.PercentCompleted;
		}

		// clear in progress flag
		m_isUpdatingAchievement = false;

		// flush any other updates
		FlushAchievements( true );
	}

	private void OnReportAchievementFailed( string _error )
	{
		if( !m_isUpdatingAchievement )
		{
			Debug.Log( "Social: Ignored OnReportAchievementFailed" );
			return;
		}

		// The update goes to the failed queue and only pending updates are flushed. Failed ones
		// are retried after the next success or an explicit flush.
		Debug.Log( string.Format("Social: Failed achievement update ({0})", m_currentAchievementUpdate.AchievementID) );

		// requeue this update
		AddFailedAchievementUpdate( m_currentAchievementUpdate );

		// clear in progress flag
		m_isUpdatingAchievement = false;
		
		// flush any other updates
		FlushAchievements( false );
	}

	private void OnRetrieveScores( List<GameCenterScore> _scores )
	{
		if( m_currentRetrieveScores == null )
		{
			Debug.Log( "Social: Ignored OnRetrieveScores" );
			return;
		}

		Debug.Log( string.Format("Social: Retrieved scores ({0})", m_currentRetrieveScores.m_leaderboardInfo.ID) );

		// notify the caller
		if( m_currentRetrieveScores.m_onRetreiveScores != null )
		{
			m_currentRetrieveScores.m_onRetreiveScores( _scores, m_currentRetrieveScores.m_leaderboardInfo, true );
		}

		// clear in progress data
		m_currentRetrieveScores = null;

		// flush any other retrievals
		FlushRetrieveScores();
	}

	private void OnRetrieveScoresFailed( string _error )
	{
		if( m_currentRetrieveScores == null )
		{
			Debug.Log( "Social: Ignored OnRetrieveScoresFailed" );
			return;
		}

		Debug.Log( string.Format("Social: Failed to retrieve scores ({0})", m_currentRetrieveScores.m_leaderboardInfo.ID) );
		
		// notify the caller
		if( m_currentRetrieveScores.m_onRetreiveScores != null )
		{
			// Scores are null on failure, so callers must check the success flag before using the
			// list.
			m_currentRetrieveScores.m_onRetreiveScores( null, m_currentRetrieveScores.m_leaderboardInfo, false );
		}

		// clear in progress data
		m_currentRetrieveScores = null;
		
		// flush any other retrievals
		FlushRetrieveScores();
	}

	/// <summary>
	/// No score is stored as confirmed. Success only ends the in-flight state and lets failed
	/// scores be retried.
	/// </summary>
	private void OnReportScore( string _id )
	{
		if( !m_isUpdatingLeaderboard )
		{
			Debug.Log( "Social: Ignored OnReportScore" );
			return;
		}

		if( _id != m_currentLeaderboardUpdate.LeaderboardID )
		{
			Debug.Log( "Social: Unexpected leaderboard report" );
			return;
		}

		// confirmed
		Debug.Log( string.Format("Social: Confirmed leaderboard score update {0} ({1})", m_currentLeaderboardUpdate.Score, m_currentLeaderboardUpdate.LeaderboardID) );

		// clear in progress flag
		m_isUpdatingLeaderboard = false;

		// flush any other updates
		FlushLeaderboards( true );
	}

	private void OnReportScoreFailed( string _error )
	{
		if( !m_isUpdatingLeaderboard )
		{
			Debug.Log( "Social: Ignored OnReportScoreFailed" );
			return;
		}
		
		Debug.Log( string.Format("Social: Failed leaderboard update ({0})", m_currentLeaderboardUpdate.LeaderboardID) );

		// requeue this update
		AddFailedLeaderboardUpdate( m_currentLeaderboardUpdate );

		// clear in progress flag
		m_isUpdatingLeaderboard = false;
		
		// flush any other updates
		FlushLeaderboards( false );
	}

	/// <summary>
	/// Returns true only when a report was sent; false tells the flush loop to move on. For
	/// example, with 50 confirmed, an update of 50 is not sent and is dropped, while an update of
	/// 75 is sent.
	/// </summary>
	private bool ReportProgressInternal( AchievementUpdate _achievementUpdate )
	{
		// obtain the player data
		PlayerData playerData = EnsurePlayerData( _achievementUpdate.PlayerID );

		// obtain the progress information for this achievement ID
		AchievementData achievementData;
		if( playerData.m_currentAchievements.ContainsKey(_achievementUpdate.AchievementID) )
		{
			// get the cached state
			achievementData = playerData.m_currentAchievements[ _achievementUpdate.AchievementID ];
		}
		else
		{
			// create new state
			achievementData = new AchievementData();
			// A new entry starts at NaN, so an ID the server did not list is always reported.
			playerData.m_currentAchievements[_achievementUpdate.AchievementID] = achievementData;
		}
		
		// check whether this value needs updating:
		//  -ensures we don't submit the same percent complete value twice in a row
		//  -saves a web request if the server already has a higher value
		if( float.IsNaN(achievementData.m_confirmedPercentCompleted) ||
		    _achievementUpdate.PercentCompleted > achievementData.m_confirmedPercentCompleted )
		{
			m_currentAchievementUpdate = _achievementUpdate;
			m_isUpdatingAchievement = true;
			GameCenterBinding.reportAchievement( _achievementUpdate.AchievementID, _achievementUpdate.PercentCompleted );
			return true;
		}

		return false;
	}

	/// <summary>
	/// Always sends and returns true. The bool keeps the same shape as ReportProgressInternal for
	/// the flush loops.
	/// </summary>
	private bool ReportScoreInternal( LeaderboardUpdate _leaderboardUpdate )
	{
		m_currentLeaderboardUpdate = _leaderboardUpdate;
		m_isUpdatingLeaderboard = true;
		GameCenterBinding.reportScore( _leaderboardUpdate.Score, _leaderboardUpdate.LeaderboardID );
		return true;
	}

	private void RetrieveScoresInternal( RetrieveScoresData _data )
	{
		GameCenterBinding.retrieveScores( false, GameCenterLeaderboardTimeScope.AllTime, _data.m_start, _data.m_end, _data.m_leaderboardInfo.ID );
		m_currentRetrieveScores = _data;
	}

	/// <summary>
	/// Keeps the highest percent per ID, and equal or lower values are dropped. For example,
	/// pending 40 then 30 stays at 40, and a later 80 replaces it.
	/// </summary>
	private void AddAchievementUpdate( AchievementUpdate _achievementUpdate )
	{
		// obtain the player data
		PlayerData playerData = EnsurePlayerData( _achievementUpdate.PlayerID );

		// check whether this achievement update already exists
		if( playerData.m_pendingAchievements.ContainsKey(_achievementUpdate.AchievementID) )
		{
			AchievementUpdate previousAchievementUpdate = playerData.m_pendingAchievements[_achievementUpdate.AchievementID];

			// only update if this value is larger than the previous
			if( _achievementUpdate.PercentCompleted > previousAchievementUpdate.PercentCompleted )
			{
				playerData.m_pendingAchievements[_achievementUpdate.AchievementID] = _achievementUpdate;
			}
		}
		else
		{
			playerData.m_pendingAchievements[_achievementUpdate.AchievementID] = _achievementUpdate;
		}
	}

	/// <summary>
	/// Applies the same highest-percent rule to the failed queue.
	/// </summary>
	private void AddFailedAchievementUpdate( AchievementUpdate _achievementUpdate )
	{
		// obtain the player data
		PlayerData playerData = EnsurePlayerData( _achievementUpdate.PlayerID );
		
		// check whether this achievement update already exists
		if( playerData.m_failedAchievements.ContainsKey(_achievementUpdate.AchievementID) )
		{
			AchievementUpdate previousAchievementUpdate = playerData.m_failedAchievements[_achievementUpdate.AchievementID];
			
			// only update if this value is larger than the previous
			if( _achievementUpdate.PercentCompleted > previousAchievementUpdate.PercentCompleted )
			{
				playerData.m_failedAchievements[_achievementUpdate.AchievementID] = _achievementUpdate;
			}
		}
		else
		{
			playerData.m_failedAchievements[_achievementUpdate.AchievementID] = _achievementUpdate;
		}
	}

	/// <summary>
	/// Keeps the best score per ID in the leaderboard's direction, and ties keep the earlier entry.
	/// With LowerIsBetter and 120 pending, a new 95 replaces it and a new 130 is ignored.
	/// </summary>
	private void AddLeaderboardUpdate( LeaderboardUpdate _leaderboardUpdate )
	{
		// obtain the player data
		PlayerData playerData = EnsurePlayerData( _leaderboardUpdate.PlayerID );
		
		// check whether this leaderboard update already exists
		if( playerData.m_pendingLeaderboards.ContainsKey(_leaderboardUpdate.LeaderboardID) )
		{
			LeaderboardUpdate previousLeaderboardUpdate = playerData.m_pendingLeaderboards[_leaderboardUpdate.LeaderboardID];
			
			// only update if this value is larger/smaller than the previous
			bool newScore = _leaderboardUpdate.LowerIsBetter ? (_leaderboardUpdate.Score < previousLeaderboardUpdate.Score) : (_leaderboardUpdate.Score > previousLeaderboardUpdate.Score);
			if( newScore )
			{
				playerData.m_pendingLeaderboards[_leaderboardUpdate.LeaderboardID] = _leaderboardUpdate;
			}
		}
		else
		{
			playerData.m_pendingLeaderboards[_leaderboardUpdate.LeaderboardID] = _leaderboardUpdate;
		}
	}

	/// <summary>
	/// Applies the same best-score rule to the failed queue.
	/// </summary>
	private void AddFailedLeaderboardUpdate( LeaderboardUpdate _leaderboardUpdate )
	{
		// obtain the player data
		PlayerData playerData = EnsurePlayerData( _leaderboardUpdate.PlayerID );
		
		// check whether this leaderboard update already exists
		if( playerData.m_failedLeaderboards.ContainsKey(_leaderboardUpdate.LeaderboardID) )
		{
			LeaderboardUpdate previousLeaderboardUpdate = playerData.m_failedLeaderboards[_leaderboardUpdate.LeaderboardID];
			
			// update if this value is larger/smaller than the previous
			bool newScore = _leaderboardUpdate.LowerIsBetter ? (_leaderboardUpdate.Score < previousLeaderboardUpdate.Score) : (_leaderboardUpdate.Score > previousLeaderboardUpdate.Score);
			if( newScore )
			{
				playerData.m_failedLeaderboards[_leaderboardUpdate.LeaderboardID] = _leaderboardUpdate;
			}
		}
		else
		{
			playerData.m_failedLeaderboards[_leaderboardUpdate.LeaderboardID] = _leaderboardUpdate;
		}
	}

	/// <summary>
	/// Moves any in-flight report into the failed queue so it is saved and retried. Clearing the
	/// flags means any late callback is ignored.
	/// </summary>
	private void CancelCallbacks()
	{
		// cancel current achievement callback (if necessary)
		if( m_isUpdatingAchievement )
		{
			Debug.Log( "Social: Cancelling achievement callback" );
			AddFailedAchievementUpdate( m_currentAchievementUpdate );
			m_isUpdatingAchievement = false;
		}
		
		// cancel current leaderboard callback (if necessary)
		if( m_isUpdatingLeaderboard )
		{
			Debug.Log( "Social: Cancelling leaderboard callback" );
			AddFailedLeaderboardUpdate( m_currentLeaderboardUpdate );
			m_isUpdatingLeaderboard = false;
		}
	}

	/// <summary>
	/// Does nothing until a player is signed in with a non-empty ID. Migrated entries go through
	/// the Add methods, so they merge with that player's existing entries under the same best-value
	/// rules.
	/// </summary>
	private void ClaimUpdatesWithNoPlayerID()
	{
		string playerID = PlayerID;
		if( !GameCenterBinding.isPlayerAuthenticated() || playerID == string.Empty )
		{
			return;
		}

		// obtain data with no player id (not yet signed in)
		PlayerData playerDataForNoPlayerID;
		if( !m_playerData.TryGetValue(string.Empty, out playerDataForNoPlayerID) )
		{
			return;
		}

		// migrate all updates to the signed in player
		foreach( KeyValuePair<string, AchievementUpdate> item in playerDataForNoPlayerID.m_pendingAchievements )
		{
			AchievementUpdate previousAchievementUpdate = item.Value;
			AchievementUpdate newAchievementUpdate = new AchievementUpdate( playerID, previousAchievementUpdate.AchievementID, previousAchievementUpdate.PercentCompleted );
			AddAchievementUpdate( newAchievementUpdate );
		}
		// Each queue is cleared after its loop because a dictionary cannot change during foreach.
		// The empty-key PlayerData itself stays in m_playerData.
		playerDataForNoPlayerID.m_pendingAchievements.Clear();
		foreach( KeyValuePair<string, AchievementUpdate> item in playerDataForNoPlayerID.m_failedAchievements )
		{
			AchievementUpdate previousAchievementUpdate = item.Value;
			AchievementUpdate newAchievementUpdate = new AchievementUpdate( playerID, previousAchievementUpdate.AchievementID, previousAchievementUpdate.PercentCompleted );
			AddFailedAchievementUpdate( newAchievementUpdate );
		}
		playerDataForNoPlayerID.m_failedAchievements.Clear();

		foreach( KeyValuePair<string, LeaderboardUpdate> item in playerDataForNoPlayerID.m_pendingLeaderboards )
		{
			LeaderboardUpdate previousLeaderboardUpdate = item.Value;
			LeaderboardUpdate newLeaderboardUpdate = new LeaderboardUpdate( playerID, previousLeaderboardUpdate.LeaderboardID, previousLeaderboardUpdate.Score, previousLeaderboardUpdate.LowerIsBetter );
			AddLeaderboardUpdate( newLeaderboardUpdate );
		}
		playerDataForNoPlayerID.m_pendingLeaderboards.Clear();
		foreach( KeyValuePair<string, LeaderboardUpdate> item in playerDataForNoPlayerID.m_failedLeaderboards )
		{
			LeaderboardUpdate previousLeaderboardUpdate = item.Value;
			LeaderboardUpdate newLeaderboardUpdate = new LeaderboardUpdate( playerID, previousLeaderboardUpdate.LeaderboardID, previousLeaderboardUpdate.Score, previousLeaderboardUpdate.LowerIsBetter );
			AddFailedLeaderboardUpdate( newLeaderboardUpdate );
		}
		playerDataForNoPlayerID.m_failedLeaderboards.Clear();
	}

	// create player data if it doesn't already exist
	private PlayerData EnsurePlayerData( string _playerID )
	{
		PlayerData playerData;
		if( m_playerData.ContainsKey(_playerID) )
		{
			playerData = m_playerData[_playerID];
		}
		else
		{
			playerData = new PlayerData();
			m_playerData.Add( _playerID, playerData );
		}

		return playerData;
	}
}
