using System.Collections.Generic;

/// <summary>
/// A level target: the item to collect (its colour for coloured pieces, -1 for any) and how many; for the ice bear target (100) the squares of each bear.
/// </summary>
public class Target
{
    public int itemID;
    public int color = -1;
    public int itemCount;
    public Dictionary<Bear, List<Square>> bearSquareDic;
}
