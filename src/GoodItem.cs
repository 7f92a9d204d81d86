/// <summary>
/// One part of a bundle: an item ID and how many.
/// </summary>
public class GoodItem
{
    public int ID;
    public int Num;
}
