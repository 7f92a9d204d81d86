/// <summary>
/// A prize of an activity: its row (goodID), what it gives, its weight and the range of draws that give it.
/// </summary>
public class ActPrize : CGood
{
    public int goodID;
    public int Weight;
    public int startIndex;
    public int endIndex;

    public bool CheckIsTarget(int rangeValue)
    {
        return rangeValue >= startIndex && rangeValue <= endIndex;
    }
}
