namespace Tool.Database
{
    /// <summary>
    /// The shop's goods, by good ID: the price and what each gives.
    /// </summary>
    public class GoodDatabase : Database<Good>
    {
    }
}
