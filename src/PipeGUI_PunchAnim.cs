using UnityEngine;

/// <summary>
/// Gives a control a "punch" when its value changes: it jumps to m_punchScale times its size and
/// settles back. Like PipeGUI_Audio it is left disabled on the widgets and switched on for a
/// hierarchy with EnableInChildren.
/// </summary>
public class PipeGUI_PunchAnim : MonoBehaviour
{
	private Vector3 m_scale = Vector3.one;

	public float m_punchScale = 1.2f;
	public float m_duration = 0.25f;

	public static void EnableInChildren(GameObject _gameObject)
	{
		PipeGUI_PunchAnim[] anims = GameObjectUtils.GetComponentsInChildren<PipeGUI_PunchAnim>(_gameObject);
		foreach (PipeGUI_PunchAnim anim in anims)
		{
			anim.enabled = true;
		}
	}

	private void Start()
	{
		m_scale = transform.localScale;

		ControlBase control = GetComponent<ControlBase>();
		if (control != null)
		{
			control.AddValueChangedDelegate(OnValueChanged);
		}

		AutoSpriteControlBase spriteControl = GetComponent<AutoSpriteControlBase>();
		if (spriteControl != null)
		{
			spriteControl.AddValueChangedDelegate(OnValueChanged);
		}
	}

	private void OnValueChanged(IUIObject _obj)
	{
		if (enabled)
		{
			AnimateScale.Do(gameObject, EZAnimation.ANIM_MODE.To, m_scale * m_punchScale, m_scale, EZAnimation.cubicOut, m_duration, 0.0f, null, null);
		}
	}
}
