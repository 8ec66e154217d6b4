// Stand-in for the sprite UI framework's control bases (EZGUI ControlBase for mesh controls such as
// UIButton3D, AutoSpriteControlBase for sprite controls): a tap calls scriptWithMethodToInvoke's
// methodToInvoke (through Invoke, after delay) and then the value-changed delegates.
using System.Globalization;
using UnityEngine;

internal static class EZControlUtils
{
	internal static void Fire( IUIObject _control, MonoBehaviour _script, string _method, float _delay, EZValueChangedDelegate _changed )
	{
		if ( _script != null && !string.IsNullOrEmpty( _method ) )
		{
			_script.Invoke( _method, _delay );
		}
		if ( _changed != null )
		{
			_changed( _control );
		}
	}

	internal static string Format( float _value )
	{
		return _value.ToString( "0.###", CultureInfo.InvariantCulture );
	}
}

public class ControlBase : MonoBehaviour, IUIObject, IHostControl
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public float delay;
	[SerializeField]
	bool m_controlIsEnabled = true;
	EZValueChangedDelegate m_changeDelegate;

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public void AddValueChangedDelegate( EZValueChangedDelegate _del )
	{
		m_changeDelegate += _del;
	}

	public void RemoveValueChangedDelegate( EZValueChangedDelegate _del )
	{
		m_changeDelegate -= _del;
	}

	bool IHostControl.HostEnabled
	{
		get { return m_controlIsEnabled; }
	}

	bool IHostControl.HostTap()
	{
		EZControlUtils.Fire( this, scriptWithMethodToInvoke, methodToInvoke, delay, m_changeDelegate );
		return true;
	}

	bool IHostControl.HostSet( string _value )
	{
		return false;
	}

	string IHostControl.HostText()
	{
		return "[button]";
	}
}

public class UIButton3D : ControlBase
{
}

public class AutoSpriteControlBase : AutoSpriteBase, IUIObject, IHostControl
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public float delay;
	[SerializeField]
	bool m_controlIsEnabled = true;
	[SerializeField]
	string m_text = "";
	EZValueChangedDelegate m_changeDelegate;

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		// Setting this only stores the flag in this stub; the framework's control also switches to
		// its disabled look or back.
		set { m_controlIsEnabled = value; }
	}

	// The label: the SpriteText on this object or below it.
	public SpriteText spriteText
	{
		get { return GetComponentInChildren<SpriteText>(); }
	}

	public string Text
	{
		get
		{
			SpriteText label = spriteText;
			return label != null ? label.Text : m_text;
		}
		set
		{
			m_text = value ?? "";
			SpriteText label = spriteText;
			if ( label != null )
			{
				label.Text = m_text;
			}
		}
	}

	public void AddValueChangedDelegate( EZValueChangedDelegate _del )
	{
		m_changeDelegate += _del;
	}

	public void RemoveValueChangedDelegate( EZValueChangedDelegate _del )
	{
		m_changeDelegate -= _del;
	}

	protected void Fire()
	{
		EZControlUtils.Fire( this, scriptWithMethodToInvoke, methodToInvoke, delay, m_changeDelegate );
	}

	protected void CallChangeDelegates()
	{
		EZControlUtils.Fire( this, null, null, 0.0f, m_changeDelegate );
	}

	// A tap: buttons fire; the controls below change their value first.
	internal virtual bool OnTap()
	{
		Fire();
		return true;
	}

	internal virtual bool OnHostSet( string _value )
	{
		return false;
	}

	internal virtual string DescribeForHost()
	{
		return Text;
	}

	bool IHostControl.HostEnabled
	{
		get { return m_controlIsEnabled; }
	}

	bool IHostControl.HostTap()
	{
		return OnTap();
	}

	bool IHostControl.HostSet( string _value )
	{
		return OnHostSet( _value );
	}

	string IHostControl.HostText()
	{
		return DescribeForHost();
	}
}
