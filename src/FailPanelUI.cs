/// <summary>
/// The level is lost: the platform hears of it (and may show its interstitial) and the level costs
/// a life.
/// </summary>
public class FailPanelUI : PanelUI
{
    public override void Show()
    {
        base.Show();
        SDKAgent.CheckShowInterAd(SDKAgent.PAGE_FAIL);
        SDKAgent.FailLevel(m_MGame.curPlayingLevel);
        if (m_MGame.DM.playerData.Life > 0)
        {
            m_MGame.DM.playerData.Life -= 1;
        }
    }
}
