using UnityEngine;

public class PlayableArea : MonoBehaviour
{
	public float m_cameraRotation = 0.0f; // -180 to 180. This is the 'local' rotation, hence where the Vechicles / TrackManager live and all the interactions happen. 

	public float m_1pCameraTilt = 10.0f; // in degrees, rotate up or down the pitch of the camera for a 1-player race.
	public float m_lookAheadScale = 1.0f; // scale factor for 1P race.

	private void Awake()
	{
		// Keeps only the yaw, so the area is never pitched or rolled whatever the scene set.
		transform.rotation = Quaternion.Euler(0.0f, transform.rotation.eulerAngles.y, 0.0f);
	}
}
