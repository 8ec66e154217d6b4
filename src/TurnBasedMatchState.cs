/*
 * Orders turn-based match phases: waiting for players, in progress, then ended.
 */
using UnityEngine;

public enum TurnBasedMatchState
{
    WaitingForPlayers,
    InProgress,
    Ended
}
