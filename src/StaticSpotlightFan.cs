using UnityEngine;

/// <summary>
/// A scene's fan of light from a placed spotlight. PlatformSettings switches these off on weaker
/// devices; a switched-off one deactivates its object when it starts.
/// </summary>
[AddComponentMenu("Graphics/Static Spotlight Fan")]
public class StaticSpotlightFan : MonoBehaviour
{
	public static bool s_staticSpotlightFansEnabled = true;

	private void Start()
	{
		if (!s_staticSpotlightFansEnabled)
		{
			gameObject.SetActiveRecursively(false);
		}
	}
}
