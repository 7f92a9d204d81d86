using UnityEngine.UI;

/// <summary>
/// The daily login prize: a rewarded video gives the day's prize once more.
/// </summary>
public class RewardDoublePanelUI : PanelUI
{
    public Button VideoBtn;

    public void ShowVideoBtn(bool isShow)
    {
        VideoBtn.gameObject.SetActive(isShow);
    }

    public void OnVideoCallBack()
    {
        SDKAgent.trackVideoEvent();
        SDKAgent.trackEvent(SDKAgent.video_login_times);
        m_MGame.DM.playerData.AddGoods(m_MGame.ActivitySystem.GetDailyTargetActPrize());
    }
}
