using System.Security.Cryptography;
using UnityEngine;

public partial class SocialManager : MonoBehaviour
{
	// inline accessors
	public bool IsGameCenterSupported { get { return m_isGameCenterSupported; } }

	// uncovers the achievement; achievement must have CompletionMethod.Uncover
	public bool UncoverAchievement( AchievementInfo _achievementInfo, bool _flush = true )
	{
		// A value of 0 is only sent when the server value is unknown (NaN), since 0 cannot exceed
		// a confirmed value of 0 or more.
		return UpdateAchievement( _achievementInfo, 0f, _flush );
	}

	// unlocks the achievement
	public bool UnlockAchievement( AchievementInfo _achievementInfo, bool _flush = true )
	{
		return UpdateAchievement( _achievementInfo, 100f, _flush );
	}

	// updates the achievement progress
	public bool UpdateAchievement( AchievementInfo _achievementInfo, float _percentCompleted, bool _flush = true )
	{
		// A return of true means the update was queued, not reported. It is queued under the
		// current PlayerID, which is empty before sign-in.
		if( !IsGameCenterSupported )
		{
			Debug.Log( "Social: Not supported" );
			return false;
		}

		// check id
		if( _achievementInfo.ID.Length == 0 )
		{
			Debug.Log( "Social: Achievement not supported" );
			return false;
		}

		// add achievement update
		AddAchievementUpdate( new AchievementUpdate(PlayerID, _achievementInfo.ID, _percentCompleted) );

		// Passing false lets callers queue several updates and send them together with one
		// FlushUpdates call.
		if( _flush )
		{
			// flush the update queue
			FlushAchievements( true );
		}

		return true;
	}

	// updates a score on a leaderboard
	public bool UpdateScore( LeaderboardInfo _leaderboardInfo, long _score, bool _flush = true )
	{
		// Returns true once the score is queued. A LowToHigh sort order marks the update
		// LowerIsBetter, which decides which of two queued scores is kept.
		if( !IsGameCenterSupported )
		{
			Debug.Log( "Social: Not supported" );
			return false;
		}

		// check id
		if( _leaderboardInfo.ID.Length == 0 )
		{
			Debug.Log( "Social: Leaderboard not supported" );
			return false;
		}

		// add score update
		AddLeaderboardUpdate( new LeaderboardUpdate(PlayerID, _leaderboardInfo.ID, _score, _leaderboardInfo.m_sortOrder == LeaderboardInfo.SortOrder.LowToHigh) );

		if( _flush )
		{
			// flush the update queue
			FlushLeaderboards( true );
		}

		return true;
	}

	// retrieves scores for the specified leaderboard (_start is 1 based)
	public bool RetreiveScores( OnRetreiveScores _onRetreiveScores, LeaderboardInfo _leaderboardInfo, int _start, int _end )
	{
		if( !IsGameCenterSupported )
		{
			Debug.Log( "Social: Not supported" );
			return false;
		}

		// check id
		if( _leaderboardInfo.ID.Length == 0 )
		{
			Debug.Log( "Social: Leaderboard not supported" );
			return false;
		}

		// Retrievals run one at a time in call order. The delegate may run much later, and it does
		// not run while the player stays unauthenticated.
		RetrieveScoresData retrieveScoresData = new RetrieveScoresData( _onRetreiveScores, _leaderboardInfo, _start, _end );

		// queue this retrieval
		m_retrieveScoresQueue.Enqueue( retrieveScoresData );

		// flush the retrieval queue
		FlushRetrieveScores();

		return true;
	}

	// show achievements
	public bool ShowAchievements()
	{
		if( !IsGameCenterSupported )
		{
			Debug.Log( "Social: Not supported" );
			return false;
		}

		if( !GameCenterBinding.isPlayerAuthenticated() )
		{
			Debug.Log( "Social: Player not authenticated" );
			return false;
		}

		// show
		GameCenterBinding.showAchievements();

		return true;
	}

	// show leaderboard
	public bool ShowLeaderboard( LeaderboardInfo _leaderboardInfo )
	{
		if( !IsGameCenterSupported )
		{
			Debug.Log( "Social: Not supported" );
			return false;
		}

		if( !GameCenterBinding.isPlayerAuthenticated() )
		{
			Debug.Log( "Social: Player not authenticated" );
			return false;
		}

		// check id
		if( _leaderboardInfo.ID.Length == 0 )
		{
			Debug.Log( "Social: Leaderboard not supported" );
			return false;
		}

		// show
		GameCenterBinding.showLeaderboardWithTimeScopeAndLeaderboard( GameCenterLeaderboardTimeScope.AllTime, _leaderboardInfo.ID );

		return true;
	}

	/// <summary>
	/// Retrievals are not flushed here; RetreiveScores and the retrieval callbacks start them.
	/// </summary>
	public bool FlushUpdates()
	{
		if( !IsGameCenterSupported )
		{
			Debug.Log( "Social: Not supported" );
			return false;
		}

		// flush achievements
		FlushAchievements( true );

		// flush all leaderboard scores
		FlushLeaderboards( true );

		return true;
	}

	public bool ResetAllAchievements()
	{
		if( !IsGameCenterSupported )
		{
			Debug.Log( "Social: Not supported" );
			return false;
		}

		// check whether loaded
		if( !m_achievementsLoaded )
		{
			return false;
		}

		// reset
		GameCenterBinding.resetAchievements();

		return true;
	}

	// is the leaderboard currently being updated
	public bool IsUpdating( LeaderboardInfo _leaderboardInfo )
	{
		if( !IsGameCenterSupported )
		{
			Debug.Log( "Social: Not supported" );
			return false;
		}

		// check id
		if( _leaderboardInfo.ID.Length == 0 )
		{
			Debug.Log( "Social: Leaderboard not supported" );
			return false;
		}

		// This reflects only the report in flight. Updates still queued for the same leaderboard
		// return false.
		if( m_isUpdatingLeaderboard == false )
		{
			return false;
		}

		return ( m_currentLeaderboardUpdate.LeaderboardID == _leaderboardInfo.ID );
	}
}
