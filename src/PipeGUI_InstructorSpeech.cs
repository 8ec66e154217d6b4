/*
 * Shows a speech bubble for one or more messages and waits for each to be closed. Every public
 * display method calls Enable, runs DisplayAndWaitImpl for each message or line, then calls
 * Disable. Each message scales the bubble up from zero and pulses the close prompt every frame
 * while m_active holds, then scales it back to zero; a click (when allowed), Hide or HideImmediate
 * clears m_active. OnStateChange reports Show and Hide for each message, and HideImmediate for an
 * abrupt stop.
 */
using UnityEngine;
using System.Collections;

public class PipeGUI_InstructorSpeech : MonoBehaviour
{
	public enum State
	{
		Hide,
		HideImmediate,
		Show
	}

	public delegate void StateChange(State _state);
	public event StateChange OnStateChange;

	private bool m_active = false;
	/// <summary>
	/// Reset from the close prompt at the start of each message, so the setter only lasts while a
	/// message is waiting.
	/// </summary>
	private bool m_allowClickToClose = false;
	
	public SpriteText m_text;
	public SpriteText m_closePrompt;
	public UIButton m_optionalButton;
	public PipeGUI_Instructor m_instructor;
	public GameObject m_objectToScale;
	public bool m_dontActivateRecursively = false;
	
	void Start()
	{
		gameObject.SetActiveRecursively(false);
	}
	
	public IEnumerator DisplayAndWaitBreakLines(string _message, string _closePrompt, bool _showOptionalButton = false) 
	{
		Enable(_showOptionalButton);
		
		// Each line is a separate bubble, so a message with one newline shows two bubbles, each
		// closed on its own.
		string[] messages = _message.Split('\n');
		
		foreach (string message in messages)
		{
			yield return StartCoroutine(DisplayAndWaitImpl(message, _closePrompt));
		}
		
		Disable();
	}
	
	public IEnumerator DisplayAndWaitBreakLines(LocString[] _messages, string _closePrompt, bool _showOptionalButton = false) 
	{
		Enable(_showOptionalButton);
		
		foreach (LocString message in _messages)
		{
			// Each line of each LocString is its own bubble; the speech stays enabled between them.
			foreach (string line in message.Text.Split('\n'))
			{
				yield return StartCoroutine(DisplayAndWaitImpl(line, _closePrompt));
			}
		}
		
		Disable();
	}

	public IEnumerator DisplayAndWait(LocString[] _messages, string _closePrompt, bool _showOptionalButton = false) 
	{
		Enable(_showOptionalButton);
		
		foreach (LocString message in _messages)
		{
			yield return StartCoroutine(DisplayAndWaitImpl(message.Text, _closePrompt));
		}
		
		Disable();
	}
	
	public IEnumerator DisplayAndWait(string _message, string _closePrompt, bool _showOptionalButton = false)
	{
		Enable(_showOptionalButton);
		
		yield return StartCoroutine(DisplayAndWaitImpl(_message, _closePrompt));
		
		Disable();
	}

	private void Enable(bool _showOptionalButton)
	{
		if (m_instructor != null)
		{
			m_instructor.ShowTalking();
		}
		
		if (m_dontActivateRecursively)
		{
			gameObject.active = true;
		}
		else
		{
			gameObject.SetActiveRecursively(true);
		}
		
		if (m_optionalButton != null)
		{
			m_optionalButton.gameObject.SetActiveRecursively(_showOptionalButton);
		}
	}
	
	private void Disable()
	{
		if (m_instructor != null)
		{
			m_instructor.Hide();
		}
		
		gameObject.SetActiveRecursively(false);
		
		GameObject scaledObject = m_objectToScale != null ? m_objectToScale: gameObject;

		// The closing animation leaves the scale at zero, so it is restored to one once all
		// messages are done.
		scaledObject.transform.localScale = Vector3.one;
	}
	
	private IEnumerator DisplayAndWaitImpl(string _message, string _closePrompt)
	{
		if (OnStateChange != null)
		{
			OnStateChange(State.Show);
		}
		
		m_active = true;
		
		GameObject scaledObject = m_objectToScale != null ? m_objectToScale: gameObject;
		
		//Zoom out
		AnimateScale.Do(scaledObject, EZAnimation.ANIM_MODE.By, Vector3.zero, Vector3.one, EZAnimation.cubicOut, 0.2f, 0.0f, null, null);
		
		if (m_text != null)
		{
			m_text.Text = _message;
		}
		
		if (m_instructor != null)
		{
			m_instructor.PlayTalkAnim();
		}

		// An empty prompt blocks click-to-close, so the bubble then ends only through Hide or
		// HideImmediate, as the yes/no dialog does.
		m_allowClickToClose = _closePrompt.Length > 0;
		
		Color promptColour = Color.black;
		
		if (m_closePrompt != null)
		{
			m_closePrompt.Text = _closePrompt;
			promptColour = m_closePrompt.Color;
		}
		
		while (m_active)
		{
			// Alpha ranges from 0.2 to 1.0: PingPong of time times 0.7 bounces between 0 and 0.8,
			// so at one second it is 0.7 and alpha is 0.9, with a full cycle taking about 2.3
			// seconds.
			promptColour.a = 0.2f + Mathf.PingPong(Time.timeSinceLevelLoad * 0.7f, 0.8f);
			
			if (m_allowClickToClose && m_closePrompt != null)
			{
				m_closePrompt.SetColor(promptColour);
			}

			if (m_optionalButton != null && m_optionalButton.spriteText != null)
			{
				m_optionalButton.spriteText.SetColor(promptColour);
			}

			yield return null;
		}
		
		if (OnStateChange != null)
		{
			OnStateChange(State.Hide);
		}
		
		//Zoom in
		AnimateScale.Do(scaledObject, EZAnimation.ANIM_MODE.To, Vector3.zero,  EZAnimation.cubicOut, 0.2f);
		// Waits out the 0.2 second shrink so that the next message or Disable does not cut it
		// short.
		yield return YieldCache.WaitForSeconds(0.2f);
	}
	
	public void HideImmediate()
	{
		// The wait loop ends here without raising the Hide event or reaching Disable.
		StopAllCoroutines();
		m_active = false;
		gameObject.SetActiveRecursively(false);
		
		if (m_instructor != null)
		{
			m_instructor.HideImmediate();
		}
		
		if (OnStateChange != null)
		{
			OnStateChange(State.HideImmediate);
		}
	}
	
	public void Hide()
	{
		m_active = false;
	}
	
	public void HideSmoothly()
	{
		Hide();
	}
	
	public bool AllowClickToClose
	{
		set {
			m_allowClickToClose = value;
		}
	}
	
	private void OnClicked()
	{
		// Clicks are ignored when deltaTime is zero, as happens while the time scale is zero.
		if (Time.deltaTime > 0 && m_allowClickToClose)
		{
			m_active = false;
		}
	}
}
