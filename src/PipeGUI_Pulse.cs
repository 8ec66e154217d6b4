using UnityEngine;

/// <summary>
/// While enabled, pulses the scale of its object (a list item waiting on the local player, for
/// example); disabling it puts the scale back.
/// </summary>
public class PipeGUI_Pulse : MonoBehaviour
{
	private Vector3 m_scale = Vector3.one;
	private float m_time;

	public float m_period = 1.0f;
	public float m_amount = 0.1f;

	private void OnEnable()
	{
		m_scale = transform.localScale;
		m_time = 0.0f;
	}

	private void OnDisable()
	{
		transform.localScale = m_scale;
	}

	private void Update()
	{
		m_time += Time.deltaTime;
		float pulse = Mathf.PingPong(m_time * 2.0f / m_period, 1.0f);
		transform.localScale = m_scale * (1.0f + m_amount * pulse);
	}
}
