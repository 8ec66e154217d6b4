using UnityEngine;

[AddComponentMenu("GUI/UI Camera")]
[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	/// <summary>
	/// Adds screen capture when image effects are supported and, with several cameras, adjusts
	/// clearing and tagging so this camera does not disrupt others.
	/// </summary>
	void Start()
	{
		// Screen space
		if (SystemInfo.supportsImageEffects)
		{
			// Add the screen space script to the camera
			gameObject.AddComponent<ScreenCapture>();
		}
		
		if (Camera.allCameras.Length > 1)
		{
			GameObject[] cameras = GameObject.FindGameObjectsWithTag("MainCamera");
			
			if (cameras != null)
			{
				int numScreenCameras = 0;
				for (int i = 0; i < cameras.Length; ++i)
				{
					// Counts tagged cameras drawing straight to the screen.
					if (cameras[i].camera.targetTexture == null)
					{
						++numScreenCameras;		
					}
				}
				
				//disable clearing if multiple cameras on same layer
				if (numScreenCameras > 1)
				{
					// Clearing here would wipe what the other on-screen camera has already drawn.
					camera.clearFlags = CameraClearFlags.Nothing;
				}
				
				//remove tag from this camera so it doesnt interfere with other managers
				if (cameras.Length > 1)
				{
					gameObject.tag = "Untagged";	
				}
			}
		}
	}
}
