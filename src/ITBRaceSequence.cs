/// <summary>
/// Lists race events by index, with turn and retry limits for the sequence.
/// </summary>
public interface ITBRaceSequence
{
    int NumTurns { get; }
    int MaxRetries { get; }
    int NumEvents { get; }
    ITBRaceEvent GetEvent(int _eventIndex);
}
