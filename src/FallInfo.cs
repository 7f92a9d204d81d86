/// <summary>
/// One step of an item's fall: the step number, the square it falls to and whether it goes through a gateway.
/// </summary>
public class FallInfo
{
    public FallInfo(int step, Square target, bool isDoor)
    {
        Step = step;
        Target = target;
        IsDoor = isDoor;
    }

    public int Step { get; private set; }
    public Square Target { get; private set; }
    public bool IsDoor { get; private set; }
}
