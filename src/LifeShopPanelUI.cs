/*
 * Grants one life for a rewarded video: ShowVideoBtn shows or hides the video button, and the
 * callback logs the video, stamps the player's data with the watch time, then adds the life.
 */
using System;
using UnityEngine.UI;

/// <summary>
/// The lives shop: a rewarded video gives one life.
/// </summary>
public class LifeShopPanelUI : PanelUI
{
    public Button VideoBtn;

    public void ShowVideoBtn(bool isShow)
    {
        VideoBtn.gameObject.SetActive(isShow);
    }

    public void OnVideoCallBack()
    {
        SDKAgent.trackVideoEvent();
        SDKAgent.trackEvent(SDKAgent.video_life_times);
        PlayerData playerData = m_MGame.DM.playerData;
        playerData.GetLifeByWatchVideoTimeStamp = m_MGame.TimeSystem.GetTimeStamp(DateTime.Now);
        playerData.Life += 1;
    }
}
