using UnityEngine;

/// <summary>
/// Counts what a human's car did in the race for the bonus objectives: boosts taken, grapples
/// caught, collisions with other cars and its top speed.
/// </summary>
public class VehicleStats : MonoBehaviour
{
	Vehicle m_vehicle;

	public int NumBoostsHit { get; private set; }
	public int NumGrapplesFired { get; private set; }
	public int NumVehicleCollisions { get; private set; }
	public float MaxSpeed { get; private set; }

	void Awake()
	{
		m_vehicle = GetComponent<Vehicle>();
		m_vehicle.OnBoostEvent += OnBoost;
		m_vehicle.OnGrappleEvent += OnGrapple;
	}

	void OnDestroy()
	{
		m_vehicle.OnBoostEvent -= OnBoost;
		m_vehicle.OnGrappleEvent -= OnGrapple;
	}

	void FixedUpdate()
	{
		MaxSpeed = Mathf.Max(MaxSpeed, m_vehicle.Velocity.magnitude);
	}

	void OnCollisionEnter(Collision _collision)
	{
		if (_collision.transform.GetComponent<Vehicle>() != null)
		{
			++NumVehicleCollisions;
		}
	}

	void OnBoost()
	{
		++NumBoostsHit;
	}

	void OnGrapple(GrapplePoint _grapplePoint)
	{
		++NumGrapplesFired;
	}
}
