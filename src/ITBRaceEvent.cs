/// <summary>
/// Holds one race event's settings: name, lap count, reversal and layout variant.
/// </summary>
public interface ITBRaceEvent
{
    string RaceEventName { get; }
    int NumLaps { get; }
    bool Reversed { get; }
    RaceLayout.Variant Variant { get; }
}
