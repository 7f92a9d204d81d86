using System;
using System.Collections.Generic;

/// <summary>
/// The data manager: the level being played, the player's data, and the data tables.
/// </summary>
public class DM : IGameSystem
{
    public LevelData curLevelData;
    public PlayerData playerData;
    private readonly Dictionary<Type, object> databases = new Dictionary<Type, object>();

    public DM(MatchGameSubSystemMgr mGame) : base(mGame)
    {
        Initialize();
    }

    /// <summary>
    /// The table of this class, read from Resources the first time it is asked for.
    /// </summary>
    public T GetDatabase<T>() where T : class, new()
    {
        object database;
        if (!databases.TryGetValue(typeof(T), out database))
        {
            database = new T();
            databases.Add(typeof(T), database);
        }
        return (T)database;
    }
}
