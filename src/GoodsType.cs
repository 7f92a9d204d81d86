/// <summary>
/// ItemGoodsData.Type of a plain coloured piece.
/// </summary>
public enum GoodsType
{
    COMMON = 1,
}
