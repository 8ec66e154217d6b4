using System;
using System.Collections;
using UnityEngine;

[AddComponentMenu("Gameplay/Overtake/Manager")]
public class OvertakeManager : MonoBehaviour
{
	/// <summary>
	/// Runs before Start so the vehicles have their index and visuals before the race manager looks
	/// for vehicles.
	/// </summary>
	void Awake()
	{
		//Get the AI vehicles and set them up.
		OvertakeVehicle[] vehicles = GetComponentsInChildren<OvertakeVehicle>();
		// Colour index is child order plus one, so the children's order sets each AI car's visuals
		// and index.
		for (int v = 0 ; v < vehicles.Length ; v ++)
		{
			//First non-player vehicle is colour 1.
			vehicles[v].Init (v+1);
		}
	}
	
	void Start()
	{
		//Find the race manager to subscribe to events.
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");

		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent  += OnRaceStart;
			m_raceManager.OnRaceAbortedEvent += OnRaceAbort;
		}

		//Set up the points popup.
		UnityEngine.Object popupPrefab = Resources.Load("Prefabs/Popups/OvertakePopup");
		GameObject textGO = (GameObject)Instantiate(popupPrefab);
		
		m_pointsPopup = textGO.GetComponent<PositionPopup>();
	}
	
	void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceLaunchEvent  -= OnRaceStart;
			m_raceManager.OnRaceAbortedEvent -= OnRaceAbort;
		}
	}
	
	void OnRaceStart(object _sender, EventArgs _args)
	{
		//Notify the vehicles, then start tracking if they overtake.
		BroadcastMessage("OvertakeManager_Go");
		
		StartCoroutine(TrackOvertakes());
	}
	
	void OnRaceAbort(object _sender, EventArgs _args)
	{
		//Stop tracking.
		StopAllCoroutines();
	}
	
	/// <summary>
	/// Keeps the last three distinct relative positions of the player against one AI car, with
	/// repeated readings collapsed into one.
	/// </summary>
	class TrackingData
	{
		public enum RelativeDist {Unknown, Behind, Level, Past};

		private RelativeDist m_dist0 = RelativeDist.Unknown;
		private RelativeDist m_dist1 = RelativeDist.Unknown;
		private RelativeDist m_dist2 = RelativeDist.Unknown;
		
		/// <summary>
		/// Returns 1 only for the sequence Behind, Level, Past, and -1 for Past, Level, Behind.
		/// Going straight from Behind to Past, or through Unknown, counts for nothing.
		/// </summary>
		public int Update(RelativeDist _relDist)
		{
			//Has the relative position changed?
			if (_relDist != m_dist0)
			{
				//Update data.
				m_dist2 = m_dist1;
				m_dist1 = m_dist0;
				m_dist0 = _relDist;

				//Has the player overtaken?
				if (m_dist2 == RelativeDist.Behind &&
					m_dist1 == RelativeDist.Level  &&
					m_dist0 == RelativeDist.Past)
				{
					return 1;
				}
				//...or fallen back?
				else if (m_dist2 == RelativeDist.Past   &&
					     m_dist1 == RelativeDist.Level  &&
						 m_dist0 == RelativeDist.Behind)
				{
					return -1;
				}
			}
			
			//"No change".
			return 0;
		}
	};
	
	IEnumerator TrackOvertakes()
	{
		// Distances are as returned by TrackUtils.MinDistance. Above 15 is Behind, below -2 is
		// Past, and anything between is Level.
		const float c_behindThreshold = 15f;
		const float c_pastThreshold = -2f;
		
		//Get references for the player and each AI vehicle.
		Vehicle player = m_raceManager.GetVehicle(0);
		// This also picks up any Vehicle components lower in the hierarchy, not only those set up
		// in Awake.
		Vehicle[] overtakeVehicles = GetComponentsInChildren<Vehicle>();
		
		TrackingData[] trackingData = new TrackingData[overtakeVehicles.Length];
		for (int i = 0 ; i < trackingData.Length ; i ++)
		{
			trackingData[i] = new TrackingData();
		}

		int overtakesRequired = m_raceManager.CurrentRace.m_overtakesRequired;
		
		bool raceActive = true;

		//Monitor for overtakes during the race.
		while (raceActive)
		{
			// Yields first, so the first check happens one frame after launch.
			yield return null;

			//Get player location.
			TrackLocation playerLocation = player.Location;
			
			//Check each AI vehicle for an overtake.
			for (int i = 0 ; i < overtakeVehicles.Length ; i ++)
			{			
				//Get AI location.
				TrackLocation overtakeLocation = overtakeVehicles[i].Location;
				float minDistance = TrackUtils.MinDistance(playerLocation, overtakeLocation);

				//Get the relative position of the player and AI.
				TrackingData.RelativeDist currentDist = TrackingData.RelativeDist.Level;

				// A NaN distance becomes Unknown, which enters the history and breaks any sequence
				// in progress.
				if (float.IsNaN(minDistance))
				{
					currentDist = TrackingData.RelativeDist.Unknown;
				}
				else if (minDistance > c_behindThreshold)
				{
					currentDist = TrackingData.RelativeDist.Behind;
				}
				else if (minDistance < c_pastThreshold)
				{
					currentDist = TrackingData.RelativeDist.Past;
				}
				
				//Check for an overtake.
				int delta = trackingData[i].Update(currentDist);
				
				if (delta != 0)
				{
					//Update overtake count.
					overtakesRequired = Math.Max(0, overtakesRequired - delta);

					//Position popup text.
					string text = overtakesRequired == 0 ? "Finished!" : String.Format("{0} left!", overtakesRequired);
					
					//Position popup above player.
					m_pointsPopup.Target = player.transform;
					m_pointsPopup.Colour = player.Colour;
					
					//Show points popping up next to the player.
					m_pointsPopup.Popup(text);
					
					//Notify the race that it's completed.
					if (overtakesRequired == 0)
					{
						// Break stops checking the other cars this frame, and the loop flag ends
						// the coroutine.
						raceActive = false;
						m_raceManager.RaceComplete();
						break;
					}
				}
			}
		}
	}

	private RaceManager   m_raceManager;
	private PositionPopup m_pointsPopup;
};
