using UnityEngine;

/// <summary>
/// A scene's wind-blown snow effect. PlatformSettings switches these off on weaker
/// devices; a switched-off one deactivates its object when it starts.
/// </summary>
[AddComponentMenu("Graphics/Wind Snow")]
public class WindSnow : MonoBehaviour
{
	public static bool s_windSnowEnabled = true;

	private void Start()
	{
		if (!s_windSnowEnabled)
		{
			gameObject.SetActiveRecursively(false);
		}
	}
}
