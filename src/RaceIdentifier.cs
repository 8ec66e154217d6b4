/*
 * An animated arrow marker tied to a RaceManager's events. Init plays a fade-in, either quick or
 * full followed by an idle loop, and subscribes to the events. Race launch plays a fade-out and
 * destroys the object after that clip's length. Replay or abort destroys it at once. OnDestroy
 * unsubscribes only if Init ran.
 */
using UnityEngine;

[AddComponentMenu("GUI/Race Identifier")]
[RequireComponent(typeof(Animation))]
public class RaceIdentifier : MonoBehaviour
{	
	private const string c_fadeIn = "AnimatedArrow";
	private const string c_fadeInQuick = "AnimatedArrowQuick";
	private const string c_fadeOut = "AnimatedArrowFadeOut";
	private const string c_idle = "AnimatedArrowIdle";
	
	private RaceManager m_raceManager;
	
	public void Init(RaceManager _raceManager, bool _quick)
	{
		if (_quick)
		{
			animation.Play(c_fadeInQuick);
		}
		else
		{
			AnimationClip fadeInClip = animation.GetClip(c_fadeIn);
			
			animation.Play(c_fadeIn);
			// The idle clip is scheduled for when the fade-in ends; the quick path never schedules
			// it.
			Invoke("Idle", fadeInClip.length);
		}
		
		m_raceManager = _raceManager;
		
		m_raceManager.OnRaceLaunchEvent += FadeOnEvent;
		m_raceManager.OnRaceReplayEvent += KillOnEvent;
		m_raceManager.OnRaceAbortedEvent += KillOnEvent;
	}
	
	public void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent -= FadeOnEvent;
			m_raceManager.OnRaceReplayEvent -= KillOnEvent;
			m_raceManager.OnRaceAbortedEvent -= KillOnEvent;
		}
	}

	private void KillOnEvent(object _sender, System.EventArgs _args)
	{
		Destroy (gameObject);
	}
	
	private void FadeOnEvent(object _sender, System.EventArgs _args)
	{	
		AnimationClip fadeOutClip = animation.GetClip(c_fadeOut);
		
		animation.Play(c_fadeOut);
		
		// Cancels a pending Idle call so it cannot start after the fade-out has begun.
		CancelInvoke();
		Invoke("FadedOut", fadeOutClip.length);
	}
	
	private void Idle ()
	{
		animation.Play(c_idle, AnimationPlayMode.Mix);
	}
	
	private void FadedOut ()
	{
		Destroy (gameObject);
	}
}
