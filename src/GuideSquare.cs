/// <summary>
/// A square the tutorial guide marks, with its mark from the level's [mark_square] layer.
/// </summary>
public class GuideSquare
{
    public Square square;
    public int mark;
}
