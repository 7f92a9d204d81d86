/// <summary>
/// A system of the game. Each is built by MatchGameSubSystemMgr as new XSystem(mgr) and its own
/// constructor calls Initialize; the hub calls Update every frame.
/// </summary>
public abstract class IGameSystem
{
    protected MatchGameSubSystemMgr m_MGame;

    public IGameSystem(MatchGameSubSystemMgr mGame)
    {
        m_MGame = mGame;
    }

    public virtual void Initialize()
    {
    }

    public virtual void Release()
    {
    }

    public virtual void Update()
    {
    }
}
