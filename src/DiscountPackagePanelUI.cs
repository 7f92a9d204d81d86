using UnityEngine.UI;

/// <summary>
/// The discount package on offer (goods 7-12): the buy button asks the platform to pay for it,
/// and it is given once paid.
/// </summary>
public class DiscountPackagePanelUI : PanelUI
{
    public const int BUY_CHANNEL = 2;

    public int GoodID = 7;
    public Button BuyBtn;

    void Awake()
    {
        BuyBtn.onClick.AddListener(BuyGood);
    }

    public void BuyGood()
    {
        BuyGood(GoodID, BUY_CHANNEL);
    }

    public void OnDiscountPayGoodCallBack()
    {
        PlayerData playerData = m_MGame.DM.playerData;
        playerData.AddGoods(m_MGame.ShoppingSystem.GetGood(GoodID));
        playerData.SetDisGoodBuyInfo(GoodID, playerData.GetDisGoodBuyInfo(GoodID) + 1);
    }
}
