/*
 * Records numbered PNG frames into a folder named m_name under the persistent data path while
 * Time.captureFramerate is non-zero, which acts as the recording flag. Backspace or the Record
 * button starts it with time scale 1, and Backspace stops it. Controls show only while not
 * recording; a notice is drawn at the bottom right in every frame.
 */
using UnityEngine;
using System;
using System.IO;

[AddComponentMenu( "Graphics/Video Capture" )]
public class VideoCapture : MonoBehaviour
{
	GUIContent		m_copyrightNotice;
	GUIContent		m_recordInfo;

	int				m_frameIndex;

	public string	m_name;
	public int		m_framerate;

	void Start()
	{
		string directory = string.Format( "{0}/{1}/", Application.persistentDataPath, m_name );
		if ( !System.IO.Directory.Exists( directory ) )
		{
			System.IO.Directory.CreateDirectory( directory );
		}

		Debug.Log( "Starting capture: " + directory );

		m_copyrightNotice = new GUIContent( string.Format( "Copyright {0} Sample Studio", System.DateTime.Now.Year ) );

		m_recordInfo = new GUIContent( "Press backspace to toggle recording" );
	}

	void OnDestroy()
	{
		// Resets the capture rate so game time follows real time again once this component goes.
		Time.captureFramerate = 0;
	}

	void	OnGUI()
	{
		GUIStyle guiStyle = GUI.skin.FindStyle( "label" );

		// Recording controls
		int captureFramerate = Time.captureFramerate;
		if ( captureFramerate == 0 )
		{
			GUILayout.BeginVertical();

			GUI.color = Color.red;
			GUILayout.Label( m_recordInfo, guiStyle );

			if ( GUILayout.Button( "Record" ) )
			{
				Time.timeScale = 1.0f;
				Time.captureFramerate = m_framerate;
			}

			if ( Time.timeScale == 0.0f )
			{
				if ( GUILayout.Button( "Play" ) )
				{
					Time.timeScale = 1.0f;
				}
			}
			else if ( GUILayout.Button( "Pause" ) )
			{
				Time.timeScale = 0.0f;
			}

			GUILayout.EndVertical();
		}

		// Copyright notice
		Vector2 size = guiStyle.CalcSize( m_copyrightNotice );
		Vector2 offset = new Vector2( Screen.width - ( size.x + 5 ), Screen.height - ( size.y + 5 ) );
		
		// A black copy one pixel down and right acts as a shadow for the red text, 5 pixels in
		// from the screen corner.
		GUI.color = Color.black;
		GUI.Label( new Rect( offset.x + 1, offset.y + 1, size.x, size.y ), m_copyrightNotice, guiStyle );
		GUI.color = Color.red;
		GUI.Label( new Rect( offset.x,	  offset.y, size.x, size.y ),	  m_copyrightNotice, guiStyle );
	}

	void	LateUpdate()
	{
		if ( Input.GetKeyDown( KeyCode.Backspace ) )
		{
			if ( Time.captureFramerate == 0 )
			{
				Time.timeScale = 1.0f;
				Time.captureFramerate = m_framerate;
			}
			else
			{
				Time.captureFramerate = 0;
			}
		}
	
		// Screen capture
		else if ( Time.captureFramerate > 0 )
		{
			// The frame index keeps counting across recordings, so later ones add files rather
			// than overwrite: frame 42 is Frame000042.png. No frame is saved on the frame
			// Backspace is pressed.
			string fileName = String.Format( "{0}/{1}/Frame{2:000000}.png", Application.persistentDataPath, m_name, m_frameIndex );

			Application.CaptureScreenshot( fileName );

			m_frameIndex++;
		}
	}
}
