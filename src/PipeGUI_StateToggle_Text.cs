using UnityEngine;

/// <summary>
/// A monobehaviour class helper script which handles the updating of a text component when the 
/// state on a UIStateToggleBtn is toggled.
/// </summary>
[RequireComponent(typeof(UIStateToggleBtn))]
public class PipeGUI_StateToggle_Text : MonoBehaviour
{
    private UIStateToggleBtn m_toggle = null;

    public SpriteText m_text   = null;
    public LocString[] m_strings = null;

    private void Awake()
    {
        m_toggle = GetComponent<UIStateToggleBtn>();
        m_toggle.AddValueChangedDelegate(OnValueChanged);
    }

    private void OnDestroy()
    {
        m_toggle.RemoveValueChangedDelegate(OnValueChanged);
    }

    /// <summary>
    /// The toggle's state number indexes the string array, so it needs one entry per toggle state.
    /// </summary>
    public void OnValueChanged(IUIObject _obj)
    {
        m_text.Text = m_strings[m_toggle.StateNum].Text;
    }
}
