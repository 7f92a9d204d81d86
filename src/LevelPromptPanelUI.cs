using UnityEngine.UI;

/// <summary>
/// The screen before a level: a rewarded video gives a hammer for the bag.
/// </summary>
public class LevelPromptPanelUI : PanelUI
{
    public Button VideoBtn;

    public void ShowAddToolVideoBtn(bool isShow)
    {
        VideoBtn.gameObject.SetActive(isShow);
    }

    public void OnAddToolVideoCallBack()
    {
        SDKAgent.trackVideoEvent();
        SDKAgent.trackEvent(SDKAgent.video_beforetool_times);
        CGood tool = new CGood();
        tool.ID = (int)ToolId.Hamer;
        tool.Num = 1;
        m_MGame.DM.playerData.AddGoods(tool);
    }
}
