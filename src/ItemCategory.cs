/// <summary>
/// ItemData.Type: the coloured pieces, the tools (13-16) and the pieces that cannot be cleared
/// (the cats).
/// </summary>
public enum ItemCategory
{
    Piece = 1,
    Tool = 3,
    Unclearable = 4,
}
