/// <summary>
/// The discount package on offer (goods 7-12): bought through the platform and given once paid.
/// </summary>
public class DiscountPackagePanelUI : PanelUI
{
    public const int BUY_CHANNEL = 2;

    public int GoodID = 7;

    public void BuyGood()
    {
        Good good = m_MGame.ShoppingSystem.GetGood(GoodID);
        SDKAgent.buyChannel = BUY_CHANNEL;
        SDKAgent.setUMPayMoney(good);
        SDKAgent.Pay(good);
    }

    public void OnDiscountPayGoodCallBack()
    {
        PlayerData playerData = m_MGame.DM.playerData;
        playerData.AddGoods(m_MGame.ShoppingSystem.GetGood(GoodID));
        playerData.SetDisGoodBuyInfo(GoodID, playerData.GetDisGoodBuyInfo(GoodID) + 1);
    }
}
