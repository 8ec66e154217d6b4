using UnityEngine;

/// <summary>
/// Makes the cars: a driven car from the prefab "Prefabs/Vehicles/<type>" (else "Default"), a
/// ghost from "Prefabs/Vehicles/Ghost", each with the visuals of its colour, and gives them their
/// controllers and recorder.
/// </summary>
public static class VehicleFactory
{
	public enum Type
	{
		Default,
		// The type named in Settings.VehicleType
		Custom
	}

	const string c_vehiclePrefabPath = "Prefabs/Vehicles/";
	const string c_ghostPrefabName = "Ghost";

	// Indexed by colour
	public static readonly string[] c_visualsPrefabPaths = { "Prefabs/VehicleVisualsA",
	                                                         "Prefabs/VehicleVisualsB",
	                                                         "Prefabs/VehicleVisualsC",
	                                                         "Prefabs/VehicleVisualsD" };

	public static Vehicle Create(Type _type, int _playerIndex, int _colourIndex, Vector3 _position, Quaternion _rotation)
	{
		return Create((_type == Type.Custom) ? Settings.VehicleType : _type.ToString(), _playerIndex, _colourIndex, _position, _rotation);
	}

	public static Vehicle Create(string _vehicleType, int _playerIndex, int _colourIndex, Vector3 _position, Quaternion _rotation)
	{
		GameObject prefab = Resources.Load(c_vehiclePrefabPath + _vehicleType) as GameObject;
		if (prefab == null)
		{
			prefab = Resources.Load(c_vehiclePrefabPath + Type.Default) as GameObject;
		}
		PhysicsVehicle vehicle = Instantiate(prefab, _position, _rotation).GetComponent<PhysicsVehicle>();
		vehicle.PlayerIndex = _playerIndex;
		vehicle.ColourIndex = _colourIndex;

		GameObject visuals = AddVisuals(vehicle, _colourIndex);
		if (visuals != null)
		{
			vehicle.SetVisualsGO(visuals);
		}
		return vehicle;
	}

	// The ghost finds its visuals itself when it starts
	public static GhostVehicle CreateGhost(int _playerIndex, int _colourIndex, Vector3 _position, Quaternion _rotation)
	{
		GameObject prefab = Resources.Load(c_vehiclePrefabPath + c_ghostPrefabName) as GameObject;
		GhostVehicle ghost = Instantiate(prefab, _position, _rotation).GetComponent<GhostVehicle>();
		ghost.PlayerIndex = _playerIndex;
		ghost.ColourIndex = _colourIndex;
		AddVisuals(ghost, _colourIndex);
		return ghost;
	}

	public static void AddHumanController(Vehicle _vehicle, TouchRegion _touchRegion)
	{
		VehicleController controller = _vehicle.gameObject.AddComponent<VehicleController>();
		controller.TouchRegion = _touchRegion;

		// Soak tests let the AI drive the humans' cars: the car stays the human's, the touches
		// go unheard
		if (PersistentState.Get().m_aiControlHumans)
		{
			controller.enabled = false;
			AddAIController(_vehicle, AIDifficulty.Hard, true);
		}
	}

	public static void AddAIController(Vehicle _vehicle, AIDifficulty _difficulty, bool _noMistakes)
	{
		VehicleAIController controller = _vehicle.gameObject.AddComponent<VehicleAIController>();
		controller.m_difficulty = _difficulty;
		controller.m_noMistakes = _noMistakes;
	}

	public static void AddGhostController(Vehicle _vehicle)
	{
		_vehicle.gameObject.AddComponent<GhostPlayer>();
	}

	public static void AddGhostRecorder(Vehicle _vehicle)
	{
		_vehicle.gameObject.AddComponent<GhostRecorder>();
	}

	static GameObject Instantiate(GameObject _prefab, Vector3 _position, Quaternion _rotation)
	{
		return Object.Instantiate(_prefab, _position, _rotation) as GameObject;
	}

	// The colour's visuals at the car's origin; none if the colour has no prefab
	static GameObject AddVisuals(Vehicle _vehicle, int _colourIndex)
	{
		GameObject prefab = (_colourIndex >= 0 && _colourIndex < c_visualsPrefabPaths.Length) ? Resources.Load(c_visualsPrefabPaths[_colourIndex]) as GameObject : null;
		if (prefab == null)
		{
			return null;
		}
		GameObject visuals = Object.Instantiate(prefab) as GameObject;
		visuals.transform.parent = _vehicle.transform;
		visuals.transform.localPosition = Vector3.zero;
		visuals.transform.localRotation = Quaternion.identity;
		return visuals;
	}
}
