/// <summary>
/// A good of the shop: its ID, its price in dollars, and what it gives.
/// </summary>
public class Good : CGood
{
    public int goodID;
    public double price;
}
