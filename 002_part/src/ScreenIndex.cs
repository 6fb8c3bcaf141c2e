/// <summary>
/// The screens of a level, indexing ScreenController's screens.
/// </summary>
public enum ScreenIndex
{
    InGame,
    PauseMenu,
    Crashed,
    GameOver,
    SkipLevel
}
