using UnityEngine;
using System.Collections;

[AddComponentMenu("Gameplay/Race Countdown")]
public class RaceCountdown : MonoBehaviour
{
	public UIBistateInteractivePanel m_panel = null;

	public PackedSprite m_trafficLights = null;

	public AudioClip m_countdownAudio = null;
	public AudioClip m_startRaceAudio = null;

	public bool m_test = false;

	IEnumerator Start()
	{
		// Test mode?
		if (m_test)
		{
			// Wait before starting countdown
			yield return YieldCache.WaitForOneSecond;

			StartCoroutine(Countdown());
		}
	}

	/// <summary>
	/// Total sequence: two seconds on the first lights, one second on the second, then the start
	/// lights; the panel hides two seconds after that.
	/// </summary>
	public IEnumerator Countdown()
	{
		m_panel.Reveal();

		// Play first audio
		if (m_countdownAudio != null)
		{
			AudioSource.PlayClipAtPoint(m_countdownAudio, Vector3.zero);
		}

		// Set the lights to the first anim
		m_trafficLights.PlayAnim(0);

		// The third clip is the start sound, distinct from the two countdown beeps.
		yield return YieldCache.WaitForTwoSeconds;

		// Play second audio
		if (m_countdownAudio != null)
		{
			AudioSource.PlayClipAtPoint(m_countdownAudio, Vector3.zero);
		}

		// Set the lights to the second anim
		m_trafficLights.PlayAnim(1);

		yield return YieldCache.WaitForOneSecond;

		// Play third audio
		if (m_startRaceAudio != null)
		{
			AudioSource.PlayClipAtPoint(m_startRaceAudio, Vector3.zero);
		}

		// Set the lights to the third anim
		m_trafficLights.PlayAnim(2);

		StartCoroutine(DelayedHide());

	}

	/// <summary>
	/// StopAllCoroutines also stops a pending DelayedHide, so a later countdown is not hidden early
	/// by an old one.
	/// </summary>
	public void AbortCountdown()
	{
		// Set the lights to the reset anim
		m_trafficLights.PlayAnim(0);

		// Hide the panel
		m_panel.Hide();

		StopAllCoroutines();
	}

	IEnumerator DelayedHide()
	{
		yield return YieldCache.WaitForTwoSeconds;

		m_panel.Hide();
	}
}
