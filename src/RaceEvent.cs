/*
 * Describes one race event as a data asset: track layout, lap and racer counts, AI settings,
 * objective, target times and bonus objectives. The objective type drives several derived values:
 * which in-race GUI scene is named, how points are ranked, whether medals and results apply, and
 * how objective text is formatted. Fields marked NonSerialized (player masks, player data,
 * replays, run flags) are not saved with the asset and are filled in per run. The text methods
 * build localised strings, and GetHelpText combines the race type text, three objective lines and
 * the same hint text GetHintText returns.
 */
using UnityEngine;


public class RaceEvent : ScriptableObject
{
	public RaceLayout		m_layout = null;
	[HideInInspector]
	public string[]		m_extraScenes = null;

	public GameObject[] m_raceControlPrefabs = null;

	public int m_numLaps = 0;
	public int m_numRacers = 0;
	
	public AIDifficulty m_aiDifficulty;
	public RaceAISchedule m_aiSchedule;
	public bool m_allAIsTheSame = false;
	public bool m_noAIMistakes = false;

	/// <summary>
	/// Target times in seconds, one per objective index; GetObjectiveText reads the entry with the
	/// same index it uses for the medal prefix (0 gold, 1 silver, 2 bronze) when the objective is
	/// time based.
	/// </summary>
	public float[] m_times = null;
	public float m_maxDuration;

	public int m_overtakesRequired;

	public enum ObjectiveType
	{
		RacePosition,				// achieve finish position
		Pickups,					// achieve time to consume X pickups
		Tutorial,					// drive round track following instructions
		Overtake,					// achieve laptimes to overtake X cars
		TimeTrial,					// achieve total time for race
		Survival,					// achieve time to survive to end of race
		LastStanding,				// win a joint last position in multiplayer game
		HeadsUp,					// race against AI getting increasingly faster
	}

	public ObjectiveType m_objective = ObjectiveType.RacePosition;

	public BonusObjective[] m_bonusObjectives = null;

	public VehicleFactory.Type m_vehicleType; public VehicleFactory.Type VehicleType	{ get { return m_vehicleType; } }

	public bool m_hasTrackHint = false;

	[HideInInspector]
	public string m_hintStringID;

	public bool m_disableQuickStart = false;

	public bool m_forceReverseTrack = false;

	public bool m_enableEasyRewards = false;

	/// <summary>
	/// These runtime fields are left out of serialization, so they keep their initial values until
	/// set for a run.
	/// </summary>
	[System.NonSerialized]
	public int m_humanMask = 0;
	[System.NonSerialized]
	public int m_aiMask = 0;
	
	[System.NonSerialized]
	public PlayerData[] m_playerData = null;
	
	[System.NonSerialized]
	public int m_replaysRemaining = -1;
	
	public LeaderboardInfo m_leaderboard = null;
	
	[System.NonSerialized]
	public RunFlags m_runFlags;

	public RaceLayout.Variant m_variant = RaceLayout.Variant.Standard;

	public struct PlayerData
	{
		public string m_name;
		public int m_playerIndex;
		public byte[] m_ghostData;
	}

	public string DisplayName { get { return m_layout.DisplayName; } }

	public bool HasBonusObjectives { get { return m_bonusObjectives != null && m_bonusObjectives.Length > 0; } }

	/// <summary>
	/// Returns an empty string when no player data is set or the index is past the end of the
	/// array.
	/// </summary>
	public string GetPlayerName(int _index)
	{
		return m_playerData != null && _index < m_playerData.Length ? m_playerData[_index].m_name : string.Empty;
	}

	/// <summary>
	/// Each flag is a separate bit, so flags combine with |; for example RecordPlayerGhost |
	/// NoGrade gives 5, making both RecordPlayerGhost and NoGrade below true.
	/// </summary>
	[System.Flags]
	public enum RunFlags
	{
		RecordPlayerGhost = 1,
		SameStartPosition = 2,
		NoGrade = 4,
		NoHelp = 8,
		NoMidRaceRestart = 16,
		DontTrackTournamentPoints = 32,
		ReturnToMainMenuOnSuspend = 64,
	}

	public bool RecordPlayerGhost		{ get { return (0 != (m_runFlags & RunFlags.RecordPlayerGhost)); } }
	public bool SameStartPosition		{ get { return (0 != (m_runFlags & RunFlags.SameStartPosition)); } }
	public bool NoGrade					{ get { return (0 != (m_runFlags & RunFlags.NoGrade)); } }
	public bool NoHelp					{ get { return (0 != (m_runFlags & RunFlags.NoHelp)); } }
	public bool NoMidRaceRestart		{ get { return (0 != (m_runFlags & RunFlags.NoMidRaceRestart)); } }
	public bool DontTrackTournamentPoints			{ get { return (0 != (m_runFlags & RunFlags.DontTrackTournamentPoints)); } }
	public bool ReturnToMainMenuOnSuspend			{ get { return (0 != (m_runFlags & RunFlags.ReturnToMainMenuOnSuspend)); } }

	/// <summary>
	/// Tutorial gets its own GUI scene, the other time or count based objectives share the simple
	/// one, and position races plus any unlisted value fall through to the full GUI.
	/// </summary>
	public string GUIScene
	{
		get
		{
			switch(m_objective)
			{
			case ObjectiveType.Tutorial:
				return "InRaceGUI_Tutorial3";
			case ObjectiveType.Pickups:
			case ObjectiveType.Overtake:
			case ObjectiveType.TimeTrial:
			case ObjectiveType.Survival:
			case ObjectiveType.LastStanding:
				return "InRaceGUI_Simple";
			case ObjectiveType.RacePosition:
			case ObjectiveType.HeadsUp:
			default:
				return "InRaceGUI";
			}
		}
	}

	public enum PointsType
	{
		Position,		// lower is better
		BestLap,		// lower is better
		TotalTime,		// lower is better
		InvTotalTime,	// higher is better
		None,
	}

	/// <summary>
	/// Objectives without an explicit case fall into the default branch and are ranked by position.
	/// </summary>
	public PointsType AwardPointsType
	{
		get
		{
			switch(m_objective)
			{
			case ObjectiveType.RacePosition:
			case ObjectiveType.LastStanding:
			case ObjectiveType.HeadsUp:
			default:
				return PointsType.Position;
			case ObjectiveType.Overtake:
			case ObjectiveType.TimeTrial:
				return PointsType.TotalTime;
			case ObjectiveType.Tutorial:
				return PointsType.None;
			case ObjectiveType.Pickups:
			case ObjectiveType.Survival:
				return PointsType.InvTotalTime;
			}
		}
	}

	public bool AwardMedals
	{
		get
		{
			switch(m_objective)
			{
				case ObjectiveType.Tutorial:
					return false;
				default:
					return true;
			}
		}
	}

	public bool AwardResults
	{
		get
		{
			switch(m_objective)
			{
				case ObjectiveType.Tutorial:
					return false;
				default:
					return true;
			}
		}
	}

	/// <summary>
	/// LastStanding counts as inverse time here even though AwardPointsType ranks it by position.
	/// </summary>
	public bool InvTotalTime
	{
		get
		{
			switch(m_objective)
			{
				case ObjectiveType.Pickups:
				case ObjectiveType.Survival:
				case ObjectiveType.LastStanding:
					return true;
				default:
					return false;
			}
		}
	}

	public string GetObjectiveText(int _index)
	{
		return GetObjectiveText(_index, false);
	}

	/// <summary>
	/// Medal prefixes exist only for indexes 0 to 2; any other index gets no prefix.
	/// </summary>
	public string GetObjectiveText(int _index, bool _prefixMedal)
	{
		string medal = string.Empty;
		if (_prefixMedal)
		{
			switch (_index)
			{
				case 0:
					medal = Localisation.Strings.GetString("ID_MedalPrefixGold");
					break;
				case 1:
					medal = Localisation.Strings.GetString("ID_MedalPrefixSilver");
					break;
				case 2:
					medal = Localisation.Strings.GetString("ID_MedalPrefixBronze");
					break;
				default:
					break;
			}
		}

		switch(m_objective)
		{
		case ObjectiveType.RacePosition:
		case ObjectiveType.LastStanding:
 		case ObjectiveType.HeadsUp:
		default:
			{
				// Position targets build a key from the one-based place, so index 0 looks up
				// "ID_Position1".
				return medal + Localisation.Strings.GetString("ID_Position" + (_index+1));
			}
		case ObjectiveType.Pickups:
		case ObjectiveType.Tutorial:
		case ObjectiveType.Overtake:
		case ObjectiveType.TimeTrial:
		case ObjectiveType.Survival:
			{
				// For 83.456 seconds the TimeSpan holds 1 minute, 23 seconds and 456 milliseconds,
				// and dividing the milliseconds by 10 gives hundredths, so the text reads
				// "1:23.45" after any medal prefix.
				System.TimeSpan ts  = System.TimeSpan.FromSeconds(m_times[_index]);
				return string.Format("{0}{1:D0}:{2:D2}.{3:D2}", medal, ts.Minutes, ts.Seconds, ts.Milliseconds/10);
			}
		}
	}

	public string GetRaceTypeText()
	{
		// The key is "ID_Description" followed by the enum name, such as "ID_DescriptionOvertake";
		// the looked-up string is then used as a format pattern whose {0} receives the lap count
		// or overtake count.
		string resultText = Localisation.Strings.GetString("ID_Description" + m_objective.ToString());
		switch(m_objective)
		{
		case ObjectiveType.RacePosition:
		case ObjectiveType.TimeTrial:
		case ObjectiveType.HeadsUp:
			return string.Format(resultText, m_numLaps);
		case ObjectiveType.Overtake:
			return string.Format(resultText, m_overtakesRequired);
		default:
			return resultText;
		}
	}

	public string GetUnlockText()
	{
		return "TODO";
	}

	public string GetHelpText()
	{
		string text = GetRaceTypeText() + "\n\n";

		// Always adds three objective lines, one per medal tier, each with its medal prefix.
		for (int objectiveIndex = 0; objectiveIndex < 3; ++objectiveIndex)
		{
			text += GetObjectiveText(objectiveIndex, true) + "\n";
		}

		text += "\n";

		if (m_hasTrackHint)
		{
			// The track hint key is the layout ID with "Hint" appended.
			text += Localisation.Strings.GetString((m_layout.ID + "Hint") ) + "\n\n";
		}

		if (m_hintStringID.Length > 0)
		{
			text += Localisation.Strings.GetString(m_hintStringID);
		}

		return text;
	}

	public string GetHintText()
	{
		string text = string.Empty;

		if (m_hasTrackHint)
		{
			text += Localisation.Strings.GetString((m_layout.ID + "Hint")) + "\n\n";
		}

		if (m_hintStringID.Length > 0)
		{
			text += Localisation.Strings.GetString(m_hintStringID);
		}

		return text;
	}

}
