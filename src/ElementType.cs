/// <summary>
/// ItemData.Type of a piece that does not shake or hit its neighbours.
/// </summary>
public class ElementType
{
    public const int ColorChess = 4;
}
