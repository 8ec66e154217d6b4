/// <summary>
/// Describes one turn-based race: its event settings, its players looked up by index, the local and
/// current player, its race state, and per-player results looked up by index.
/// </summary>
public interface ITBRace
{
    string RaceEventName { get; }
    int NumLaps { get; }
    bool Reversed { get; }
    RaceLayout.Variant Variant { get; }

    int NumPlayers { get; }
    ITBPlayer GetPlayer(int _playerIndex);
    ITBPlayer LocalPlayer { get; }
    ITBPlayer CurrentPlayer { get; }
    TurnBasedRaceState RaceState { get; }

    int NumRaceResults { get; }
    ITBPlayerResults GetRaceResults(int _playerIndex);
}
