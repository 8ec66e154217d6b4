/*
 * Opens the configured m_url through the platform's URL handler when OpenURL is called.
 */
using UnityEngine;

public class OpenURLButton : MonoBehaviour
{	
	public string m_url;

	public void OpenURL()
	{
		Application.OpenURL(m_url);
	}
}
