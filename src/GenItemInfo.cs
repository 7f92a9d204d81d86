using UnityEngine;

/// <summary>
/// What to put on a square: the item ID, its colour (-1 none), HP, extra value (timed bomb count, moves, seconds) and the pie quarter's first sprite.
/// </summary>
public class GenItemInfo
{
    public int ID;
    public int Color = -1;
    public int HP;
    public int otherValue;
    public int pieStartIndex;
    public Square square;
}
