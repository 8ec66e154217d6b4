/*
 * Asks a question in the speech bubble and calls a confirm or cancel delegate from the matching
 * button. While it waits, the GUI layer is removed from every UI camera's mask so other GUI
 * controls get no input, and the mask is restored afterwards. The delegates are then cleared, so
 * late button messages only hide the bubble.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(PipeGUI_InstructorSpeech))]
public class PipeGUI_InstructorYesNo: MonoBehaviour 
{
	public delegate void DialogDelegate(Object _dialog);
	
	private PipeGUI_InstructorSpeech m_speech;
	private DialogDelegate m_confirm;
	private DialogDelegate m_cancel;
	
	public PipeGUI_Instructor m_instructor;
	
	void Awake () 
	{
		m_speech = GetComponent<PipeGUI_InstructorSpeech>();
	}
	
	public IEnumerator DisplayAndWait(string _message, DialogDelegate _confirm, DialogDelegate _cancel) 
	{
		gameObject.active = true;
		
		DisableControls();
		
		m_confirm = _confirm;
		m_cancel = _cancel;
		
		if (m_instructor != null)
		{
			m_instructor.SetTalkingStance();
			m_instructor.PlayTalkAnim();
		}
		
		// An empty close prompt stops taps from closing the bubble, so only the two buttons end
		// it.
		yield return StartCoroutine(m_speech.DisplayAndWait(_message, string.Empty));
		
		if (m_instructor != null)
		{
			m_instructor.SetDefaultStance();
		}

		m_confirm = null;
		m_cancel = null;
		
		EnableControls();
	}
	
	private void OnConfirmSelected() 
	{
		if (m_confirm != null)
		{
			m_confirm(this);
		} 

		m_speech.Hide();
	}
	private void OnCancelSelected() 
	{
		if (m_cancel != null)
		{
			m_cancel(this);
		}

		m_speech.Hide();
	}
	
	private void DisableControls()
	{
		UIManager uiManager = UIManager.instance;
		// One bit per layer: if GUI were layer 8, the mask would be 256.
		int mask = 1 << LayerMask.NameToLayer("GUI");

		for (int i = 0; i < uiManager.uiCameras.Length; ++i)
		{
			EZCameraSettings settings = uiManager.uiCameras[i];
			settings.mask &= ~mask;
			uiManager.ReplaceCamera(i, settings.camera);
		}
	}
	
	private void EnableControls()
	{
		UIManager uiManager = UIManager.instance;
		int mask = 1 << LayerMask.NameToLayer("GUI");

		for (int i = 0; i < uiManager.uiCameras.Length; ++i)
		{
			EZCameraSettings settings = uiManager.uiCameras[i];
			settings.mask |= mask;
			uiManager.ReplaceCamera(i, settings.camera);		
		}
	}
}
