/*
 * Plays a particle burst when the race finishes, tinted with the winning vehicle's bright colour.
 * Start subscribes to the race-complete event of the RaceManager found by tag, and OnDestroy
 * unsubscribes.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[AddComponentMenu("Graphics/Finish Particle System")]
public class FinishParticleSystem : MonoBehaviour
{
	#region Monohavior functions
	private void Awake()
	{
		// Caches the sibling ParticleSystem that RequireComponent guarantees.
		m_particleSystem = particleSystem;
	}

	private void Start()
	{
		m_raceManager = GameObjectUtils.FindComponentWithTag<RaceManager>("RaceControl");
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceCompleteEvent += OnRaceComplete;
		}
	}

	private void OnDestroy()
	{
		if (m_raceManager != null)
		{
			m_raceManager.OnRaceCompleteEvent -= OnRaceComplete;
		}
	}
	#endregion

	#region Private methods
	private void OnRaceComplete(object _sender, EventArgs _args)
	{
		if (m_raceManager == null)
		{
			return;
		}
		// Only position (free-run) and heads-up races burst in the colour of the race leader.
		if (m_raceManager.CurrentRace.m_objective == RaceEvent.ObjectiveType.RacePosition || m_raceManager.CurrentRace.m_objective == RaceEvent.ObjectiveType.HeadsUp)
		{
			for (int i = 0; i < m_raceManager.NumRacers; i++)
			{
				// Position 0 is the leader. The loop stops at the first racer found there, so at
				// most one burst plays per event.
				if(m_raceManager.GetVehicleRacePosition(i) == 0)
				{
					Vehicle winner = m_raceManager.GetVehicle(i);
					m_particleSystem.startColor = winner.BrightColour;
					m_particleSystem.Play();
					break;
				}
			}
		}
	}
	#endregion

	#region Private member data
	private ParticleSystem	m_particleSystem;
	private RaceManager		m_raceManager;
	#endregion
}
