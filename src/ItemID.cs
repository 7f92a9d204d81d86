/// <summary>
/// Item IDs of the item table that the board names.
/// </summary>
public class ItemID
{
    public const int Piece = 1;
    public const int Lock = 8;
    public const int Virus = 11;
    public const int RowTool = 13;
    public const int ColTool = 14;
    public const int BombTool = 15;
    public const int ColorBall = 16;
    public const int ColorStone = 24;
}
