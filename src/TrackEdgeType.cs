/// <summary>
/// Classifies a track edge as none, snow, grass or air.
/// </summary>
public enum TrackEdgeType
{
    None,
    Snow,
    Grass,
    Air,
}
