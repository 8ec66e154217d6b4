using UnityEngine;

/// <summary>
/// Slows the game for a moment, then eases it back to normal speed (the end of a race). Times are
/// in real seconds; the scale goes through TimeEx, so a pause still holds.
/// </summary>
public class SlowMotion : MonoBehaviour
{
	float m_timeScale;
	float m_holdTime;
	float m_recoverTime;
	float m_time;

	public static void DoSlowMotion(GameObject _host, float _timeScale, float _holdTime, float _recoverTime)
	{
		SlowMotion slowMotion = _host.GetComponent<SlowMotion>();
		if (slowMotion == null)
		{
			slowMotion = _host.AddComponent<SlowMotion>();
		}
		slowMotion.m_timeScale = _timeScale;
		slowMotion.m_holdTime = _holdTime;
		slowMotion.m_recoverTime = _recoverTime;
		slowMotion.m_time = 0.0f;
		TimeEx.TimeScale = _timeScale;
	}

	void Update()
	{
		m_time += Time.unscaledDeltaTime;
		float recovered = (m_recoverTime > 0.0f) ? Mathf.Clamp01((m_time - m_holdTime) / m_recoverTime) : 1.0f;
		TimeEx.TimeScale = Mathf.Lerp(m_timeScale, 1.0f, recovered);
		if (recovered >= 1.0f)
		{
			Destroy(this);
		}
	}

	// Cut short, the game goes back to normal speed
	void OnDestroy()
	{
		TimeEx.TimeScale = 1.0f;
	}
}
