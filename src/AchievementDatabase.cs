namespace Tool.Database
{
    /// <summary>
    /// The achievement table, keyed "1".."n" in the order of its conditions.
    /// </summary>
    public class AchievementDatabase : Database<AchievementData>
    {
    }
}
