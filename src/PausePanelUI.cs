using UnityEngine;

/// <summary>
/// The pause screen: while it is up, game time stands still and the board takes no input; the
/// platform may show its interstitial.
/// </summary>
public class PausePanelUI : PanelUI
{
    private bool inputAllowed;

    public bool IsVisable
    {
        get { return gameObject.activeSelf; }
    }

    public override void Show()
    {
        base.Show();
        SDKAgent.CheckShowInterAd(SDKAgent.PAGE_PAUSE);
        Time.timeScale = 0f;
        inputAllowed = m_MGame.LevelSystem.isAllowCheckInput;
        m_MGame.LevelSystem.isAllowCheckInput = false;
    }

    public override void Hide()
    {
        base.Hide();
        Time.timeScale = 1f;
        m_MGame.LevelSystem.isAllowCheckInput = inputAllowed;
    }
}
