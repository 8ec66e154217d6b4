using UnityEngine;

/// <summary>
/// A scene's flare of a placed light. PlatformSettings switches these off on weaker
/// devices; a switched-off one deactivates its object when it starts.
/// </summary>
[AddComponentMenu("Graphics/Static Light Flare")]
public class StaticLightFlare : MonoBehaviour
{
	public static bool s_staticLightFlaresEnabled = true;

	private void Start()
	{
		if (!s_staticLightFlaresEnabled)
		{
			gameObject.SetActiveRecursively(false);
		}
	}
}
