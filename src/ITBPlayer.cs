/// <summary>
/// Exposes a turn-based player's name, player index and colour index, all read-only.
/// </summary>
public interface ITBPlayer
{
    int ColourIndex { get; }
    int PlayerIndex { get; }
    string Name { get; }
}
