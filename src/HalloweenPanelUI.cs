/// <summary>
/// The Halloween package on offer (goods 17-18): bought through the platform and given once paid.
/// </summary>
public class HalloweenPanelUI : PanelUI
{
    public const int BUY_CHANNEL = 3;

    public int GoodID = 17;

    public void BuyGood()
    {
        BuyGood(GoodID, BUY_CHANNEL);
    }

    public void OnPayHallGoodCallBack()
    {
        m_MGame.DM.playerData.AddGoods(m_MGame.ShoppingSystem.GetGood(GoodID));
    }
}
