using UnityEngine;

/// <summary>
/// The soak test scene's buttons: they start the game manager's soak tests (the first tour, or
/// every tour over and over) and its load test on a campaign. The race control is made from the
/// prefab when the scene has none.
/// </summary>
[AddComponentMenu("GUI/Soak Test GUI")]
public class SoakTestGUI : MonoBehaviour
{
	private GameManager m_gameManager;
	
	public GameObject m_raceControlPrefab;
	public RaceCampaign m_campaign;
	
	private void Start()
	{
		GameObject raceControl = GameObject.FindGameObjectWithTag("RaceControl");
		
		if (raceControl == null)
		{
			raceControl = (GameObject)Instantiate(m_raceControlPrefab);
		}
		
		m_gameManager = raceControl.GetComponent<GameManager>();
	}
	
	private void OnGUI()
	{
		if (GUILayout.Button("Soak test first tour"))
		{
			m_gameManager.StartSoakTest(m_campaign, m_campaign.m_tours[0]);
		}
		
		if (GUILayout.Button("Soak test all tours"))
		{
			m_gameManager.StartSoakTest(m_campaign, null);
		}
		
		if (GUILayout.Button("Load test"))
		{
			m_gameManager.StartLoadTest(m_campaign);
		}
	}
}
