using UnityEngine;

// A race's schedule for its AI, held by the race (RaceEvent.m_aiSchedule) and handed out by
// RaceManager.AISchedule; nothing reads into it yet
public class RaceAISchedule : ScriptableObject
{
}
