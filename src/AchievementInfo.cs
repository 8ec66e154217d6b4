using UnityEngine;

// An achievement of the game service: its ID ("" when the achievement is not on the service).
public class AchievementInfo : ScriptableObject
{
	public string m_id = string.Empty;

	public string ID { get { return m_id; } }
}
