/// <summary>
/// One cell of a level file (1-based).
/// </summary>
public class BaseData2
{
    public int row;
    public int col;
}
