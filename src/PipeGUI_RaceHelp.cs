using UnityEngine;

/// <summary>
/// The pre-race help panel (InRaceHelp): the race's name and its help text (race type, the three
/// medal targets and any hint).
/// </summary>
public class PipeGUI_RaceHelp : MonoBehaviour
{
	public SpriteText m_title;
	public SpriteText m_text;

	public void SetRace(RaceEvent _race)
	{
		if (m_title != null)
		{
			m_title.Text = _race.DisplayName.ToUpper();
		}

		if (m_text != null)
		{
			m_text.Text = _race.GetHelpText();
		}
	}
}
