// Stand-in for the sprite UI framework's manager (EZGUI UIManager, EZCameraSettings): the one
// instance in the scene and the cameras whose layer masks decide which controls take input.
using System;
using UnityEngine;

[Serializable]
public class EZCameraSettings
{
	public Camera camera;
	public LayerMask mask = -1;
}

public class UIManager : MonoBehaviour
{
	static UIManager s_instance;

	public EZCameraSettings[] uiCameras = new EZCameraSettings[0];

	public static UIManager instance
	{
		get
		{
			if ( s_instance == null )
			{
				s_instance = (UIManager)FindObjectOfType( typeof( UIManager ) );
				if ( s_instance == null )
				{
					Debug.LogError( "Could not locate a UIManager object. You have to have exactly one UIManager in the scene." );
				}
			}
			return s_instance;
		}
	}

	public static bool Exists()
	{
		return s_instance != null;
	}

	void Awake()
	{
		if ( s_instance == null )
		{
			s_instance = this;
		}
	}

	public void ReplaceCamera( int _index, Camera _camera )
	{
		uiCameras[_index].camera = _camera;
	}

	// Whether a finger reaches a control on this layer through one of the cameras.
	internal bool TakesInputOn( int _layer )
	{
		if ( uiCameras.Length == 0 )
		{
			return true;
		}
		foreach ( EZCameraSettings settings in uiCameras )
		{
			if ( settings != null && ( settings.mask & ( 1 << _layer ) ) != 0 )
			{
				return true;
			}
		}
		return false;
	}
}
