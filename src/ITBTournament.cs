/// <summary>
/// Races are read by index from 0 to NumRaces minus 1.
/// </summary>
public interface ITBTournament
{
    int NumRaces { get; } // The number of available races
    ITBRace GetRace(int _index);
    TurnBasedMatchState MatchState { get; }
    bool IsLocalPlayerInMatch { get; }
}
