/*
 * Half a second after start, shows the welcome messages when PlayedCount is at most one; the
 * static flag limits this to once per run, across scenes.
 */
using UnityEngine;

public class PipeGUI_InstructorWelcome : MonoBehaviour
{
	private static bool s_openedThisPlaythrough = false;

	public PipeGUI_InstructorSpeech m_speech;
	public LocString[] m_messages;
	
	// Use this for initialization
	void Start () 
	{
		if (!s_openedThisPlaythrough)
		{
			Invoke("CheckForOpen", 0.5f);
		}
	}
	
	private void CheckForOpen() 
	{
		if (!s_openedThisPlaythrough && Settings.PlayedCount <= 1)
		{
			s_openedThisPlaythrough = true;
			OpenDialog();
		}
	}
	
	private void OpenDialog()
	{
		StartCoroutine(m_speech.DisplayAndWait(m_messages, "Tap"));
	}
}
