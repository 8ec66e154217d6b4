/*
 * Loads the options screen's controls from Settings and writes each change straight back to
 * Settings. Moving the sound slider also sets the listener volume and plays a looping sample that
 * stops looping after movement pauses. Resetting the game asks for confirmation, then deletes the
 * save of each campaign. Credits and back pass control to the game manager once, and restoring
 * purchases shows an activity indicator until the store replies.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("GUI/PipeGUI/Options Screen")]
[RequireComponent (typeof(AudioSource))]
public class PipeGUI_OptionsScreen : MonoBehaviour
{
	/// <summary>
	/// Seconds after the last sound-slider change before the sample stops looping.
	/// </summary>
	private const float c_audioLoopTimeout = 0.5f;

	private GameManager m_gameManager;
	private AudioSource m_audio;
	private bool m_insideIAPBlock = false;
	
	public RaceCampaign[] m_campaigns;
	
	public UISlider m_soundVolume;
	public UISlider m_musicVolume;
	public UIStateToggleBtn m_inRaceMusic;
	public UIStateToggleBtn m_cloudSync;
	public UIStateToggleBtn m_playerMarker;
	public UIStateToggleBtn m_playerColour;
	
	public LocalisedText m_cloudText;
	public PipeGUI_InstructorYesNo m_confirmationDialog;
	
	IEnumerator Start ()
	{
		float soundVolume = Settings.SoundVolume;
		m_soundVolume.defaultValue = soundVolume;
		m_soundVolume.Value = soundVolume;
		
		float musicVolume = Settings.MusicVolume;
		m_musicVolume.defaultValue = musicVolume;
		m_musicVolume.Value = musicVolume;
		
		// Toggles use state 1 for on and 0 for off, matching the StateNum checks in the handlers
		// below.
		m_inRaceMusic.SetToggleState(Settings.InRaceMusic? 1: 0);
		
		if (m_cloudSync != null)
		{
			m_cloudSync.SetToggleState(Settings.CloudSync? 1: 0);
		}
		
		if (m_playerMarker != null)
		{
			m_playerMarker.SetToggleState(Settings.HighlightPlayer? 1: 0);
		}
		
		if (m_playerColour != null)
		{
			m_playerColour.SetToggleState(Settings.PlayerColour);
		}

		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		
		if (raceControl != null)
		{
			m_gameManager = raceControl.GetComponent<GameManager>();
		}
		
		GameObject go = GameObject.Find("PersistentGUI");
		
		if (go != null)
		{
			PersistentGUI gui = go.GetComponent<PersistentGUI>();
			
			if (gui != null)
			{
			}
		}
		
		// Get the audiosource for the options screen this wait fixes a bug where the sound volume audio slider initially is playing audio
		yield return null;
		// Until this line m_audio is null, so slider callbacks in the first frame play no sample.
		m_audio = audio;
	}
	
	private void OnResetGameSelected()
	{
		// There is no cancel delegate, so declining only closes the dialog.
		StartCoroutine(m_confirmationDialog.DisplayAndWait(Localisation.Strings.GetString("ID_ConfirmReset"), OnConfirmResetGame, null));
	}
	
	private void OnConfirmResetGame(Object _dialog)
	{
		foreach(RaceCampaign campaign in m_campaigns)
		{
			if (campaign != null)
			{
				RaceCampaignSave.DeleteSaveForCampaign(campaign, m_gameManager);
			}
		}
	}
	
	private void OnCreditsSelected()
	{
		if (m_gameManager != null)
		{
			m_gameManager.OnCreditsSelected();
			// Cleared so that repeated taps, here or on Back, do not call the game manager again.
			m_gameManager = null;
		}
	}	

	private void OnBackSelected()
	{
		if (m_gameManager != null)
		{
			m_gameManager.OnOptionsReturnToMainMenu();
			m_gameManager = null;
		}
	}
	
	private void OnDebugOptionsSelected()
	{
		Application.LoadLevel("OptionsScreenDebug");
	}
	
	private void OnDisableLocksSelected()
	{
		RaceCampaignSave.DisableAllLocks();
	}

	private void OnUpdateSoundVolume()
	{
		Settings.SoundVolume = m_soundVolume.Value;
		
		AudioListener.volume = m_soundVolume.Value;
		
		// Play an example sound for the sound fx - make sure the audio loops
		if (m_audio != null)
		{
			m_audio.loop = true;
			
			// Scheduled on each slider change; once looping is off, the clip stops at the end of
			// its current play-through.
			MonoBehaviourUtils.ReInvoke(this, "StopAudioLooping", c_audioLoopTimeout);
			
			// Audio that is already playing is left running, so dragging the slider does not
			// restart the sample.
			if (!m_audio.isPlaying)
			{
				m_audio.Play();
			}
		}
	}
	
	private void StopAudioLooping()
	{
		if (m_audio != null)
		{
			m_audio.loop = false;
		}
	}
	
	private void OnUpdateMusicVolume()
	{
		Settings.MusicVolume = m_musicVolume.Value;
	}
	
	private void OnUpdateCloudSyncToggle()
	{
		Settings.CloudSync = m_cloudSync.StateNum == 1;
	}

	private void OnUpdateInRaceMusicToggle()
	{
		Settings.InRaceMusic = m_inRaceMusic.StateNum == 1;
	}	

	private void OnUpdatePlayerMarkerToggle()
	{
		Settings.HighlightPlayer = m_playerMarker.StateNum == 1;
	}	

	private void OnUpdatePlayerColour()
	{
		 Settings.PlayerColour = m_playerColour.StateNum;
	}

	private void OnRestoreIAP()
	{
		InAppPurchaseManager iapManager = InAppPurchaseManager.Get;
		
		if (iapManager != null)
		{
			Platform.ShowActivity();
			iapManager.RestoreCompletedTransactions(OnRestoreIAPComplete);
		}
	}
	
	private void OnRestoreIAPComplete(bool _success)
	{
		// The indicator is hidden whether or not the restore succeeded.
		Platform.HideActivity();
	}
}
