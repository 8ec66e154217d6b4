// Stand-in for the sprite UI framework's sprite controls (EZGUI UIButton, UIStateToggleBtn,
// UIRadioBtn, UISlider, UITextField): what a tap or an entered value does to each.
using System.Globalization;
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
}

public class UIStateToggleBtn : AutoSpriteControlBase
{
	public string[] states = { "Off", "On" };
	[SerializeField]
	int m_stateNum;

	public int StateNum
	{
		get { return m_stateNum; }
	}

	public string StateName
	{
		get { return states.Length > 0 ? states[m_stateNum] : ""; }
	}

	// Sets the state as a script does: no method is invoked, no delegate called.
	public void SetToggleState( int _state )
	{
		int count = Mathf.Max( 1, states.Length );
		m_stateNum = ( ( _state % count ) + count ) % count;
	}

	internal override bool OnTap()
	{
		SetToggleState( m_stateNum + 1 );
		Fire();
		return true;
	}

	internal override string DescribeForHost()
	{
		return StateName;
	}
}

public class UIRadioBtn : AutoSpriteControlBase
{
	// Buttons under the same parent with the same group number switch each other off.
	public int radioGroup;
	[SerializeField]
	bool m_value;

	// A change calls the value-changed delegates, of the buttons it switches off as well.
	public bool Value
	{
		get { return m_value; }
		set
		{
			if ( m_value == value )
			{
				return;
			}
			m_value = value;
			if ( value && transform.parent != null )
			{
				foreach ( Transform sibling in transform.parent )
				{
					UIRadioBtn other = sibling.GetComponent<UIRadioBtn>();
					if ( other != null && other != this && other.radioGroup == radioGroup )
					{
						other.Value = false;
					}
				}
			}
			CallChangeDelegates();
		}
	}

	// A tap switches the button on (a change calls the delegates), then invokes the method.
	internal override bool OnTap()
	{
		Value = true;
		EZControlUtils.Fire( this, scriptWithMethodToInvoke, methodToInvoke, delay, null );
		return true;
	}

	internal override string DescribeForHost()
	{
		return Text + ( m_value ? " (on)" : " (off)" );
	}
}

public class UISlider : AutoSpriteControlBase
{
	public float defaultValue;
	[SerializeField]
	float m_value;

	protected override void Awake()
	{
		base.Awake();
		m_value = Mathf.Clamp01( defaultValue );
	}

	// From 0 to 1; a change invokes the method and calls the delegates.
	public float Value
	{
		get { return m_value; }
		set
		{
			float clamped = Mathf.Clamp01( value );
			if ( clamped != m_value )
			{
				m_value = clamped;
				Fire();
			}
		}
	}

	// A tap alone does not move the knob.
	internal override bool OnTap()
	{
		return true;
	}

	internal override bool OnHostSet( string _value )
	{
		float value;
		if ( !float.TryParse( _value, NumberStyles.Float, CultureInfo.InvariantCulture, out value ) )
		{
			return false;
		}
		m_value = Mathf.Clamp01( value );
		Fire();
		return true;
	}

	internal override string DescribeForHost()
	{
		return EZControlUtils.Format( m_value );
	}
}

public class UITextField : AutoSpriteControlBase
{
	public string Content
	{
		get { return Text; }
	}

	// A tap only gives the field the keyboard.
	internal override bool OnTap()
	{
		return true;
	}

	internal override bool OnHostSet( string _value )
	{
		Text = _value;
		Fire();
		return true;
	}
}
