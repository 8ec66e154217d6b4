/*
 * Switches an instructor character between a default and a talking stance and fades its sprites in
 * and out. Show and ShowTalking set a stance, then fade each sprite in m_sprites to opaque white
 * over 0.2 seconds. Hide fades them to clear and deactivates the object when the fade is done.
 * m_sprites is filled only by SetTalkingStance, and PlayTalkAnim also needs that call first.
 */
using UnityEngine;
using System.Collections;

public class PipeGUI_Instructor : MonoBehaviour
{
	private PackedSprite m_base = null;
	private GameObject m_activeChild = null;
	/// <summary>
	/// Stays null until the first SetTalkingStance, so fades before that do nothing.
	/// </summary>
	private PackedSprite[] m_sprites = null;
	public bool m_hidden = false;
		
	private void Start()
	{
		if (m_hidden)
		{
			gameObject.SetActiveRecursively(false);
		}
		
		m_base = gameObject.GetComponent<PackedSprite>();
	}
	
	public void Show()
	{
		SetDefaultStance();
		
		ShowSprites();
	}
	
	public void ShowTalking()
	{
		SetTalkingStance();
		
		ShowSprites();
	}
	
	private void ShowSprites()
	{
		if (m_sprites != null)
		{
			foreach (PackedSprite s in m_sprites)
			{
				FadeSpriteAlpha.Do(s, EZAnimation.ANIM_MODE.To, Color.white,  EZAnimation.cubicInOut, 0.2f);
			}
		}
	}
	
	public void Hide()
	{
		Color transparent = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		EZAnimation.CompletionDelegate completeDelegate = OnHideComplete;

		if (m_sprites != null)
		{
			foreach (PackedSprite s in m_sprites)
			{
				// Only the first sprite gets the completion delegate, so OnHideComplete runs once;
				// all fades share the same 0.2 second length.
				FadeSpriteAlpha.Do(s, EZAnimation.ANIM_MODE.To, transparent,  EZAnimation.cubicInOut, 0.2f, 0.0f, null, completeDelegate);
				completeDelegate = null;
			}
		}
	}
	
	public void HideImmediate()
	{
		// Cancels a pending PlayTalkAnimImpl so it does not run after the object is deactivated.
		StopAllCoroutines();
	
		if (m_sprites != null)
		{
			foreach (PackedSprite s in m_sprites)
			{
				s.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.0f));
			}
		}
		
		OnHideComplete(null);
	}	

	public void SetTalkingStance()
	{
		if (m_activeChild != null)
		{
			m_activeChild.SetActiveRecursively(false);
			m_activeChild = null;
		}
		
		m_activeChild = transform.FindChild("Talking").gameObject;
		m_activeChild.SetActiveRecursively(true);
		gameObject.active = true;
		// Collected after activating the Talking child so that its sprites are included in the
		// fades.
		m_sprites = gameObject.GetComponentsInChildren<PackedSprite>();
		
		m_base.PlayAnim("Talking");
	}
	
	public void PlayTalkAnim()
	{
		StartCoroutine(PlayTalkAnimImpl());
	}
	
	private IEnumerator PlayTalkAnimImpl() 
	{
		//Wait a frame before initiating animation, so that sprites are active and definitely on the screen.
		yield return null;
		
		GameObject moustache = m_activeChild.transform.FindChild("Moustache").gameObject;
		
		TransitionPlayer player = moustache.GetComponent<TransitionPlayer>();
		player.Play(player.FindIndex("Talking"), false);
	}
	
	public void SetDefaultStance()
	{
		if (m_activeChild != null)
		{
			m_activeChild.SetActiveRecursively(false);
			m_activeChild = null;
		}
		
		gameObject.active = true;

		m_base.StopAnim();
	}
	
	private void OnHideComplete(EZAnimation _anim)
	{
		gameObject.SetActiveRecursively(false);
	}
}
