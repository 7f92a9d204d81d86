namespace Tool.Database
{
    /// <summary>
    /// The activity table, keyed "1".."n".
    /// </summary>
    public class ActivityDatabase : Database<ActivityData>
    {
    }
}
