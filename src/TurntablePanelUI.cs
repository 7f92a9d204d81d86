using UnityEngine.UI;

/// <summary>
/// The turntable after the first win of a hard level: it draws a prize of the turntable activity
/// (or the level's own prize) and gives it to the player.
/// </summary>
public class TurntablePanelUI : PanelUI
{
    public const int TURNTABLE_ACT_TYPE = 2;

    public Text PrizeText;

    public override void Show()
    {
        ActPrize prize = m_MGame.ActivitySystem.GetSpecialTurnPrize(TURNTABLE_ACT_TYPE);
        base.Show();
        if (prize == null)
        {
            PrizeText.text = string.Empty;
            return;
        }
        PrizeText.text = prize.ID + " x" + prize.Num;
        m_MGame.DM.playerData.AddGoods(prize);
    }
}
