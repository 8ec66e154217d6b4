/*
 * Holds one serialisable bonus goal for a race: a kind, a single numeric threshold and an optional
 * need to finish first. HasPassed checks a RaceStats result by running the kind-specific test and
 * then the win test, and both must hold. GetDescription builds the player-facing text from a
 * localised string keyed on the kind's name, fills in the threshold and appends a win clause when
 * a win is required.
 */
using System;
using UnityEngine;

[Serializable]
public class BonusObjective
{
	//===========================================================================
	// Public Types
	//===========================================================================
	public enum Type
	{
		None,
		SingleLapTime,
		TotalRaceTime,
		UseNumBoostsLEq,
		UseNumBoostsGEq,
		MaxSpeed,
		NumGrapplesFiredLEq,
		NumVehicleCollisionsLEq,
		NumLapsLess,
		NumLapsLEq,
		NumLapsGEq,
		
		TutorialPerfectTraining,
		TutorialPerfectPractice,
	}
	
	//===========================================================================
	// Public Members
	//===========================================================================
	public Type m_type;
	/// <summary>
	/// Threshold for every kind; count-based kinds read it through IntData1, and time and speed
	/// kinds read it through FloatData1.
	/// </summary>
	public float m_data1;
	public bool m_mustWin;
	
	//===========================================================================
	// Private Information
	//===========================================================================
	private int IntData1 {get{return (int)m_data1;}}
	private float FloatData1 {get{return m_data1;}}
	
	//===========================================================================
	// Public Interface
	//===========================================================================
	public bool HasPassed(RaceStats _stats)
	{
		// A goal passes only if its own test holds and, when m_mustWin is set, the racer also
		// finished in first place.
		return HasPassedImpl(_stats) && WinCondition(_stats);
	}
	
	private bool HasPassedImpl(RaceStats _stats)
	{
		switch (m_type)
		{
			case Type.None:
			case Type.TutorialPerfectTraining:
			case Type.TutorialPerfectPractice:
				// These kinds never pass through this check.
				return false;
			
			case Type.SingleLapTime:
				return _stats.m_bestLapTime <= FloatData1;
			
			case Type.TotalRaceTime:
				// Requires the race to be finished, so a fast but unfinished race does not count.
				return _stats.m_numLapsRemaining == 0 && _stats.m_raceTime <= FloatData1;
			
			case Type.UseNumBoostsLEq:
				return _stats.m_stats.NumBoostsHit <= IntData1;

			case Type.UseNumBoostsGEq:
				return _stats.m_stats.NumBoostsHit >= IntData1;
				
			case Type.NumGrapplesFiredLEq:
				return _stats.m_stats.NumGrapplesFired <= IntData1;
				
			case Type.NumVehicleCollisionsLEq:
				return _stats.m_stats.NumVehicleCollisions <= IntData1;
			
			case Type.MaxSpeed:
				return _stats.m_stats.MaxSpeed >= FloatData1;
				
			case Type.NumLapsLess:
				return _stats.m_numLapsCompleted < IntData1;
				
			case Type.NumLapsLEq:
				return _stats.m_numLapsCompleted <= IntData1;
				
			case Type.NumLapsGEq:
				return _stats.m_numLapsCompleted >= IntData1;
		}
		
		Debug.LogError("Unrecognised type: " + m_type.ToString());
		return false;
	}
	
	public string GetDescription()
	{
		// The key is built from the enum member's name, so SingleLapTime looks up
		// ID_ObjectiveSingleLapTime and renaming a member changes which string is fetched.
		string id = "ID_Objective" + m_type.ToString();
		string text = Localisation.Strings.GetString(id);

		switch (m_type)
		{
			case Type.SingleLapTime:
			case Type.TotalRaceTime:
			case Type.MaxSpeed:
				text = string.Format(text, FloatData1);
				break;
				
			case Type.UseNumBoostsLEq:
			case Type.UseNumBoostsGEq:
			case Type.NumGrapplesFiredLEq:
			case Type.NumVehicleCollisionsLEq:
			case Type.NumLapsLess:
			case Type.NumLapsLEq:
			case Type.NumLapsGEq:
				text = string.Format(text, IntData1);
				break;
		}
		
		if (m_mustWin)
		{
			string winText = Localisation.Strings.GetString("ID_ObjectiveAndWin");
			text += winText;
		}
		
		return text;
	}
	
	//===========================================================================
	// Private Implementation
	//===========================================================================
	private bool WinCondition(RaceStats _stats)
	{
		return m_mustWin == false || _stats.m_finishPosition == 1;	
	}
}
