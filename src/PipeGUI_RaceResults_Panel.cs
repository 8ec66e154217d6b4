/*
 * Brings in or dismisses a UIBistateInteractivePanel in response to the RaceManager's results
 * display events. Each panel appears on one DisplayResults value, or, with m_waitOnFanfare, on an
 * OnFanfareComplete message such as the one PipeGUI_Results_GradePlate broadcasts.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIBistateInteractivePanel))]
public class PipeGUI_RaceResults_Panel : MonoBehaviour
{
	private RaceManager m_raceManager;
	private UIBistateInteractivePanel m_panel;
	
	public RaceManager.DisplayResults m_displayOn;
	public bool m_hideOnOthers;
	public bool m_waitOnFanfare;
	public bool m_delayedDeactivate;
	
	private IEnumerator Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults += OnDisplayResults;
		}
		
		m_panel = GetComponent<UIBistateInteractivePanel>();
		
		// With m_delayedDeactivate, the object stays active for two frames after Start and is then
		// deactivated.
		if (m_delayedDeactivate)
		{
			yield return null;
			yield return null;
			
			gameObject.SetActiveRecursively(false);
		}
	}
	
	private void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnDisplayResults -= OnDisplayResults;
		}
	}
	
	private void OnFanfareComplete()
	{
		if (m_waitOnFanfare)
		{
			m_panel.gameObject.active = true;
			m_panel.SendMessage("BringIn");
		}
	}
	
	private void OnDisplayResults(RaceManager.DisplayResults _display)
	{
		if (_display == m_displayOn)
		{
			if (!m_waitOnFanfare)
			{
				m_panel.gameObject.active = true;
				m_panel.SendMessage("BringIn");
			}
		}
		else if (m_hideOnOthers || (_display == RaceManager.DisplayResults.Hide))
		{
			// Only an active panel is sent Dismiss. A non-matching value hides it only when
			// m_hideOnOthers is set, while Hide always does.
			if (m_panel.gameObject.active)
			{
				m_panel.SendMessage("Dismiss");
			}
		}
	}
}
