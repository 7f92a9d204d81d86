/// <summary>
/// The offer when the shop is closed: a rewarded video gives coins.
/// </summary>
public class ShopClosePopPanelUI : PanelUI
{
    public const int VIDEO_COINS = 100;

    /// <summary>
    /// Switches between the base Show and Hide with a single flag.
    /// </summary>
    public void ShowPop(bool isShow)
    {
        if (isShow)
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    public void OnAddCoinsVideoCallBack()
    {
        SDKAgent.trackVideoEvent();
        SDKAgent.trackEvent(SDKAgent.video_shopclose_times);
        PlayerData playerData = m_MGame.DM.playerData;
        // Both the daily and the running total counts of coins earned by video go up by one for
        // each watched video.
        playerData.DailyGetCoinByCloseShopVideoTimes += 1;
        playerData.TotalGetCoinByCloseShopVideoTimes += 1;
        // The grant is one good with ID 1 and count VIDEO_COINS (100), which is passed to the
        // player's data.
        CGood coins = new CGood();
        coins.ID = 1;
        coins.Num = VIDEO_COINS;
        playerData.AddGoods(coins);
        Hide();
    }
}
