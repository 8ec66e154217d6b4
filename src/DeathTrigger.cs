/*
 * Kills any vehicle whose collider enters this trigger and, if the kill succeeds, notifies this
 * object's other scripts.
 */
using UnityEngine;

[AddComponentMenu("Gameplay/Death Trigger")]
public class DeathTrigger : MonoBehaviour
{
	private void OnTriggerEnter(Collider _collider)
	{
		PhysicsVehicle vehicle = _collider.transform.root.GetComponent<PhysicsVehicle>();
		if (vehicle != null)
		{
			if (vehicle.Kill())
			{
				SendMessage("OnKilledVehicle", vehicle, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
