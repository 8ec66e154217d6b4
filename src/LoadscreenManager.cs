/*
 * Fades a full-screen overlay in and out, muting or restoring the audio listener volume on the
 * way, and can also dim the screen for a "system busy" state. Both coroutines read and write
 * m_alpha, so a fade starts at the opacity the previous one ended on. SetAlpha applies one alpha
 * to the background, the foreground and any extra renderers. The object is deactivated in Start
 * and is only switched on while a coroutine runs, which must be started with StartCoroutine.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[AddComponentMenu("GUI/Loadscreen Manager")]
public class LoadscreenManager : MonoBehaviour
{
	public	Color		m_fadeColour;
	public	Material	m_loadingScreen;
	public	Material	m_solidColour;
	public 	MeshRenderer	m_backgroundRenderer;
	public 	MeshRenderer	m_foregroundRenderer;
	public	MeshRenderer[]	m_otherRenderers;
	public	GameObject		m_inputDisabler;
	/// <summary>
	/// Current overlay opacity, shared by both coroutines and kept between calls. It is clamped at
	/// the end of each run to 0..1, or to 0..0.85 for the busy dim.
	/// </summary>
	private float			m_alpha;
	
	public BusyIcon m_busyIcon;
	
	public void Start ()
	{
		// Stays hidden until one of the coroutines switches it on.
		gameObject.SetActiveRecursively(false);
	}
	
	public IEnumerator ShowLoadingScreen(bool _show, float _fadeTime, bool _fadeToColour, float _delay)
	{
		// Input stays blocked for the whole transition, even when hiding; it is only left on at
		// the end if _show is true.
		m_inputDisabler.active = true;
		
		m_backgroundRenderer.material.color = m_fadeColour;
		// Assigning m_fadeColour also replaced the background's alpha, so the stored opacity is
		// applied again to every renderer.
		SetAlpha(m_alpha);
		
		yield return new WaitForSeconds(_delay);
		
		gameObject.SetActiveRecursively(true);
		
		// Only one layer shows: the solid-colour background when _fadeToColour is true, otherwise
		// the foreground loading image.
		m_backgroundRenderer.gameObject.active = _fadeToColour;
		m_foregroundRenderer.gameObject.active = !_fadeToColour;
		
		if (_show == true)
		{
			yield return null;
		}
		else
		{
			// When hiding, unused assets are unloaded and the GC is run while the overlay still
			// covers the screen, before the fade-out starts.
			yield return Resources.UnloadUnusedAssets();
			
			yield return null;
			
			System.GC.Collect();
		}
		
		// Showing fades the sound to silence; hiding brings it back to the saved
		// Settings.SoundVolume.
		float endVolume = (_show)? 0.0f : Settings.SoundVolume;
		
		if (_fadeTime > 0.0f)
		{
			float startVolume = AudioListener.volume;
			// Alpha change per second. For example, _fadeTime 0.5 gives 2 per second, which is
			// about 0.033 per frame at 60 fps.
			float fadeTimeRecip = 1.0f / _fadeTime;
			float audioFade = 0.0f;
			
			if (_show == true)
			{
				while (m_alpha < 1.0f)
				{
					float fadeAmount = Time.deltaTime * fadeTimeRecip;
					
					m_alpha += fadeAmount;
						
					SetAlpha(m_alpha);
					
					// audioFade always starts at 0, whatever m_alpha starts at. If the overlay was
					// already half shown, the volume has only moved halfway when the loop exits,
					// and the assignment after the branches snaps it to endVolume.
					audioFade = Mathf.Clamp01(audioFade + fadeAmount);
					
					AudioListener.volume = Mathf.SmoothStep(startVolume, endVolume, audioFade);
					
					yield return null;
				}
				
				if (m_busyIcon != null)
				{
					m_busyIcon.HideImmediate();
				}
			}
			else
			{
				while (m_alpha > 0.0f)
				{
					float fadeAmount = Time.deltaTime * fadeTimeRecip;
					
					m_alpha -= fadeAmount;
						
					SetAlpha(m_alpha);
					
					audioFade = Mathf.Clamp01(audioFade + fadeAmount);
					
					AudioListener.volume = Mathf.SmoothStep(startVolume, endVolume, audioFade);
					
					yield return null;
				}
			}
		}
		else
		{			
			if (_show == true && m_busyIcon != null)
			{
				m_busyIcon.HideImmediate();
			}
			
			m_alpha = (_show)? 1.0f : 0.0f;
			SetAlpha(m_alpha);
		}
		
		AudioListener.volume = endVolume;
			
		// The loops can overshoot by up to one frame's step, for example 0.98 + 0.033 = 1.013,
		// which is brought back to 1 here.
		m_alpha = Mathf.Clamp(m_alpha, 0.0f, 1.0f);
		SetAlpha(m_alpha);
		
		// SetActiveRecursively(true) would turn both layers on, so the choice of layer is applied
		// again afterwards.
		gameObject.SetActiveRecursively(_show);
		m_foregroundRenderer.gameObject.active = (_show && !_fadeToColour);
		m_backgroundRenderer.gameObject.active = (_show && _fadeToColour);
		m_inputDisabler.active = _show;
	}

	/// <summary>
	/// Dims with the background colour only, to a partial opacity. It has no delay, no audio change
	/// and no asset unloading.
	/// </summary>
	public IEnumerator ShowSystemBusy(bool _show, float _fadeTime)
	{
		m_inputDisabler.active = true;
		
		m_backgroundRenderer.material.color = m_fadeColour;
		SetAlpha(m_alpha);
		
		gameObject.SetActiveRecursively(true);
		m_foregroundRenderer.gameObject.active = false;
		
		yield return null;
		
		// 0.85 leaves the scene faintly visible behind the dim.
		float targetAlpha = (_show)? 0.85f : 0.0f;
		
		if (_fadeTime > 0.0f)
		{
			float fadeTimeRecip = 1.0f / _fadeTime;
		
			if (_show == true)
			{
				while (m_alpha < targetAlpha)
				{
					float fadeAmount = Time.deltaTime * fadeTimeRecip;
					
					m_alpha += fadeAmount;
						
					SetAlpha(m_alpha);
					
					yield return null;
				}
			}
			else
			{
				while (m_alpha > targetAlpha)
				{
					float fadeAmount = Time.deltaTime * fadeTimeRecip;
					
					m_alpha -= fadeAmount;
						
					SetAlpha(m_alpha);
					
					yield return null;
				}
			}
		}
		else
		{			
			m_alpha = targetAlpha;
			
			SetAlpha(m_alpha);
		}
			
		// When hiding, targetAlpha is 0, so this forces exactly 0. When showing, it trims
		// overshoot back to 0.85.
		m_alpha = Mathf.Clamp(m_alpha, 0.0f, targetAlpha);
		SetAlpha(m_alpha);
		
		gameObject.SetActiveRecursively(_show);
		m_foregroundRenderer.gameObject.active = false;
		m_inputDisabler.active = _show;
	}
	
	private void SetAlpha(float _alpha)
	{
		SetAlpha(m_backgroundRenderer, _alpha);
		SetAlpha(m_foregroundRenderer, _alpha);

		// m_otherRenderers is optional; a null array is skipped.
		if (m_otherRenderers != null)
		{		
			foreach (MeshRenderer renderer in m_otherRenderers)
			{
				SetAlpha(renderer, _alpha);
			}
		}
	}

	private static void SetAlpha(MeshRenderer _renderer, float alpha)
	{
		// Renderer.material returns that renderer's own material instance, so the shared material
		// asset is not changed.
		Color colour = _renderer.material.color;
		colour.a = alpha;
		_renderer.material.color = colour;
	}
}
