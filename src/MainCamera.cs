using UnityEngine;

/// <summary>
/// The camera the game renders the race through. The last one to wake becomes current, and it
/// stops being current when it is destroyed.
/// </summary>
[AddComponentMenu("Camera/Main Camera")]
public class MainCamera : MonoBehaviour
{
	private static MainCamera s_current;

	protected void Awake()
	{
		s_current = this;
	}

	protected void OnDestroy()
	{
		if (s_current == this)
		{
			s_current = null;
		}
	}

	public static Camera Get
	{
		get { return (s_current != null) ? s_current.camera : null; }
	}

	public static Transform Transform
	{
		get { return (s_current != null) ? s_current.transform : null; }
	}
}
