using UnityEngine;

/// <summary>
/// Hides a vehicle's renderers while it is inside one or more obscuring zones.
/// </summary>
public class ObscuredRenderer : MonoBehaviour
{
	private int m_numZones;

	public void EnterObscuredZone()
	{
		if (m_numZones++ == 0)
		{
			SetRenderersEnabled(false);
		}
	}

	public void ExitObscuredZone()
	{
		if (m_numZones > 0 && --m_numZones == 0)
		{
			SetRenderersEnabled(true);
		}
	}

	private void SetRenderersEnabled(bool _enabled)
	{
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			renderer.enabled = _enabled;
		}
	}
}
