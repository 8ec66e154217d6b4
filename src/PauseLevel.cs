/// <summary>
/// Names two pause levels, Game and Gameplay, with Game first.
/// </summary>
public enum PauseLevel
{
    Game,
    Gameplay
};
