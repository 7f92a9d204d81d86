/// <summary>
/// The Halloween package on offer (goods 17-18): bought through the platform and given once paid.
/// </summary>
public class HalloweenPanelUI : PanelUI
{
    public const int BUY_CHANNEL = 3;

    public int GoodID = 17;

    public void BuyGood()
    {
        Good good = m_MGame.ShoppingSystem.GetGood(GoodID);
        SDKAgent.buyChannel = BUY_CHANNEL;
        SDKAgent.setUMPayMoney(good);
        SDKAgent.Pay(good);
    }

    public void OnPayHallGoodCallBack()
    {
        m_MGame.DM.playerData.AddGoods(m_MGame.ShoppingSystem.GetGood(GoodID));
    }
}
