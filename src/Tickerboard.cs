using System.Collections;

/// <summary>
/// The countdown board that RaceManager finds under the main camera: the traffic-light countdown.
/// A quick start runs the same lights; what it shortens is the pause RaceManager skips before them.
/// </summary>
public class Tickerboard : RaceCountdown
{
	public IEnumerator Countdown(bool _quickStart)
	{
		return Countdown();
	}
}
