using System;
using UnityEngine;

//------------------------------------------------------------------------------
//	Handles the RaceAbort event and passes it onto pickup objects.
//	Also Handles the PickupCollected events and tells the RaceManager that
//	the race is complete.
//------------------------------------------------------------------------------
[AddComponentMenu("Gameplay/Pickups/Manager")]
public class PickupManager : MonoBehaviour
{
	/// <summary>
	/// Popups are reused in a ring, so at most four can be on screen at once.
	/// </summary>
	private const int c_maxNumPopups = 4;

	void Awake()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		
		//Subscribe to race events.
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceStartCountdownEvent	+= OnStart;
			m_raceManager.OnRaceLaunchEvent 		+= OnLaunch;
			m_raceManager.OnUpdateRaceStats			+= OnUpdateRaceStats;
		}

		// Makes sure collection particles exist on the same object that receives OnCollected.
		if(GetComponent<PickupCollected>() == null)
			gameObject.AddComponent<PickupCollected>();
	}

	void Start()
	{
		if (m_raceManager != null)
		{
			//Set the timer display mode.
			m_raceTimer = m_raceManager.Timer;
			
			if (m_raceTimer != null)
			{
				m_raceTimer.enabled = true;
				m_raceTimer.CountDown = true;
			}
		}

		//Cache strings for execution-time speed gains.
		m_finalCogText = Localisation.Strings.GetString("ID_Popup_FinalCog");
		m_finishedText = Localisation.Strings.GetString("ID_Popup_Finished");

		//Create the popups.
		m_pickupPopups = new PositionPopup[c_maxNumPopups];
		for (int i = 0 ; i != m_pickupPopups.Length ; i ++)
		{
			UnityEngine.Object popupPrefab = Resources.Load("Prefabs/Popups/PickupPopup");
			GameObject textGO = (GameObject)Instantiate(popupPrefab);
			
			PositionPopup popup = textGO.GetComponent<PositionPopup>();
			m_pickupPopups[i] = popup;
		}
	}
	
	void OnStart(object _sender, EventArgs _args)
	{
		//Get a reference to the player and their colour.
		m_vehicle = m_raceManager.GetVehicle(0);
		
		//Get the number of active pickups available.
		Pickup[] pickups = GetComponentsInChildren<Pickup>();
		// Only pickups that are children at countdown count toward the total.
		m_numActivePickups = ((pickups != null) ? pickups.Length : 0);
		m_totalPickups = m_numActivePickups;

		//Set up the popup colours and targets.
		for (int i = 0 ; i != m_pickupPopups.Length ; i ++)
		{
			m_pickupPopups[i].Colour = m_vehicle.Colour;
			m_pickupPopups[i].Target = m_vehicle.transform;
		}

		//Configure timer.
		RaceEvent raceEvent = m_raceManager.CurrentRace;

		m_maxRaceDuration = raceEvent.m_maxDuration;
		// Scaling starts at half the duration. For example, a 60 s race starts scaling when the
		// countdown reaches 30.
		m_timeToStartScaling = m_maxRaceDuration - (m_maxRaceDuration * 0.5f);
			
		if (m_raceTimer != null)
		{
			m_raceTimer.SetStartTime(m_maxRaceDuration);
			// The timer counts down from m_maxRaceDuration.
			m_raceTimer.Reset();
		}

		m_currentScale = 1f;
	}

	void OnLaunch(object _sender, EventArgs _args)
	{
		m_raceActive = true;
	}

	private void OnUpdateRaceStats(RaceStats _raceStats)
	{
		//Inject our race time, counting down.
		_raceStats.m_raceTime = m_timeToComplete;
	}
	
	void FixedUpdate()
	{
		if (m_raceActive && m_raceTimer != null)
		{
			if (m_raceTimer.GetCurrentTime() <= m_timeToStartScaling)
			{
				// The scale grows linearly from 1 to 1.5 as the timer goes from
				// m_timeToStartScaling to 0. With 30 s as the start point, 15 s left gives 1.25.
				m_currentScale = 1f + 0.5f * Mathf.Min(1f, ((m_timeToStartScaling - m_raceTimer.GetCurrentTime()) / m_timeToStartScaling));
				
				//Update pickup visuals scale.
				Vector3 scale = new Vector3(m_currentScale, m_currentScale, m_currentScale);
				BroadcastMessage("SetScale", scale);
			}
			
			// When time runs out the race still completes, with a recorded time of 0.
			if (m_raceManager != null && m_raceTimer.GetCurrentTime() <= 0.0f)
			{
				//Headless chickens shouldn't feel cheated.
				m_raceManager.RaceComplete();
				m_raceActive = false;
				m_timeToComplete = 0f;
			}
		}
	}
	
	void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceStartCountdownEvent -= OnStart;
			m_raceManager.OnRaceLaunchEvent -= OnLaunch;
			m_raceManager.OnUpdateRaceStats -= OnUpdateRaceStats;
		}

		if (m_pickupPopups != null)
		{
			for (int i = 0 ; i != m_pickupPopups.Length ; i ++)
			{
				if (m_pickupPopups[i])
				{
					Destroy(m_pickupPopups[i].gameObject);
				}
			}
		}
	}
	
	//Pickups have been collected by the player.
	//"Slow down and take the cash" says the announcer.
	void OnCollected(Pickup _pickup)
	{
		if (m_raceActive && m_raceManager != null)
		{
			//Reduce the number of active pickups.
			m_numActivePickups--;

			//Format the text to show the right number of pickups collected.
			string text;
			// Shows "collected/total" until one is left, then the final-pickup text, then the
			// finished text. For example, with 10 total and 7 left it shows "3/10 ".
			if (m_numActivePickups > 1)
			{
				text = String.Format("{0}/{1} ", m_totalPickups - m_numActivePickups, m_totalPickups);
			}
			else if (m_numActivePickups == 1)
			{
				text = m_finalCogText;
			}
			else
			{
				text = m_finishedText;
			}

			PositionPopup popup = m_pickupPopups[m_nextPopup];

			// Round-robin index into m_pickupPopups.
			if (++m_nextPopup == m_pickupPopups.Length)
			{
				m_nextPopup = 0;
			}

			//Popup the formatted string
			popup.Popup(text);

			if (m_numActivePickups == 0)
			{
				//Store the race time for display.
				m_timeToComplete = m_maxRaceDuration - m_raceManager.GetVehicleTimeSinceStart(0);
				
		        //Success.
		        m_raceManager.RaceComplete();
				m_raceActive = false;

				_pickup.SendMessage("PlayCollectedFinal");
			}
			else
			{
				_pickup.SendMessage("PlayCollected");
			}
		}
	}

	private RaceManager      m_raceManager;
	private RaceTimer		 m_raceTimer;
	private bool			 m_raceActive = false;
	private Vehicle			 m_vehicle;
	private PositionPopup[]  m_pickupPopups;
	private int              m_nextPopup;
	private float			 m_maxRaceDuration;
	private float			 m_timeToStartScaling;
	private float            m_timeToComplete;
	private float            m_currentScale;
	private string           m_finalCogText;
	private string           m_finishedText;
	private int              m_numActivePickups;
	private int				 m_totalPickups;
};
