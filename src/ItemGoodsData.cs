/// <summary>
/// The item table's row as the board's goods code reads it; every row of ItemDatabase is one.
/// </summary>
public class ItemGoodsData : Tool.Database.ItemData
{
}
