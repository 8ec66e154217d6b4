/*
 * Shows award icons and an improved-result marker on the post-race screen, driven by two race
 * manager events. Finalised stats set the award, and a save update records whether position, best
 * lap or total time improved. Both values are only cached, and they reach the display only when
 * OnEnable runs Refresh, so the events must arrive before the object is enabled.
 */
using UnityEngine;

public class PipeGUI_Awards : MonoBehaviour
{
	RaceManager m_raceManager = null;
	
	RaceCampaignSave.AwardType m_award = RaceCampaignSave.AwardType.None;
	bool m_improved = false;
	
	public PackedSprite[] m_awards = null;
	public GameObject m_improvedResult = null;
	
	void Start()
	{
		// find the race control
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		if(raceControl != null)
		{
			// get a reference to the race manager
			m_raceManager = raceControl.GetComponent<RaceManager>();
			m_raceManager.OnSaveUpdatedEvent += OnSaveDataUpdated;
			m_raceManager.OnFinalisedRaceStats += OnFinalisedRaceStats;
		}
	}
	
	void OnDestroy()
	{
		// unregister from all events
		if(m_raceManager != null)
		{
			m_raceManager.OnSaveUpdatedEvent -= OnSaveDataUpdated;
			m_raceManager.OnFinalisedRaceStats -= OnFinalisedRaceStats;
		}
	}

	void OnFinalisedRaceStats(RaceStats _raceStats)
	{
		m_award = _raceStats.m_award;
	}
	
	void OnSaveDataUpdated(object _sender, RaceManager.SaveUpdatedArgs _args)
	{
		RaceCampaignSave.RaceStatsImproved improved = _args.Improvements;
		m_improved = false;
		if(improved.ImprovedPosition || improved.ImprovedBestLap || improved.ImprovedTotalTime)
		{
			m_improved = true;
		}
	}
	
	void OnEnable()
	{
		Refresh();
	}
	
	void Refresh()
	{	
		// set the awards for the new score
		if(m_awards != null)
		{
			// The award value is used as the number of icons to show, so a value of 2 lights the
			// first two entries and hides the rest.
			int awardCount = (int)m_award;
			for(int i = 0; i < m_awards.Length; i++)
			{
				if(m_awards[i] != null)
				{
					m_awards[i].gameObject.active = awardCount > i;
				}
			}
		}
		
		if(m_improvedResult != null)
		{
			m_improvedResult.active = m_improved;
		}
	}
}
