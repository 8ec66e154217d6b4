// Stand-in for the screen-capture component on the UI camera: at the end of the frame it takes the
// frame, at the size asked for, into a texture and hands it back. The stand-in draws nothing, so
// the capture holds the frame as the stand-in has it.
using System;
using System.Collections;
using UnityEngine;

public class ScreenCapture : MonoBehaviour
{
	private static ScreenCapture s_instance;
	private bool m_capturing;

	public static ScreenCapture Get { get { return s_instance; } }

	private void Awake()
	{
		s_instance = this;
	}

	private void OnDestroy()
	{
		if( s_instance == this )
		{
			s_instance = null;
		}
	}

	// false while another capture is under way; else _onCaptured gets the capture
	public bool PerformCapture( int _width, int _height, bool _withAlpha, Action<Texture2D> _onCaptured )
	{
		if( m_capturing )
		{
			return false;
		}
		m_capturing = true;
		StartCoroutine( Capture(_width, _height, _withAlpha, _onCaptured) );
		return true;
	}

	private IEnumerator Capture( int _width, int _height, bool _withAlpha, Action<Texture2D> _onCaptured )
	{
		yield return new WaitForEndOfFrame();
		Texture2D capture = new Texture2D( _width, _height, _withAlpha ? TextureFormat.ARGB32 : TextureFormat.RGB24, false );
		capture.ReadPixels( new Rect(0, 0, _width, _height), 0, 0 );
		capture.Apply();
		m_capturing = false;
		_onCaptured( capture );
	}
}
