/*
 * Builds a scrolling list with one PipeGUI_RacePlateSelection page per tour of a campaign, scrolls
 * to a chosen tour, and keeps the tour name label in step with the snapped page. SetCampaign
 * clears and recreates the pages, and PlayFanfare runs the snapped page's fanfare with scrolling
 * disabled. Leaderboard requests use the static leaderboard published by an open race information
 * panel. If the SocialManager is still updating that leaderboard, it is shown only when Game
 * Center reports a score for the same leaderboard ID.
 */
using UnityEngine;
using System.Collections;

public class PipeGUI_RaceSelectionUIController : MonoBehaviour
{
	private GameManager m_gameManager;
	private RaceCampaign m_campaign;
    private SocialManager m_socialManager;
    private bool m_showLeaderboardOnUpdate;

	public UIScrollList m_scrollList;
	public GameObject m_listItemPrefab;
	public SpriteText m_tourName;
	
	public RaceCampaign m_testCampaign;
	public RaceTour m_testTour;
	public bool m_testFanfare;
	
	private IEnumerator Start() 
	{
        // The static Game Center event is subscribed here and unsubscribed in OnDestroy.
        GameCenterManager.reportScoreFinished += OnReportScore;

		m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");

        if (m_gameManager != null)
        {
            m_socialManager = m_gameManager.GetComponent<SocialManager>();
        }

		// wait for one frame to allow other components in Awake/Start to setup.
		yield return null;
		
		if ((Standalone) && (m_testCampaign != null))
		{
			RaceCampaignSave saveData = gameObject.AddComponent<RaceCampaignSave>();
			saveData.SetCampaign(m_testCampaign, null, !m_testFanfare);
			
			RaceCampaignSave.RaceTourSaveData tourSaveData = null;
			
			if (m_testTour != null)
			{
				tourSaveData = saveData.GetSaveData(m_testTour);
			}
			
			SetCampaign(m_testCampaign, saveData, m_testTour, tourSaveData);
			
			if (m_testFanfare && (m_testTour != null))
			{
				PlayFanfare(tourSaveData, null, null);
			}
		}
	}

	private void OnDestroy()
	{
		// Only SetCampaign adds the snap delegate, so it is removed only once a campaign was set.
		if (m_campaign != null)
		{
			m_scrollList.RemoveItemSnappedDelegate(OnItemSnapped);
		}

        GameCenterManager.reportScoreFinished -= OnReportScore;
	}
	
	public void SetCampaign(RaceCampaign _campaign, RaceCampaignSave _saveData, RaceTour _selected, RaceCampaignSave.RaceTourSaveData _selectedSaveData)
	{
		if (m_campaign != null)
		{
			m_scrollList.RemoveItemSnappedDelegate(OnItemSnapped);
		}
		
		m_campaign = _campaign;
		
		int selectIndex = 0;

		// An explicit selection picks that tour's index; if it is not in the campaign, the index
		// stays 0.
		if (_selected != null)
		{
			for (int index = 0; index < m_campaign.m_tours.Length; ++index)
			{
				if (m_campaign.m_tours[index] == _selected)
				{
					selectIndex = index;
					break;
				}
			}
		}
		else if ((_saveData != null) && (_saveData.PointsScored > 0))
		{
			// Picks the first unlocked tour not yet played, or the last unlocked tour if all are
			// played. For example, A unlocked and played, B unlocked and unplayed, C locked gives
			// 1. With no points scored, tour 0 is used.
			for (int index = 0; index < m_campaign.m_tours.Length; ++index)
			{
				RaceCampaignSave.RaceTourSaveData tourSaveData = _saveData.GetSaveData(m_campaign.m_tours[index]);
				
				if (!tourSaveData.Locked)
				{
					selectIndex = index;
			
					if (!tourSaveData.Played)
					{
						break;
					}
				}
			}
		}
		
		UIScrollList scrollList = m_scrollList;
		// A campaign set again replaces the pages of the one before.
		scrollList.ClearList(true);
		
		for (int i = 0; i < m_campaign.m_tours.Length; ++i)
		{
			IUIListObject listItem = scrollList.CreateItem(m_listItemPrefab);
            
			PipeGUI_RacePlateSelection selection = listItem.gameObject.GetComponent<PipeGUI_RacePlateSelection>();
			
			if (selection != null)
			{
				RaceTour tour = m_campaign.m_tours[i];
				RaceCampaignSave.RaceTourSaveData tourSaveData = null;
				
				// The selected tour uses the save data passed in for it, falling back to the
				// campaign save when that is null.
				if (tour == _selected)
				{
					tourSaveData = _selectedSaveData;
				}
				
				if (tourSaveData == null)
				{
					tourSaveData = (_saveData != null) ? _saveData.GetSaveData(tour) : null;
				}
				
				selection.SetTour(m_campaign.m_tours[i], tourSaveData);
			}
		}

        // The snap delegate is added after all pages exist; ScrollToItem with time 0 jumps
        // straight to the chosen page.
        scrollList.AddItemSnappedDelegate(OnItemSnapped);
        scrollList.ScrollToItem(selectIndex, 0.0f);
	}
	
	public void PlayFanfare(RaceCampaignSave.RaceTourSaveData _saveData, BusyIcon _busyIcon, RaceTour _unlockedTour)
	{
        StartCoroutine(PlayFanfareImpl(_saveData, _busyIcon, _unlockedTour));
    }

    private IEnumerator PlayFanfareImpl(RaceCampaignSave.RaceTourSaveData _saveData, BusyIcon _busyIcon, RaceTour _unlockedTour)
    {
        // The fanfare runs only when the snapped page shows the tour the save data belongs to;
        // otherwise nothing happens.
        PipeGUI_RacePlateSelection widget = m_scrollList.SnappedItem.gameObject.GetComponent<PipeGUI_RacePlateSelection>();

        if ((widget) && (widget.Tour == _saveData.Tour))
        {
            widget.m_testFanfare = m_testFanfare;
            // Scrolling is disabled while the page's fanfare runs, so the page stays snapped until
            // it finishes.
            m_scrollList.controlIsEnabled = false;
            yield return StartCoroutine(widget.PlayFanfareImpl(_saveData, _busyIcon, _unlockedTour));
            m_scrollList.controlIsEnabled = true;
        }
	}
	
	private void OnItemSnapped(IUIListObject _item)
	{
		PipeGUI_RacePlateSelection select = _item.gameObject.GetComponent<PipeGUI_RacePlateSelection>();
		
		if (m_tourName != null)
		{
			m_tourName.Text = select.Tour.DisplayName.ToUpper();
		}
	}
	
	private void OnBackSelected()
	{
		if (m_gameManager != null)
		{
			// A campaign with one tour or none goes back to the title screen instead of the
			// previous screen.
			if (m_campaign.m_tours.Length <= 1)
			{
				m_gameManager.GoBackToTitleScreen();
			}
			else
			{
				m_gameManager.GoBack();
			}

			m_gameManager = null;
		}
	}
	
	private void OnJumpToTour()
	{
		if (m_gameManager != null)
		{
			m_gameManager.GotoUnlockedTour();
			m_gameManager = null;
		}
	}

    private void OnLeaderboardToggle()
    {
        if (PipeGUI_RacePlateSelection.Leaderboard == null)
        {
            return;
        }

        if (m_socialManager == null)
        {
            return;
        }

        // While the leaderboard is still updating, the request is remembered and fulfilled by
        // OnReportScore.
        if (m_socialManager.IsUpdating(PipeGUI_RacePlateSelection.Leaderboard))
        {
            m_showLeaderboardOnUpdate = true;
        }
        else
        {
            m_socialManager.ShowLeaderboard(PipeGUI_RacePlateSelection.Leaderboard);
        }
    }

    private void OnReportScore(string _leaderboardID)
    {
        if (PipeGUI_RacePlateSelection.Leaderboard == null)
        {
            return;
        }

        // The pending request is cleared on the matching report, even when no SocialManager is
        // available to show it.
        if (m_showLeaderboardOnUpdate && (_leaderboardID == PipeGUI_RacePlateSelection.Leaderboard.ID))
        {
            m_showLeaderboardOnUpdate = false;

            if (m_socialManager == null)
            {
                return;
            }

            m_socialManager.ShowLeaderboard(PipeGUI_RacePlateSelection.Leaderboard);
        }
    }
    
	private bool Standalone
	{
		get { return m_gameManager == null; }
	}
}
