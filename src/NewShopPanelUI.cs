/// <summary>
/// The coin shop (goods 1-6): a good is bought through the platform and given once it is paid.
/// </summary>
public class NewShopPanelUI : PanelUI
{
    public const int BUY_CHANNEL = 1;

    public void BuyGood(int goodID)
    {
        BuyGood(goodID, BUY_CHANNEL);
    }

    public void OnShopPayGoodCallBack(int goodID)
    {
        m_MGame.DM.playerData.AddGoods(m_MGame.ShoppingSystem.GetGood(goodID));
    }
}
