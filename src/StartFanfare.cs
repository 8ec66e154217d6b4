using UnityEngine;

// The sound at the line when the cars launch
[AddComponentMenu("Gameplay/Start Fanfare")]
public class StartFanfare : MonoBehaviour
{
	public AudioClip m_fanfare;

	public void LaunchFanfare()
	{
		if (m_fanfare != null)
		{
			AudioSource.PlayClipAtPoint(m_fanfare, transform.position);
		}
	}
}
