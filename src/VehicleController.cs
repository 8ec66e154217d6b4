using UnityEngine;
using System;

/// <summary>
/// The human's input: a touch held in the player's touch region presses the car's one button
/// (grapple) and lifting it releases it.
/// </summary>
public class VehicleController : MonoBehaviour
{
	// The input button that the network client names; touches drive the car here
	public string buttonName;

	public event EventHandler OnButtonDownEvent;
	public event EventHandler OnButtonUpEvent;

	PhysicsVehicle m_vehicle;
	TouchRegion m_touchRegion;

	void Awake()
	{
		m_vehicle = GetComponent<PhysicsVehicle>();
	}

	// The whole screen unless the factory gives the player a region
	public TouchRegion TouchRegion
	{
		set { m_touchRegion = value; }
	}

	void Update()
	{
		if (m_touchRegion == null)
		{
			m_touchRegion = new TouchRegion(new Rect(0.0f, 0.0f, 1.0f, 1.0f));
		}
		m_touchRegion.Update();

		if (m_touchRegion.GetTouchDown())
		{
			m_vehicle.ButtonDown();
			if (OnButtonDownEvent != null)
			{
				OnButtonDownEvent(this, EventArgs.Empty);
			}
		}
		else if (m_touchRegion.GetTouchUp())
		{
			m_vehicle.ButtonUp();
			if (OnButtonUpEvent != null)
			{
				OnButtonUpEvent(this, EventArgs.Empty);
			}
		}
	}
}
