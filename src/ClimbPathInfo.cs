/// <summary>
/// One step of a climb: the square an item moves up to and whether it goes through a gateway.
/// </summary>
public class ClimbPathInfo
{
    public ClimbPathInfo(Square target, bool isDoor)
    {
        Target = target;
        IsDoor = isDoor;
    }

    public Square Target { get; private set; }
    public bool IsDoor { get; private set; }
}
