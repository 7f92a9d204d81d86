using UnityEngine.UI;

/// <summary>
/// Offered when the moves or the time run out: the close button gives up the level, the video
/// button asks for a rewarded video that brings more moves (or seconds) to play on with, and the
/// discount button opens the discount package.
/// </summary>
public class RevivePanelUI : PanelUI
{
    public const int REVIVE_MOVES = 5;
    public const int REVIVE_SECONDS = 15;

    public Button CloseBtn;
    public Button VideoBtn;
    public Button DiscountBtn;

    void Awake()
    {
        CloseBtn.onClick.AddListener(OnCloseBtnClick);
        VideoBtn.onClick.AddListener(OnVideoBtnClick);
        DiscountBtn.onClick.AddListener(OnDiscountBtnClick);
    }

    public override void Show()
    {
        base.Show();
        SDKAgent.hasVideo(SDKAgent.PAGE_MAIN);
    }

    private void OnCloseBtnClick()
    {
        Hide();
        m_MGame.LevelSystem.GameState = GameState.Over;
    }

    private void OnVideoBtnClick()
    {
        m_MGame.CurWatchVideoChaneel = VideoChannel.REVIVE;
        SDKAgent.showVideo(SDKAgent.PAGE_MAIN);
    }

    private void OnDiscountBtnClick()
    {
        SDKAgent.trackEvent(SDKAgent.discount_revivepanel_clicked_times);
        m_MGame.DiscountPackagePanelUI.Show();
    }

    public void ShowAddMovesVideoBtn(bool isShow)
    {
        VideoBtn.gameObject.SetActive(isShow);
    }

    /// <summary>
    /// The video was watched: more moves, or more seconds on a timed level, and play goes on.
    /// </summary>
    public void OnAddMovesVideoCallBack()
    {
        Hide();
        SDKAgent.trackVideoEvent();
        SDKAgent.trackEvent(SDKAgent.video_revive_times);
        m_MGame.DM.playerData.SetLevelReviveTimes(m_MGame.curPlayingLevel);
        LevelSystem levelSystem = m_MGame.LevelSystem;
        if (m_MGame.DM.curLevelData.moves != 0)
        {
            levelSystem.UpdateLimitCondition(1, REVIVE_MOVES);
        }
        else
        {
            levelSystem.UpdateLimitCondition(2, REVIVE_SECONDS);
        }
        levelSystem.isAllowCheckInput = true;
        levelSystem.GameState = GameState.Playing;
    }
}
