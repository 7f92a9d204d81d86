/// <summary>
/// Two cells of a level file (1-based): a gateway's entry and exit, or the two sides of a barrier.
/// </summary>
public class BaseData
{
    public int row1;
    public int col1;
    public int row2;
    public int col2;
}
