using UnityEngine;

/// <summary>
/// The turn state of one race from the local player's view.
/// </summary>
public enum TurnBasedRaceState
{
    InActive,           // Not in an active match
    WaitingLocalPlayer,
    WaitingNetworkPlayer,
    WaitingServer,
    Completed,
    CompleteWithGhost,
}
