/// <summary>
/// A tool firing: what it clears, the square chosen, the square swapped with, and the square its area is taken from.
/// </summary>
public class ToolEliminateInfo
{
    public ToolEliminateType toolEliminateType;
    public Square beSelectSquare;
    public Square beSwitchSquare;
    public Square ReferenceSquare;
}
