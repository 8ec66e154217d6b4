/*
 * Title menu. Awake finds the RaceControl object, or creates it from the prefab, then takes its
 * GameManager and TurnBasedMatchManager and subscribes to the match events. Menu choices go
 * through CampaignSelected or OnOptionsSelected, which hide the rate-app prompt and set
 * m_ignoreInput so only the first choice takes effect. A turn-based choice waits for the match
 * manager, whose success or failure callback either starts the campaign or re-enables input. Start
 * waits one frame, then removes the TurnBased freeplay entry when turn-based play is unsupported.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("GUI/Title Screen GUI")]
public class TitleScreenGUI : MonoBehaviour
{
	private GameManager m_gameManager;
	private TurnBasedMatchManager m_turnBasedMatchManager;
	private bool m_ignoreInput;
	
	public GameObject m_raceControlPrefab;
	
	public RaceCampaign m_singlePlayerCampaign;
	public RaceCampaign m_singlePlayerBonusCampaign;
	public RaceCampaign m_freePlayCampaign;
	public RaceCampaign m_turnBasedCampaign;
	public RaceCampaign m_singlePlayerCampaignDev;
	public RaceCampaign m_freePlayCampaignDev;
	public PipeGUI_InstructorRateApp m_rateApp;
	public UIBistateInteractivePanel m_singlePlayerPanel;
	public UIBistateInteractivePanel m_freeplayPanel;
	
	public RaceCampaign m_demoCampaign;
	
	private void Awake()
	{
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		
		if (raceControl == null)
		{
			// With no tagged object in the scene, one is created from m_raceControlPrefab.
			raceControl = (GameObject) GameObject.Instantiate(m_raceControlPrefab);
		}
		
		m_gameManager = raceControl.GetComponent<GameManager>();
		
		m_turnBasedMatchManager = raceControl.GetComponent<TurnBasedMatchManager>();
		
		if (m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnGotoMatchEvent += GotoTurnBasedMatch;
			m_turnBasedMatchManager.OnGotoMatchFailedEvent += GotoTurnBasedMatchFailed;
		}	
	}
	
	private IEnumerator Start()
	{
		// Turn-based support is checked one frame after Awake.
		yield return null;
		
		if (m_turnBasedMatchManager == null ||
			m_turnBasedMatchManager.IsSupported == false)
		{
			Transform turnBasedFreplayPanel = m_freeplayPanel.transform.FindChild("TurnBased");
			
			if (turnBasedFreplayPanel != null)
			{
				Destroy(turnBasedFreplayPanel.gameObject);
			}
		}
	}
	
	private void OnDestroy()
	{
		if (m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnGotoMatchEvent -= GotoTurnBasedMatch;
			m_turnBasedMatchManager.OnGotoMatchFailedEvent -= GotoTurnBasedMatchFailed;
		}
	}
	
	private void OnSinglePlayerSelected()
	{
		if (m_gameManager != null)
		{
			// Demo path: the campaign is set without loading, and its first tour starts half a
			// second later, so m_tours needs at least one entry. Clearing m_gameManager makes
			// every later handler that checks it do nothing.
			m_gameManager.OnCampaignSelected_NoLoad(m_demoCampaign);
			StartCoroutine( RunTour(m_gameManager, m_demoCampaign.m_tours[0]) );
			m_gameManager = null;
		}
	}
	
	private void OnStandardSinglePlayerSelected()
	{
		// DevFreeplay swaps in the dev variant of the campaign.
		CampaignSelected(Settings.DevFreeplay? m_singlePlayerCampaignDev : m_singlePlayerCampaign);
	}
	
	private void OnBonusSinglePlayerSelected()
	{
		CampaignSelected(m_singlePlayerBonusCampaign);
	}
	
	private void OnFreePlaySelected()
	{
		m_freeplayPanel.ToggleState();
	}

	private void OnLocalFreeplaySelected()
	{
		RaceCampaign campaign = Settings.DevFreeplay? m_freePlayCampaignDev : m_freePlayCampaign;
		CampaignSelected(campaign);
	}
	
	private void OnTurnBasedFreeplaySelected()
	{
		CampaignSelected(m_turnBasedCampaign);
	}
	
	private void CampaignSelected(RaceCampaign _campaign)
	{
		if (m_gameManager != null && m_ignoreInput == false)
		{
			// With no match manager, a turn-based choice does nothing and input stays enabled.
			if (_campaign.m_type == RaceCampaign.Type.TurnBased)
			{
				if (m_turnBasedMatchManager != null)
				{
					SuppressRateApp();
					m_ignoreInput = true;
					m_turnBasedMatchManager.FindMatch();
				}
			}
			else
			{
				SuppressRateApp();
				m_ignoreInput = true;
				m_gameManager.OnCampaignSelected(_campaign);
			}
		}
	}
	
	private void OnOptionsSelected()
	{
		if (m_gameManager != null && m_ignoreInput == false)
		{
			SuppressRateApp();
			m_ignoreInput = true;
			m_gameManager.OnOptionsSelected();
		}
	}
	
	private void SuppressRateApp()
	{
		if (m_rateApp != null)
		{
			m_rateApp.Suppress();
		}
	}
	
	private void GotoTurnBasedMatch()
	{
		// If m_gameManager has been cleared, for example after the demo path, input is re-enabled
		// instead of starting the campaign.
		if (m_gameManager != null)
		{
			m_gameManager.OnCampaignSelected(m_turnBasedCampaign);
		}
		else
		{
			m_ignoreInput = false;
		}
	}
	
	private void GotoTurnBasedMatchFailed()
	{
		m_ignoreInput = false;
	}
	
	private IEnumerator RunTour(GameManager _gameManager, RaceTour _tour)
	{
		// Waits half a second using the cached wait object before selecting the tour.
		yield return YieldCache.WaitForHalfSecond;
		_gameManager.TourSelected(_tour);
	}
}
