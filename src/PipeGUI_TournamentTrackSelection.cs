using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The track selection of a free play tournament (and of a new turn-based match): one list item
/// per race of the tour. Tapping a track adds it to the run, numbered in the order chosen, or takes
/// it out again; Next (disabled until a track is chosen) hands the chosen races to the game
/// manager as its free play sequence, or to the new match, and goes on.
/// </summary>
public class PipeGUI_TournamentTrackSelection : MonoBehaviour
{
	private class RaceSequence : GameManager.IFreeplayRaceSequence
	{
		private Queue<RaceEvent> m_races;
		private int m_numEvents;

		public RaceSequence(List<RaceEvent> _races)
		{
			m_races = new Queue<RaceEvent>(_races);
			m_numEvents = _races.Count;
		}

		public bool IsEmpty
		{
			get { return m_races.Count == 0; }
		}

		public RaceEvent NextEvent
		{
			get { return m_races.Dequeue(); }
		}

		public int NumEvents
		{
			get { return m_numEvents; }
		}

		public bool IsFinite
		{
			get { return true; }
		}
	}

	private GameManager m_gameManager;
	private List<PipeGUI_FreeplayTrackWidget> m_chosen = new List<PipeGUI_FreeplayTrackWidget>();

	public UIScrollList m_trackList;
	public GameObject m_listItemPrefab;
	public UIButton m_nextButton;
	/// <summary>
	/// Given by a test scene of a match (the debug options' async test): the screen hands it to the
	/// game manager as the title does, which opens the match found on the match's own screens.
	/// </summary>
	public RaceCampaign m_testCampaign;

	private void Awake()
	{
		m_gameManager = GameObjectUtils.FindComponentWithTag<GameManager>("RaceControl");
	}

	private void Start()
	{
		if ((m_gameManager != null) && (m_testCampaign != null))
		{
			m_gameManager.OnCampaignSelected(m_testCampaign);
			m_gameManager = null;
		}
	}

	public void SetTour(RaceTour _tour)
	{
		m_chosen.Clear();
		m_trackList.ClearList(true);

		foreach (RaceEvent race in _tour.m_races)
		{
			IUIListObject item = m_trackList.CreateItem(m_listItemPrefab);
			// Named after its race, so each item can be told apart.
			item.gameObject.name = race.name;
			PipeGUI_FreeplayTrackWidget widget = item.gameObject.GetComponent<PipeGUI_FreeplayTrackWidget>();
			widget.Manager = this;
			widget.SetRaceData(race);
		}

		m_trackList.ScrollToItem(0, 0.0f);
		Refresh();
	}

	/// <summary>
	/// Sent by a list item when it is tapped.
	/// </summary>
	private void OnWidgetSelected(PipeGUI_FreeplayTrackWidget _widget)
	{
		if (m_chosen.Remove(_widget))
		{
			_widget.Index = 0;
		}
		else
		{
			m_chosen.Add(_widget);
		}

		for (int index = 0; index < m_chosen.Count; ++index)
		{
			m_chosen[index].Index = index + 1;
		}

		Refresh();
	}

	private void Refresh()
	{
		if (m_nextButton != null)
		{
			m_nextButton.controlIsEnabled = m_chosen.Count > 0;
		}
	}

	private void OnNextSelected()
	{
		if ((m_gameManager != null) && (m_chosen.Count > 0))
		{
			List<RaceEvent> races = new List<RaceEvent>();
			foreach (PipeGUI_FreeplayTrackWidget widget in m_chosen)
			{
				races.Add(widget.RaceEvent);
			}

			// A new online match takes the races as its own; free play races them now.
			RaceCampaignSave saveData = m_gameManager.SaveData;
			if ((saveData != null) && (saveData.Campaign.m_type == RaceCampaign.Type.TurnBased))
			{
				m_gameManager.GetComponent<TurnBasedMatchManager>().StartMatch(races);
			}
			else
			{
				m_gameManager.FreeplayRaceSequence = new RaceSequence(races);
			}

			m_gameManager.GoForward();
			// Cleared so a second press cannot start a second run.
			m_gameManager = null;
		}
	}

	private void OnBackSelected()
	{
		if (m_gameManager != null)
		{
			m_gameManager.GoBack();
			m_gameManager = null;
		}
	}
}
