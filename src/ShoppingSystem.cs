using Tool.Database;

/// <summary>
/// The goods that can be bought, from the good table.
/// </summary>
public class ShoppingSystem : IGameSystem
{
    public ShoppingSystem(MatchGameSubSystemMgr mGame) : base(mGame)
    {
        Initialize();
    }

    public Good GetGood(int goodID)
    {
        return m_MGame.DM.GetDatabase<GoodDatabase>().GetDataByKey(goodID.ToString());
    }

    /// <summary>
    /// The price in dollars; 0 for an unknown good.
    /// </summary>
    public float GetGoodPrice(int goodID)
    {
        Good good = GetGood(goodID);
        return good == null ? 0f : (float)good.price;
    }
}
