using System.Collections.Generic;

/// <summary>
/// Goods for PlayerData.AddGoods: below ID 100 one item (1 coins, 2 lives, else a tool) times Num; from 100 a bundle of goodItemList.
/// </summary>
public class CGood
{
    public int ID;
    public int Num;
    public List<GoodItem> goodItemList;
}
