/// <summary>
/// The tutorial's mask over the board: the marked squares stay above it until the guided move is
/// made; then the guide ends and the hints start.
/// </summary>
public class GuideMaskPanelUI : PanelUI
{
    public override void Show()
    {
        base.Show();
        m_MGame.LevelSystem.DealWithMapGuide();
    }

    public void Hide(bool isGuiding)
    {
        Hide();
        if (!isGuiding)
        {
            return;
        }
        LevelSystem levelSystem = m_MGame.LevelSystem;
        levelSystem.isGuiding = false;
        levelSystem.EndWithMapGuide();
        levelSystem.ResetGuideSquareRenderOrder();
        m_MGame.AISystem.ProcessCheckPossibleCombines();
    }
}
