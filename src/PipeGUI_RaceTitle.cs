/*
 * Each time the RaceManager reports a race prepared, writes the current race's display name, as
 * formatted by its tour, in upper case into a label. The tour comes from the GameManager on the
 * RaceManager's object.
 */
using UnityEngine;

public class PipeGUI_RaceTitle : MonoBehaviour
{
	private GameManager m_gameManager;
	private RaceManager m_raceManager;
	
	public SpriteText m_text;
	
	private void Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		
		if (m_raceManager != null)
		{
			m_raceManager.OnRacePrepared += OnRacePreparedEvent;
				
			m_gameManager = m_raceManager.GetComponent<GameManager>();
		}
	}
	
	private void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRacePrepared -= OnRacePreparedEvent;
		}
	}
	
	private void OnRacePreparedEvent()
	{
		if (m_gameManager != null)
		{
			RaceTour tour = m_gameManager.CurrentTour;
		
			if (tour != null)
			{
				m_text.Text = tour.DisplayRaceName(m_gameManager.CurrentRace).ToUpper();
			}
		}
	}
}
