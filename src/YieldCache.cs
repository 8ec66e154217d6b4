/*
 * The fixed delays are built once, when the class is first used. WaitForSeconds builds any other
 * delay on its first request and keeps it in a dictionary keyed by the exact float, so later
 * requests for that value get the same instance.
 */
using System.Collections.Generic;
using UnityEngine;

// Shared yield instructions, so coroutines do not allocate a new one on every wait.
public static class YieldCache
{
	private static readonly WaitForSeconds s_waitForHalfSecond = new WaitForSeconds(0.5f);
	private static readonly WaitForSeconds s_waitForOneSecond = new WaitForSeconds(1.0f);
	private static readonly WaitForSeconds s_waitForTwoSeconds = new WaitForSeconds(2.0f);
	private static readonly WaitForSeconds s_waitForFiveSeconds = new WaitForSeconds(5.0f);
	/// <summary>
	/// About 0.0667 seconds, one fifteenth of a second.
	/// </summary>
	private static readonly WaitForSeconds s_wait15Hz = new WaitForSeconds(1.0f / 15.0f);
	private static readonly WaitForFixedUpdate s_waitForFixedUpdate = new WaitForFixedUpdate();
	private static readonly Dictionary<float, WaitForSeconds> s_waitForSeconds = new Dictionary<float, WaitForSeconds>();

	public static WaitForSeconds WaitForHalfSecond
	{
		get { return s_waitForHalfSecond; }
	}

	public static WaitForSeconds WaitForOneSecond
	{
		get { return s_waitForOneSecond; }
	}

	public static WaitForSeconds WaitForTwoSeconds
	{
		get { return s_waitForTwoSeconds; }
	}

	public static WaitForSeconds WaitForFiveSeconds
	{
		get { return s_waitForFiveSeconds; }
	}

	public static WaitForSeconds Wait15Hz
	{
		get { return s_wait15Hz; }
	}

	public static WaitForFixedUpdate WaitForFixedUpdate
	{
		get { return s_waitForFixedUpdate; }
	}

	public static WaitForSeconds WaitForSeconds(float _seconds)
	{
		WaitForSeconds wait;
		// Keys are matched by exact float value, so durations that differ only in the last bit
		// make separate entries, and every distinct duration stays cached from then on.
		if (!s_waitForSeconds.TryGetValue(_seconds, out wait))
		{
			wait = new WaitForSeconds(_seconds);
			s_waitForSeconds.Add(_seconds, wait);
		}
		return wait;
	}
}
