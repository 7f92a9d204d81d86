/// <summary>
/// The kinds of GameEvent; None is no kind and is refused by GameEventSystem.AddEventListener.
/// </summary>
public enum GameEventType
{
    None,
    ScoreChange,
    LimitConditionChange,
    TargetChange,
    ToolUseChange,
    LifeValueChange,
    InfLifeTimeChange,
    NorLifeTimeChange,
    CoinChange,
    LevelAchChange,
    StarAchChange,
    FBLogin,
    FBLoginOut,
}
