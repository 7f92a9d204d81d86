/// <summary>
/// The level's state machine: LevelSystem enters a state in InitGameState and handles it each frame in HandleGameState.
/// </summary>
public enum GameState
{
    None,
    Initialize,
    Playing,
    Switching,
    ReSwitching,
    Tweening,
    Falling,
    Destroying,
    Matching,
    Update,
    Pause,
    Continue,
    Win,
    Over,
}
