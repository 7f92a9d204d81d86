/// <summary>
/// A number carried by a GameEvent: score, moves or seconds left, lives.
/// </summary>
public class IntEventData : GameEventData
{
    public int numVal;
}
