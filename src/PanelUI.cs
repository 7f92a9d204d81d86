using UnityEngine;

/// <summary>
/// A screen of the game (a prefab under Resources/Prefabs/UI): Show and Hide show and hide its
/// object.
/// </summary>
public class PanelUI : MonoBehaviour
{
    protected MatchGameSubSystemMgr m_MGame
    {
        get { return MatchGameSubSystemMgr.Instance; }
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Asks the platform to pay for a good; the screen of this buy channel gives it once paid.
    /// </summary>
    protected void BuyGood(int goodID, int buyChannel)
    {
        Good good = m_MGame.ShoppingSystem.GetGood(goodID);
        SDKAgent.buyChannel = buyChannel;
        SDKAgent.setUMPayMoney(good);
        SDKAgent.Pay(good);
    }
}
