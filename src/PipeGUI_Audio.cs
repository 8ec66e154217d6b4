using UnityEngine;

// Adding this component to a widget allows us to easily add GUI sounds to those widgets
// There are two ways of doing this:
//   a) add the component to each object in the screen tab
//   b) add the component at the root of the hierarchy and call EnableAudioInChildren
//      which will find and activate these components for each descendant

public class PipeGUI_Audio : MonoBehaviour
{
	ControlBase m_control = null;
	AutoSpriteControlBase m_spriteControl = null;
	AudioPlayer m_audioPlayer = null;

	public AudioBank m_audioBank = null;
	
	// convenience method which activates Audio it and all its descendants
	public static void EnableAudioInChildren(GameObject gameObject)
	{
		// Turns on every PipeGUI_Audio found under the given object, so components left disabled
		// in the scene start working.
		PipeGUI_Audio[] audioObjs = GameObjectUtils.GetComponentsInChildren<PipeGUI_Audio>(gameObject);
		foreach(PipeGUI_Audio audioObj in audioObjs)
		{
			audioObj.enabled = true;
		}
	}
	
	void Start()
	{
		// get the control
		m_control = GetComponent<ControlBase>();
		if(m_control != null)
		{
			m_control.AddValueChangedDelegate(OnValueChanged);
		}

		// get the sprite
		m_spriteControl = GetComponent<AutoSpriteControlBase>();
		if(m_spriteControl != null)
		{
			m_spriteControl.AddValueChangedDelegate(OnValueChanged);
		}

		// get a reference to the audio player
		m_audioPlayer = GetComponent<AudioPlayer>();
		if(m_audioPlayer == null)
		{
			m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		}
	}
	
	/// <summary>
	/// Radio buttons also send a value change when they are switched off; only the button being
	/// switched on plays a sound.
	/// </summary>
	void OnValueChanged(IUIObject obj)
    {
		GameObject gameObject = obj.gameObject;
	
		UIRadioBtn radioBtn = gameObject.GetComponent<UIRadioBtn>();
		if(radioBtn != null && !radioBtn.Value)
		{
			return;
		}
			
		if(m_audioBank != null)
		{
			m_audioPlayer.PlayRandomGUIClip(m_audioBank, 1.0f, 1.0f);
		}
	}
}
