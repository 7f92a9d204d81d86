using UnityEngine;

/// <summary>
/// A screen of the game (a prefab under Resources/Prefabs/UI): Show and Hide show and hide its
/// object.
/// </summary>
public class PanelUI : MonoBehaviour
{
    protected MatchGameSubSystemMgr m_MGame
    {
        get { return MatchGameSubSystemMgr.Instance; }
    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
}
