using UnityEngine.UI;

/// <summary>
/// Shown during bonus time: a press anywhere skips the rest of it (LevelSystem.SkipBtnClicked).
/// </summary>
public class TapToSkipPanelUI : PanelUI
{
    public Button SkipBtn;

    void Awake()
    {
        SkipBtn.onClick.AddListener(OnSkipBtnClick);
    }

    private void OnSkipBtnClick()
    {
        LevelSystem levelSystem = m_MGame.LevelSystem;
        levelSystem.SkipBtnClicked = true;
        // Moves not yet turned into tools are credited in AutoTriggerOneRandToolItem, once play
        // goes on.
        if (levelSystem.randToolGenerator != null)
        {
            levelSystem.randToolGenerator.StopGenAndEliminateTool();
        }
        if (levelSystem.GameState == GameState.None)
        {
            levelSystem.GameState = GameState.Playing;
        }
        Hide();
    }
}
