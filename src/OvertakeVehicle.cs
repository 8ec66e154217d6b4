using System;
using UnityEngine;

[AddComponentMenu("Gameplay/Overtake/Vehicle")]
[RequireComponent(typeof(Vehicle))]
public class OvertakeVehicle : MonoBehaviour
{
	/// <summary>
	/// _playerIndex indexes VehicleFactory.c_visualsPrefabPaths, so it must be inside that array.
	/// </summary>
	public void Init(int _playerIndex)
	{
		//Get a reference to the PhysicsVehicle
		m_vehicle = GetComponent<PhysicsVehicle>();

		//Set up the visuals.
		GameObject visualsPrefab = (GameObject)Resources.Load(VehicleFactory.c_visualsPrefabPaths[_playerIndex]);
		GameObject visuals = (GameObject)Instantiate(visualsPrefab); 
		
		// The visuals are attached at the vehicle's origin with no local rotation.
		visuals.transform.parent = m_vehicle.transform;
		visuals.transform.localPosition = Vector3.zero;
		visuals.transform.localRotation = Quaternion.identity;
		
		m_vehicle.SetVisualsGO(visuals);
		m_vehicle.PlayerIndex = _playerIndex;
		
		//Disable so that the race manager ignores this vehicle.
		m_vehicle.NonCompetitive = true;
		// Handbrake holds the car until OvertakeManager_Go launches it.
		m_vehicle.HandbrakeOn = true;
	}
	
	void OnDestroy()
	{
		m_vehicle = null;
	}

	/// <summary>
	/// Receives the BroadcastMessage from OvertakeManager.OnRaceStart.
	/// </summary>
	public void OvertakeManager_Go()
	{
		//Make the vehicle work out its acceleration profile.
		m_vehicle.RaceEvent_Launch();
	}

	private PhysicsVehicle m_vehicle;
};
