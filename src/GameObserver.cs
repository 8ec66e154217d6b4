using UnityEngine;
using Singletonhood;

public class GameObserver : MonoBehaviour
{
	bool m_paused;

	/// <summary>
	/// Counts one play at startup and one each time the app resumes from pause.
	/// </summary>
	void Start()
	{
		OnGameRun();
	}
	
	// The engine also sends an unpause as the object starts; only one after a pause is a resume.
	void OnApplicationPause(bool _pause)
	{
		if (_pause == false && m_paused)
		{
			OnGameRun();
		}
		m_paused = _pause;
	}
	
	private void OnGameRun()
	{
		// A new version resets the play count and rating flag, so the first run of each version
		// counts as zero.
		if (AppSettings.Version != Settings.LastVersion)
		{
			Settings.LastVersion = AppSettings.Version;
			Settings.PlayedCount = 0;
			Settings.Rated = 0;
		}
		else
		{
			++Settings.PlayedCount;
		}
	}
}
