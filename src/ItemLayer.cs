/// <summary>
/// ItemsDic slots: pieces and covers.
/// </summary>
public class ItemLayer
{
    public const int PROP = 2;
    public const int COVER = 3;
}
