using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Shows the level's targets for a moment as it starts; then the player may play, a timed level's
/// countdown starts, and a guided level shows its guide.
/// </summary>
public class TargetPromptPanelUI : PanelUI
{
    public const float SHOW_TIME = 1.5f;

    public Text TargetText;

    public override void Show()
    {
        List<string> targets = new List<string>();
        foreach (KeyValuePair<Target, int> target in m_MGame.LevelSystem.targetNumDic)
        {
            targets.Add(target.Key.itemID + (target.Key.color >= 0 ? "/" + target.Key.color : "") + " x" + target.Value);
        }
        TargetText.text = targets.Count == 0 ? "score " + m_MGame.DM.curLevelData.scoreTarget : string.Join(", ", targets);
        base.Show();
        m_MGame.TimeSystem.CreateTimer(SHOW_TIME, delegate ()
        {
            Hide();
            LevelSystem levelSystem = m_MGame.LevelSystem;
            levelSystem.isAllowCheckInput = true;
            if (m_MGame.DM.curLevelData.moves == 0 && m_MGame.DM.curLevelData.timer > 0)
            {
                levelSystem.UpdateLimitCondition(2, m_MGame.DM.curLevelData.timer);
            }
            if (levelSystem.isGuiding)
            {
                m_MGame.GuideMaskPanelUI.Show();
            }
        });
    }
}
