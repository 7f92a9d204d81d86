/// <summary>
/// ItemData.Type of the tools (13-16) and of the pieces that cannot be cleared (the cats).
/// </summary>
public enum ItemCategory
{
    Tool = 3,
    Ribbon = 4,
}
