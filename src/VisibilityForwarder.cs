using UnityEngine;

/// <summary>
/// The engine tells only a renderer's own object when it comes into or goes out of view; this
/// passes the news up to its parents as OnChildBecameVisible and OnChildBecameInvisible.
/// </summary>
public class VisibilityForwarder : MonoBehaviour
{
	private void OnBecameVisible()
	{
		if (transform.parent != null)
		{
			transform.parent.SendMessageUpwards("OnChildBecameVisible", renderer, SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnBecameInvisible()
	{
		if (transform.parent != null)
		{
			transform.parent.SendMessageUpwards("OnChildBecameInvisible", renderer, SendMessageOptions.DontRequireReceiver);
		}
	}
}
