/// <summary>
/// The data of a GameEvent.
/// </summary>
public class GameEventData
{
}
