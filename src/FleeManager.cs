/*
 * Runs an elimination race in which vehicles drop out by dying rather than by finishing. When the
 * race manager fires its launch event, OnRaceStart resets the counters, marks every vehicle as
 * alive and subscribes to each vehicle's death event. Each death records the vehicle's place in
 * the death order and may end the race, either when no humans remain or when the survivor count
 * hits the objective's limit. RaceComplete then ranks the vehicles through VehicleOrder and hands
 * the standings to the race manager.
 */
using System;
using UnityEngine;

[AddComponentMenu("Gameplay/Flee/Manager")]
public class FleeManager : MonoBehaviour
{
	//===========================================================================
	// Private Members
	//===========================================================================
	private RaceManager 	m_raceManager;
	/// <summary>
	/// For each vehicle index, the order in which it died (0 for the first death), or -1 while it
	/// is still alive.
	/// </summary>
	private int[] 			m_deathOrder;
	private int 			m_numVehiclesLeft;
	private int 			m_numHumansLeft;
	private int 			m_numDead;
	
	//===========================================================================
	// Public Members
	//===========================================================================
	public bool m_displayTimer;
	
	//===========================================================================
	// Unity Interface
	//===========================================================================
	void Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent += OnRaceStart;
			m_raceManager.EnableTimer = m_displayTimer;
		}
	}
	
	void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent -= OnRaceStart;
		}
	}
	
	//===========================================================================
	// Private Implementation
	//===========================================================================
	private void OnRaceStart(object _sender, EventArgs _args)
	{
		m_numVehiclesLeft = m_raceManager.NumRacers;
		m_numHumansLeft = m_raceManager.NumHumans;
		m_deathOrder = new int[m_raceManager.NumRacers];
		m_numDead = 0;
		
		for (int i = 0; i < m_raceManager.NumRacers; ++i)
		{
			Vehicle vehicle = m_raceManager.GetVehicle(i);
			vehicle.OnDeathEvent += OnVehicleDeath;
			
			// -1 marks the vehicle as alive; VehicleOrder depends on this.
			m_deathOrder[i] = -1;
		}
		
		BroadcastMessage("FleeManager_Go");
	}

	private void OnVehicleDeath(GameObject _vehicleGO)
	{
		m_numVehiclesLeft -= 1;
		
		int vehicleIndex = m_raceManager.GetVehicleIndex(_vehicleGO);
		m_raceManager.SetVehicleFinishedNow(vehicleIndex, true);
		m_deathOrder[vehicleIndex] = m_numDead++;
		bool raceComplete = false;
		
		// Indices below NumHumans are treated as human players.
		if (vehicleIndex < m_raceManager.NumHumans)
		{
			m_numHumansLeft--;
			if (m_numHumansLeft == 0)
			{
				RaceComplete();	
				raceComplete = true;
			}
		}
		
		// In a last-standing race, the lone survivor ends the race and every vehicle's handbrake
		// is set; otherwise the race runs until every vehicle is dead.
		if (m_raceManager.CurrentRace.m_objective == RaceEvent.ObjectiveType.LastStanding)
		{
			if (m_numVehiclesLeft == 1)
			{
				BroadcastMessage("FleeManager_StopPursuit");
				// raceComplete stops RaceComplete from running twice when the last human's death
				// also ends the race.
				if (!raceComplete)
				{
					RaceComplete();
				}
				
				for (int i = 0; i < m_raceManager.NumRacers; ++i)
				{
					PhysicsVehicle racer = m_raceManager.GetVehicle(i) as PhysicsVehicle;
					if (racer != null)
					{
						racer.HandbrakeOn = true;
					}
				}
			}
		}
		else
		{
			if (m_numVehiclesLeft == 0)
			{
				if (!raceComplete)
				{
					RaceComplete();
				}
				BroadcastMessage("FleeManager_Cruise");
			}
		}
	}
	
	private void RaceComplete()
	{
		//invert the positions
		int[] order = new int[m_raceManager.NumRacers];
		for (int i = 0; i < m_raceManager.NumRacers; ++i)
		{
			order[i] = i;
		}
		Array.Sort(order, VehicleOrder);
		
		int[] invertedOrder = new int[m_raceManager.NumRacers];
		for (int i = 0; i < m_raceManager.NumRacers; ++i)
		{
			// order[i] is the vehicle at rank i, and this step turns it into a rank for each
			// vehicle; for example, order {2,0,1} gives invertedOrder {1,2,0}.
			invertedOrder[order[i]] = i;	
		}
		
		m_raceManager.RaceCompleteWithCustomOrder(invertedOrder);
	}
	
	/// <summary>
	/// Ranks living vehicles ahead of dead ones. Living vehicles are ordered by current race
	/// position, and dead ones by latest death first, so the last to die places highest among them.
	/// </summary>
	private int VehicleOrder(int _lhsIndex, int _rhsIndex)
	{
		if (_lhsIndex == _rhsIndex)
		{
			return 0;	
		}
		else
		{
			bool lhsIsDead = m_deathOrder[_lhsIndex] >= 0;
			bool rhsIsDead = m_deathOrder[_rhsIndex] >= 0;
			
			if (lhsIsDead != rhsIsDead)
			{
				return lhsIsDead ? 1 : -1;	
			}
			else if (lhsIsDead)	//both dead
			{
				int lhsDeathOrder = m_deathOrder[_lhsIndex];
				int rhsDeathOrder = m_deathOrder[_rhsIndex];
		
				return lhsDeathOrder < rhsDeathOrder ? 1 : -1;
			}
			else
			{
				int lhsPosition = m_raceManager.GetVehicleRacePosition(_lhsIndex);
				int rhsPosition = m_raceManager.GetVehicleRacePosition(_rhsIndex);
		
				return lhsPosition < rhsPosition ? -1 : 1;
			}
		}
	}
	
	private void OnCollected()
	{
		BroadcastMessage("OnRespite", SendMessageOptions.RequireReceiver);	
	}
}
