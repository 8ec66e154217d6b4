/*
 * Options screen. Start copies Settings into the toggles, volume sliders and vehicle radio
 * buttons, and finds the GameManager and TurnBasedMatchManager on the RaceControl-tagged object.
 * Each private On handler writes one change back to Settings or starts an action: deleting
 * campaign saves, unlocking, loading scenes, resetting achievements, restoring purchases or
 * starting a turn-based match.
 */
using UnityEngine;

[AddComponentMenu("GUI/Title Options GUI")]
public class TitleOptionsGUI : MonoBehaviour
{
	private GameManager m_gameManager;
	private TurnBasedMatchManager m_turnBasedMatchManager;
	
	public RaceCampaign[]	m_campaigns;
	public GameObject		m_vehicleSelect;
	public UIStateToggleBtn	m_dynamicCamera;
	public UIStateToggleBtn	m_cameraTrackAI;
	public UIStateToggleBtn	m_devFreeplay;
	public UISlider			m_soundVolume;
	public UISlider			m_musicVolume;
	
	public void Start()
	{
		// Toggle state 1 means on and 0 means off; the toggle handlers read StateNum == 1 back.
		m_dynamicCamera.SetToggleState((Settings.DynamicCamera)? 1 : 0);
		m_cameraTrackAI.SetToggleState((Settings.DynamicCameraTrackAI)? 1 : 0);
		m_devFreeplay.SetToggleState((Settings.DevFreeplay)? 1 : 0);

		bool vehicleFound = false;
		string currentVehicle = Settings.VehicleType;
		
		// Children of this object are vehicle choices. A child without a UITextField is a fixed
		// choice, selected when its label matches Settings.VehicleType. A child with a text field
		// gets the current vehicle name and is selected unless a matching fixed choice appeared
		// earlier in child order.
		GameObject controllerVehicleSelect = GameObject.Find("UIControllerVehicleSelect");
		
		if (controllerVehicleSelect != null)
		{
			int childCount = controllerVehicleSelect.transform.GetChildCount();

			for (int i = 0; i != childCount; ++i)
			{
				GameObject child = controllerVehicleSelect.transform.GetChild(i).gameObject;
				
				UIRadioBtn btn = child.GetComponent<UIRadioBtn>();
				UITextField text = child.GetComponentInChildren<UITextField>();
				
				if (text == null)
				{
					if (!vehicleFound && btn.Text == currentVehicle)
					{
						vehicleFound = true;
						btn.Value = true;
					}
					continue;
				}
				
				if (!vehicleFound)
				{
					btn.Value = true;
				}
				
				text.Text = currentVehicle;
			}
		}
		
		if (m_soundVolume != null)
		{
			float initial = Settings.SoundVolume;
			
			// Both the slider's default and its current value come from the saved setting.
			m_soundVolume.defaultValue = initial;			
			m_soundVolume.Value = Settings.SoundVolume;
		}
		
		if (m_musicVolume != null)
		{			
			float initial = Settings.MusicVolume;
			
			m_musicVolume.defaultValue = initial;			
			m_musicVolume.Value = Settings.MusicVolume;
		}
		
		GameObject raceController = GameObject.FindGameObjectWithTag("RaceControl");
		
		if (raceController != null)
		{
			m_gameManager = raceController.GetComponent<GameManager>();
			m_turnBasedMatchManager = raceController.GetComponent<TurnBasedMatchManager>();
		}
		
		// Subscribes only when a match manager was found; OnDestroy undoes this under the same
		// check.
		if (m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnGotoMatchEvent += OnGotoMatch;
		}
	}
	
	private void OnDestroy()
	{
		if (m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnGotoMatchEvent -= OnGotoMatch;
		}
	}
	
	private void OnResetGameSelected()
	{
		foreach (RaceCampaign campaign in m_campaigns)
		{
			// Empty slots in m_campaigns are skipped.
			if (campaign == null)
			{
				continue;
			}
			
			RaceCampaignSave.DeleteSaveForCampaign(campaign, m_gameManager);
		}
	}
	
	private void OnBackSelected()
	{
		if (m_gameManager != null)
		{
			m_gameManager.OnOptionsReturnToMainMenu();
			// Cleared after the first call, so repeated Back presses return to the menu only once.
			m_gameManager = null;
		}
	}
	
	private void OnToggleDynamicCamera()
	{
		Settings.DynamicCamera = (m_dynamicCamera.StateNum == 1);
	}
	
	private void OnToggleCameraTrackAI()
	{
		Settings.DynamicCameraTrackAI = (m_cameraTrackAI.StateNum == 1);
	}

	private void OnToggleDevFreeplay()
	{
		Settings.DevFreeplay = (m_devFreeplay.StateNum == 1);
	}

	private void OnRunSoakTest()
	{
		Application.LoadLevel("SoakTest");
	}
	
	private void OnSelectVehicle()
	{
		// Reverses the mapping done in Start. The first selected radio button wins, and its text
		// field content, if any, is used instead of its label.
		GameObject controllerVehicleSelect = GameObject.Find("UIControllerVehicleSelect");
		
		if (controllerVehicleSelect != null)
		{
			int childCount = controllerVehicleSelect.transform.GetChildCount();

			for (int i = 0; i != childCount; ++i)
			{
				GameObject child = controllerVehicleSelect.transform.GetChild(i).gameObject;
				
				UIRadioBtn btn = child.GetComponent<UIRadioBtn>();
				
				if (btn && btn.Value)
				{
					UITextField text = child.GetComponentInChildren<UITextField>();
					
					if (text != null)
					{
						Settings.VehicleType = text.Content;
					}
					else
					{
						Settings.VehicleType = btn.Text;
					}
					
					break;
				}
			}
		}
	}
	
	private void OnDebugMenuSelected()
	{
		// Every RaceControl object is destroyed before the Menu scene loads.
		GameObject[] raceControllers = GameObject.FindGameObjectsWithTag("RaceControl");
		
		if (raceControllers != null)
		{
			foreach (GameObject raceController in raceControllers)
			{
				Destroy(raceController);
			}
		}
		
		Application.LoadLevel("Menu");
	}
	
	private void OnDisableLocksSelected()
	{
		RaceCampaignSave.DisableAllLocks();
	}
	
	private void OnUpdateSoundVolume()
	{	
		Settings.SoundVolume = m_soundVolume.Value;
	}
	
	private void OnUpdateMusicVolume()
	{	
		Settings.MusicVolume = m_musicVolume.Value;
	}

	private void OnResetAchievements()
	{
		SocialManager socialManager = GameObjectUtils.FindComponentWithTag<SocialManager>("RaceControl");
		if (socialManager != null)
		{
			socialManager.ResetAllAchievements();
		}
	}

	private void OnRestoreTransactions()
	{
		InAppPurchaseManager iapManager = InAppPurchaseManager.Get;
		
		if (iapManager != null)
		{
			iapManager.RestoreCompletedTransactions(null);
		}
	}

	private void OnEasyCaptureSelected()
	{
		RaceCampaignSave.DisableAllLocks();
		// Unlocks everything and hides the pause menu options.
		InRacePause.HidePauseMenuOptions = true;
	}

	private void OnAsyncMultiplayerTest()
	{
		// Needs m_turnBasedMatchManager to have been found in Start, as there is no null check
		// here.
		if (m_turnBasedMatchManager.IsSupported)
		{
			Debug.Log("Async: Finding match");
			m_turnBasedMatchManager.FindMatch();
		}
	}
	
	private void OnGotoMatch()
	{
		Debug.Log("Multiplay: Started new match");
		
		// A new match with no races, where it is this player's turn, opens level select; any other
		// match opens the match view.
		if (m_turnBasedMatchManager.CurrentMatchData.NumRaces == 0 &&
			m_turnBasedMatchManager.IsCurrentPlayersTurn())
		{
			Application.LoadLevel("AsyncLevelSelectTest");
		}
		else
		{
			Application.LoadLevel("AsyncMatchViewTest");
		}
	}
}
