using System.Collections.Generic;

/// <summary>
/// A colour match: its shape, its squares and the square where the tool it makes appears.
/// </summary>
public class ColorMatchInfo
{
    public ColorMatchEliminateType colorMatchType;
    public List<Square> matchSquares;
    public Square targetGenSquare;
}
