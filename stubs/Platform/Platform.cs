// Stand-in for the native dialog and activity-indicator bridge: a dialog is logged and stays open
// until the host presses one of its buttons, by its label (the example's `click LABEL`) or through
// PlatformHost.AnswerDialog; the activity indicator is logged.
using UnityEngine;

public static class Platform
{
	public delegate void OnDialogResult( bool _confirmed );

	private class Dialog
	{
		public string m_cancel;
		public string m_confirm;
		public OnDialogResult m_onResult;
	}

	// watches the host's button presses while a dialog is open
	private class DialogReceiver : MonoBehaviour
	{
		private void Update()
		{
			if( s_dialog != null && EngineHost.PendingGUIClick != null )
			{
				if( EngineHost.PendingGUIClick == s_dialog.m_confirm )
				{
					Answer( true );
				}
				else if( EngineHost.PendingGUIClick == s_dialog.m_cancel )
				{
					Answer( false );
				}
			}
		}
	}

	private static Dialog s_dialog;
	private static DialogReceiver s_receiver;

	public static void ShowDialog( string _title, string _message, string _cancel, string _confirm, OnDialogResult _onResult )
	{
		Debug.Log( string.Format("[Platform] dialog \"{0}\": {1} [{2}] [{3}]", _title, _message, _cancel, _confirm) );
		s_dialog = new Dialog { m_cancel = _cancel, m_confirm = _confirm, m_onResult = _onResult };
		if( s_receiver == null )
		{
			GameObject go = new GameObject( "PlatformDialog" );
			Object.DontDestroyOnLoad( go );
			s_receiver = go.AddComponent<DialogReceiver>();
		}
	}

	public static void ShowActivity()
	{
		Debug.Log( "[Platform] activity indicator shown" );
	}

	public static void HideActivity()
	{
		Debug.Log( "[Platform] activity indicator hidden" );
	}

	// presses the open dialog's confirm or cancel button; false when no dialog is open
	internal static bool Answer( bool _confirmed )
	{
		Dialog dialog = s_dialog;
		if( dialog == null )
		{
			return false;
		}
		s_dialog = null;
		Debug.Log( "[Platform] dialog answered: " + (_confirmed ? dialog.m_confirm : dialog.m_cancel) );
		if( dialog.m_onResult != null )
		{
			dialog.m_onResult( _confirmed );
		}
		return true;
	}

	internal static void Reset()
	{
		s_dialog = null;
	}
}
