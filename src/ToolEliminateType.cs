/// <summary>
/// What a tool, or two tools swapped together, clears.
/// </summary>
public enum ToolEliminateType
{
    None,
    H,
    V,
    Bomb,
    Ball,
    H_V,
    H_Bomb,
    V_Bomb,
    H_Ball,
    V_Ball,
    Bomb_Bomb,
    Bomb_Ball,
    Ball_Ball,
}
