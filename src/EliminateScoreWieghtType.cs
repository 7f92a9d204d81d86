/// <summary>
/// What cleared an item; LevelSystem.GetScoreWeight gives its score multiplier.
/// </summary>
public enum EliminateScoreWieghtType
{
    None,
    Match,
    H_V,
    Bomb,
    Ball,
    Hamer,
    HV_Bomb,
    HV_Ball,
    Bomb_Ball,
    Ball_Ball,
}
