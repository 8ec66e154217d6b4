using UnityEngine;

/// \interface PowerBox
/// \brief In-game object which, when a Vehicle enters it, triggers a power box impulse on that Vehicle.
/// \ingroup Game
[RequireComponent(typeof(Collider))]
public class PowerBox : MonoBehaviour
{
	public float m_impulse = 2.0f; ///< Impulse passed to the Vehicle when it enters the PowerBox.
	public bool m_isDirectional = true; ///< Describes if the impulse is scaled by how closely the Vehicle's forward direction matches the PowerBox's forward direction.
	public bool m_dischargeAll = true; ///< Describes if the Vehicle should decharge all of their weapons upon collision.
	public AudioBank m_audioBank;

	AudioPlayer m_audioPlayer;
	Vector3 m_forward;

	/// \cond
	private void Awake()
	{
		m_audioPlayer = gameObject.AddComponent<AudioPlayer>();
		m_forward = transform.forward;
	}

	private void OnTriggerEnter(Collider collider)
	{
		// The root is searched so that a hit on any child collider of a vehicle still counts.
		PhysicsVehicle vehicle = collider.transform.root.GetComponent<PhysicsVehicle>();
		if (vehicle != null)
		{
			float impulse = m_impulse;
			if (m_isDirectional)
			{
				// Clamp01 keeps the impulse at or above zero. A vehicle entering sideways or
				// backwards gets none, and a 60 degree angle gives half.
				impulse *= Mathf.Clamp01(Vector3.Dot(vehicle.Forward, m_forward));
			}

			// The sound plays only when the vehicle accepts the trigger.
			if (vehicle.TriggerPowerBox(impulse, m_dischargeAll))
			{
				if (m_audioBank != null && vehicle.Visuals != null)
				{
					m_audioPlayer.PlayRandomClip(m_audioBank, vehicle.Visuals.VolumeScale);
				}
			}
		}
	}
	/// \endcond
}
