/// <summary>
/// One cell of a level file (1-based).
/// </summary>
public class SquareData
{
    public int row;
    public int col;
}
