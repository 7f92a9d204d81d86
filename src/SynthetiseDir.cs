/// <summary>
/// Where a new tool's synthesis effect points: a line (H, V), a T (Up..Right) or an L (LeftUp..RightBot).
/// </summary>
public enum SynthetiseDir
{
    None,
    H,
    V,
    Up,
    Down,
    Left,
    Right,
    LeftUp,
    LeftBot,
    RightUp,
    RightBot,
}
