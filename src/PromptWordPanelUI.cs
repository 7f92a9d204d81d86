using UnityEngine.UI;

/// <summary>
/// Pops a word over the board ("BonusTime", "Amazing", "NoMoreMove"...) for a moment, then calls
/// back.
/// </summary>
public class PromptWordPanelUI : PanelUI
{
    public const float SHOW_TIME = 1f;

    public Text WordText;
    private int shownWords;

    public void PropWord(string word, OnFinishCallBack callBack = null)
    {
        int wordIndex = ++shownWords;
        WordText.text = word;
        Show();
        m_MGame.TimeSystem.CreateTimer(SHOW_TIME, delegate ()
        {
            // A later word keeps the panel up for its own time.
            if (wordIndex == shownWords)
            {
                Hide();
            }
            if (callBack != null)
            {
                callBack();
            }
        });
    }
}
