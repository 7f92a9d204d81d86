/// <summary>
/// The ItemsDic slots by their board names: the cloth (ice) below, the pole (pieces) and the moving covers.
/// </summary>
public enum ItemLevel
{
    Cloth = 1,
    Pole = 2,
    MoveItem = 3,
}
