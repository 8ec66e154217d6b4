using UnityEngine;

/// <summary>
/// One digit of the race clock (RaceTimer). While the clock runs a new digit rolls in (the label
/// grows back from flat); an immediate set, or a stopped clock, shows it at once.
/// </summary>
[RequireComponent(typeof(SpriteText))]
public class PipeGUI_TimerNumber : MonoBehaviour
{
	private SpriteText m_text;
	private int m_digit = -1;
	private bool m_running;

	public float m_rollTime = 0.08f;

	private void Awake()
	{
		m_text = GetComponent<SpriteText>();
	}

	public void Set(int _digit, bool _immediate)
	{
		if (_digit == m_digit)
		{
			return;
		}

		m_digit = _digit;
		m_text.Text = _digit.ToString();

		if (!_immediate && m_running && m_rollTime > 0.0f)
		{
			AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, new Vector3(1.0f, 0.0f, 1.0f), Vector3.one, EZAnimation.cubicOut, m_rollTime, 0.0f, null, null);
		}
	}

	public void Hide(bool _hide)
	{
		m_text.renderer.enabled = !_hide;
	}

	public void OnStart()
	{
		m_running = true;
	}

	public void OnStop()
	{
		m_running = false;
	}
}
