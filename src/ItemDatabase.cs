namespace Tool.Database
{
    /// <summary>
    /// The item table, by item ID.
    /// </summary>
    public class ItemDatabase : Database<ItemData>
    {
    }
}
