/*
 * Eight seconds after start, opens a rating speech bubble if the play count is above four, the
 * game is unrated, the internet is reachable and the bubble was not already shown at this play
 * count. Each choice hides the bubble and records Settings.Rated: 1 for rate now, 2 for never, 0
 * otherwise.
 */
using UnityEngine;

public class PipeGUI_InstructorRateApp : AppStoreRating {

	public PipeGUI_InstructorSpeech m_speech;
	/// <summary>
	/// Static, so it outlives scene reloads and limits the prompt to once per PlayedCount value.
	/// </summary>
	private static int s_playedCount;
	private bool m_invokeInProgress = false;
	
	// Use this for initialization
	void Start () 
	{
		Invoke("CheckStatus", 8.0f);
		m_invokeInProgress = true;
	}
	
	private void CheckStatus() 
	{
		if (s_playedCount != Settings.PlayedCount 				&&
			Settings.Rated == 0 								&& 
			Application.internetReachability != NetworkReachability.NotReachable &&
			Settings.PlayedCount > 4)
		{
			OpenDialog();
		}
		
		m_invokeInProgress = false;
	}
	
	public void Suppress() 
	{
		if (m_invokeInProgress)
		{
			CancelInvoke("CheckStatus");
			m_invokeInProgress = false;
		}
	}
	
	private void OpenDialog()
	{
		s_playedCount = Settings.PlayedCount;
		
		StartCoroutine(m_speech.DisplayAndWait(string.Empty, string.Empty));
	}
	
	private void OnRateNowSelected() 
	{
		m_speech.Hide();
		Invoke("OpenAppStoreRatingLink", 0.75f);
		Settings.Rated = 1;
	}
	
	private void OnProblemsSelected() 
	{
		m_speech.Hide();
		Invoke("OpenFAQLink", 0.75f);
		Settings.Rated = 0;
 	}
	
	private void OnRemindSelected() 
	{
		m_speech.Hide();
		Settings.Rated = 0;
	}
	
	private void OnNeverSelected() 
	{
		m_speech.Hide();
		Settings.Rated = 2;
	}
	
	private void OpenFAQLink()
	{
		Application.OpenURL("http://www.gamestudio.example/slingshotfaq.htm");
	}
}
