/*
 * Shows a leaderboard button on the medals results screen and opens the race's leaderboard once
 * two things have happened, in either order: the player tapped the button, and a score report for
 * that leaderboard finished. A race completion resets the flags and records the leaderboard. The
 * button appears only for an authenticated player when there is a leaderboard, and any other
 * results screen hides it.
 */
using UnityEngine;

public class PipeGUI_LeaderboardButton : MonoBehaviour 
{
	private RaceManager m_raceManager;
	private SocialManager m_socialManager;
	private LeaderboardInfo m_leaderboardInfo;

	private bool m_canDisplay;
	private bool m_hasScore;

	void Start ()
	{
		//We start off invisible. OnDisplayResults will shortly activate us again
		gameObject.SetActiveRecursively(false);
		
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		
		if (raceControl != null)
		{
			m_raceManager = raceControl.GetComponent<RaceManager>();
			m_socialManager = raceControl.GetComponent<SocialManager>();
			
			m_raceManager.OnDisplayResults += OnDisplayResults;
			m_raceManager.OnRaceCompleteEvent += OnRaceComplete;
		}

		GameCenterManager.reportScoreFinished +=  OnReportScore;
	}
	
	void OnDestroy() 
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults -= OnDisplayResults;
			m_raceManager.OnRaceCompleteEvent -= OnRaceComplete;
		}

		// The event is static, so the handler must be removed or it would outlive this object.
		GameCenterManager.reportScoreFinished -= OnReportScore;
	}

	/// <summary>
	/// Deactivation after being shown clears the leaderboard, so the button needs another race
	/// completion before it can reappear.
	/// </summary>
	void OnDisable() 
	{
		m_leaderboardInfo = null;
		m_canDisplay = false;
		m_hasScore = false;
	}
	
	private void OnRaceComplete(object _sender, System.EventArgs _args)
	{
		m_leaderboardInfo = null;
		m_canDisplay = false;
		m_hasScore = false;
		
		if (m_raceManager == null)
		{
			return;
		}
		
		m_leaderboardInfo = m_raceManager.CurrentRace.m_leaderboard;
	}
	
	private void OnReportScore(string _leaderboardID)
	{
		if (m_leaderboardInfo != null && _leaderboardID == m_leaderboardInfo.ID)
		{
			//That's how we know that the socialManager has finished updating the score.
			m_hasScore = true;
			TryShow();
		}
	}
	
	public void OnDisplayResults(RaceManager.DisplayResults _displayResults)
	{
		if (m_raceManager == null)
		{
			return;
		}
		
		if (m_socialManager == null)
		{
			return;
		}
		
		
		if (_displayResults == RaceManager.DisplayResults.Medals)
		{
			if (GameCenterBinding.isPlayerAuthenticated() && m_leaderboardInfo != null)
			{
				gameObject.SetActiveRecursively(true);
			}
		}
		else
		{
			gameObject.SetActiveRecursively(false);
		}
	}
	
	public void OnLeaderboard()
	{
		if (m_socialManager != null)
		{
			m_socialManager.FlushUpdates();
		}
		
		m_canDisplay = true;
		TryShow();
	}
	
	private void TryShow()
	{
		// Called from both the tap and the score report, so whichever arrives second opens the
		// leaderboard.
		if (m_canDisplay && m_hasScore && m_socialManager != null)
		{
			m_socialManager.ShowLeaderboard(m_leaderboardInfo);
		}
	}
}
