/// <summary>
/// Gives one player's finishing position, race time, best lap and ghost bytes.
/// </summary>
public interface ITBPlayerResults
{
    ITBPlayer Player { get; }
    int Position { get; }
    float RaceTime { get; }
    float BestLap { get; }
    byte[] GhostData { get; }
}
