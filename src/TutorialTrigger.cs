using UnityEngine;

/// <summary>
/// A zone of the grapple tutorial: when the player's own car enters it, it tells the RaceTutorial
/// above it (TutorialEvent_EnterTrigger).
/// </summary>
public class TutorialTrigger : MonoBehaviour
{
	public enum GrappleZone
	{
		StartBegin,
		StartEnd,
		FinishBegin,
		FinishEnd
	}

	// Which of the tutorial's two corners: 0 or 1
	public int m_triggerID;
	public GrappleZone m_zone;

	void OnTriggerEnter(Collider _collider)
	{
		PhysicsVehicle vehicle = _collider.transform.root.GetComponent<PhysicsVehicle>();
		if (vehicle != null && vehicle.IsLocalHuman)
		{
			SendMessageUpwards("TutorialEvent_EnterTrigger", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
