using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// The level is won (bonus time is over): the player's level moves past it, the stars its score
/// earned against the level's three star scores are added, and the platform hears of it and may
/// show its interstitial.
/// </summary>
public class SuccessPanelUI : PanelUI
{
    public Text StarText;

    public override void Show()
    {
        int level = m_MGame.curPlayingLevel;
        int stars = GetStars(m_MGame.LevelSystem.CurTotalScore, m_MGame.DM.curLevelData.starsTargetDic);
        StarText.text = stars.ToString();
        m_MGame.TapToSkipPanelUI.Hide();
        base.Show();
        SDKAgent.CheckShowInterAd(SDKAgent.PAGE_SUCCESS);
        PlayerData playerData = m_MGame.DM.playerData;
        // Only the first win of the player's newest level moves it on and adds its stars.
        if (playerData.Level == level)
        {
            playerData.Stars += stars;
            playerData.Level = level + 1;
        }
        SDKAgent.SuccessLevel(level);
    }

    /// <summary>
    /// How many of the star scores (1-3) the score reaches; a star without a score is not given.
    /// </summary>
    public static int GetStars(int score, Dictionary<int, int> starsTargetDic)
    {
        int stars = 0;
        for (int i = 1; i <= 3; i++)
        {
            if (starsTargetDic.ContainsKey(i) && starsTargetDic[i] > 0 && score >= starsTargetDic[i])
            {
                stars = i;
            }
        }
        return stars;
    }
}
