using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The board's heads-up display: the score and the moves (or seconds) left, kept up by the game's
/// events, and the package that the second special piece made by hand brings: its tool is put on
/// the board after a rewarded video.
/// </summary>
public class MainPanelUI : PanelUI
{
    public Text ScoreText;
    public Text MoveText;
    public Button PackgeVideoBtn;
    public PackageAniController Package;

    private GenItemInfo packageTool;

    void Awake()
    {
        m_MGame.GameEventSystem.AddEventListener(GameEventType.ScoreChange, OnScoreChange);
        m_MGame.GameEventSystem.AddEventListener(GameEventType.LimitConditionChange, OnLimitConditionChange);
        PackgeVideoBtn.onClick.AddListener(OnPackgeVideoBtnClick);
    }

    void OnDestroy()
    {
        m_MGame.GameEventSystem.RemoveEventListener(GameEventType.ScoreChange, OnScoreChange);
        m_MGame.GameEventSystem.RemoveEventListener(GameEventType.LimitConditionChange, OnLimitConditionChange);
    }

    private void OnScoreChange(GameEvent e)
    {
        ScoreText.text = ((IntEventData)e.eventData).numVal.ToString();
    }

    private void OnLimitConditionChange(GameEvent e)
    {
        int value = ((IntEventData)e.eventData).numVal;
        // On a timed level the moves counter runs below zero; the display keeps the time.
        if (m_MGame.DM.curLevelData.moves == 0 && value < 0)
        {
            return;
        }
        MoveText.text = value.ToString();
    }

    public Vector3 GetMoveTextPos()
    {
        return MoveText.transform.position;
    }

    /// <summary>
    /// The package appears where the special piece was made, holding a random tool.
    /// </summary>
    public void DealWithPackgeTool()
    {
        packageTool = m_MGame.LevelSystem.GetRandGenPackageTool();
        Package.transform.position = m_MGame.LevelSystem.PackgeGenPos;
        Package.Box.SetActive(true);
        Package.isAllowClick = true;
        SDKAgent.hasVideo(SDKAgent.PAGE_SUCCESS);
    }

    public void ShowPackgeVideoBtn(bool isShow)
    {
        PackgeVideoBtn.gameObject.SetActive(isShow && Package.isAllowClick);
    }

    private void OnPackgeVideoBtnClick()
    {
        if (!Package.isAllowClick)
        {
            return;
        }
        m_MGame.CurWatchVideoChaneel = VideoChannel.MANUAL_TOOL;
        SDKAgent.showVideo(SDKAgent.PAGE_SUCCESS);
    }

    /// <summary>
    /// The video was watched: the package's tool takes a square of the board.
    /// </summary>
    public void OnPackgeVideoCallBack()
    {
        SDKAgent.trackVideoEvent();
        SDKAgent.trackEvent(SDKAgent.video_packgetool_times);
        Square square = m_MGame.LevelSystem.GetPackageToolGenSquare();
        Package.isAllowClick = false;
        Package.Box.SetActive(false);
        PackgeVideoBtn.gameObject.SetActive(false);
        if (packageTool == null || square == null)
        {
            return;
        }
        square.RemoveItem(square.ItemsDic[(int)LayerCategory.Middle]);
        packageTool.square = square;
        m_MGame.LevelSystem.GenNewItemAtTargetSquare(packageTool, true);
        packageTool = null;
    }
}
