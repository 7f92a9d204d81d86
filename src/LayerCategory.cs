/// <summary>
/// The ItemsDic slots of a square: ice below, pieces and obstacles, covers on top.
/// </summary>
public enum LayerCategory
{
    Bottom = 1,
    Middle = 2,
    Top = 3,
}
