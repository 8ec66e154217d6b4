/*
 * Shows a four-slot standings bar chart for a turn-based tournament. Start takes the current match
 * data from the race control's TurnBasedMatchManager, subscribes to its updates and passes the
 * data to SetTour, and each update repeats this. Refresh totals the points for each player across
 * the leading run of completed races and sizes each bar by its points relative to the leader. It
 * then fills in the names and starts one animation coroutine for each occupied slot to grow that
 * bar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrackLeaderboard : MonoBehaviour
{
	//===========================================================================
	// Private Types
	//===========================================================================
	private struct VehicleData
	{
		/// <summary>
		/// Bar range in slider units; Refresh always sets m_start to 0.
		/// </summary>
		public float 		m_start;
		public float 		m_end;
		public ITBPlayer	m_player;
		public int			m_points;
	}
	
	//===========================================================================
	// Private Members
	//===========================================================================
	private TurnBasedMatchManager	m_turnBasedMatchManager;
	private ITBTournament 			m_tournament;
	
	private VehicleData[] 			m_vehicleData;
	
	//===========================================================================
	// Public Members
	//===========================================================================
	public RaceCampaign 			m_campaign;
	public UISlider[]				m_sliders;
	public SpriteText[]				m_playerNames;
	
	//===========================================================================
	// Unity Interface
	//===========================================================================
	void Start()
	{
		ITBTournament tour = null;
		
		GameObject raceControlGO = GameObject.FindGameObjectWithTag("RaceControl");
		if (raceControlGO != null)
		{
			m_turnBasedMatchManager = raceControlGO.GetComponent<TurnBasedMatchManager>();
			if (m_turnBasedMatchManager != null)
			{
				tour = m_turnBasedMatchManager.CurrentMatchData;
				m_turnBasedMatchManager.OnMatchDataUpdatedEvent += OnMatchDataUpdated;
			}
		}
		
		SetTour(tour);
	}
	
	void OnDestroy()
	{
		if (m_turnBasedMatchManager != null)
		{
			m_turnBasedMatchManager.OnMatchDataUpdatedEvent -= OnMatchDataUpdated;
		}
	}
	
	//===========================================================================
	// Public Interface
	//===========================================================================
	public void SetTour(ITBTournament _tour)
	{
		m_tournament = _tour;
		
		Refresh();
	}
	
	private void Refresh()
	{
		// Stops any running bar animations so they cannot keep writing to sliders that are about
		// to be reset.
		StopAllCoroutines();
		DestroyVehicles();
		
		if (m_tournament == null)
		{
			return;
		}
		
		int totalRaces = m_tournament.NumRaces;
		// Slots are indexed by the player's ColourIndex, which must lie in 0 to 3; m_sliders and
		// m_playerNames also need at least four entries.
		m_vehicleData = new VehicleData[4];
		
		//generate points
		int numTourRacesCompleted = 0;
		int maxPoints = 0;
		for (int i = 0; i < totalRaces; ++i)
		{
			ITBRace race = m_tournament.GetRace(i);
			if (race.RaceState == TurnBasedRaceState.Completed || race.RaceState == TurnBasedRaceState.CompleteWithGhost)
			{
				numTourRacesCompleted++;
				for (int j = 0; j < race.NumRaceResults; ++j)
				{
					ITBPlayerResults playerResults = race.GetRaceResults(j);
					ITBPlayer player = playerResults.Player;
					int index = player.ColourIndex;
					m_vehicleData[index].m_player = player;
					m_vehicleData[index].m_points += RaceCampaign.GetPointsForPosition(playerResults.Position);
					
					maxPoints = Mathf.Max(maxPoints, m_vehicleData[index].m_points);
				}
			}
			else
			{
				// Counting stops at the first race that is not complete, so any completed races
				// after it are ignored.
				break;
			}
		}
		
		int numPlayers = 0;
		foreach (VehicleData data in m_vehicleData)
		{
			if (data.m_player != null)
			{
				++numPlayers;
			}
		}
		
		float trackWidth = 1.0f;
		
		float tourRaceFraction = trackWidth / totalRaces;
		float tourRaceWidth = tourRaceFraction * numTourRacesCompleted;
		for (int i = 0; i < 4; ++i)
		{
			string text = string.Empty;
			
			if (m_vehicleData[i].m_player != null)
			{
				float slideDistance = 0.0f;
				// With no points yet, every bar stays at zero, which also avoids dividing by zero.
				if (maxPoints > 0)
				{
					// The leader's bar covers the completed share of the track, and other bars
					// scale by points. For example, 5 races with 2 completed gives 0.4, so a
					// player on 30 points against a leader on 50 gets 0.24.
					slideDistance = tourRaceWidth * (m_vehicleData[i].m_points / (float)maxPoints);
				}
				
				float start = 0.0f;
				float end = start + slideDistance;
				m_vehicleData[i].m_start = start;
				m_vehicleData[i].m_end = end;
				
				text = m_vehicleData[i].m_player.Name;
			}
			
			m_playerNames[i].Text = text;
			// Bars are reset to empty here and then grow to their standings in Animate.
			m_sliders[i].Value = 0.0f;
		}
		
		Animate();
	}
	
	public void Animate()
	{
		if (m_vehicleData != null)
		{
			StopAllCoroutines();
			
			for (int i = 0; i < 4; ++i)
			{
				if (m_vehicleData[i].m_player != null)
				{
					// The struct is passed by value, so each coroutine keeps its own copy of the
					// bar range.
					StartCoroutine(PlayAnimation(m_vehicleData[i], m_sliders[i], 0.5f));
				}
			}
		}
	}
	
	private IEnumerator PlayAnimation(VehicleData _data, UISlider _slider, float _speed)
	{
		yield return YieldCache.WaitForOneSecond;
		
		float totalDistance = _data.m_end - _data.m_start;
		// Bars shorter than 0.001 are left at zero and not animated.
		if (totalDistance > 0.001f)
		{
			float distance = 0.0f;
			while (distance < totalDistance)
			{
				yield return null;
				// The bar grows at _speed slider units per second, so 0.24 takes about 0.48 s at
				// 0.5; the last step can overshoot, and the assignment after the loop corrects it.
				distance += _speed * Time.deltaTime;
				_slider.Value = distance;
			}
			_slider.Value = _data.m_end;
		}
	}
	
	//===========================================================================
	// Private Implementation
	//===========================================================================
	private void OnMatchDataUpdated()
	{
		if (m_turnBasedMatchManager != null)
		{
			ITBTournament tour = m_turnBasedMatchManager.CurrentMatchData;
			SetTour(tour);
		}
		else
		{
			Refresh();
		}
	}
	
	private void DestroyVehicles()
	{
		m_vehicleData = null;
	}
}
