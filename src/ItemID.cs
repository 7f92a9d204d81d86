/// <summary>
/// Item IDs: the coloured piece, the colour stone, and the four tools that pop in when made.
/// </summary>
public class ItemID
{
    public const int Color = 1;
    public const int BubbleColor = 24;
    public const int Target = 13;
    public const int PassDoor = 14;
    public const int Support = 15;
    public const int Concrete = 16;
}
