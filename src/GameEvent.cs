/// <summary>
/// An event of the game for GameEventSystem's listeners; eventData may be null.
/// </summary>
public class GameEvent
{
    public GameEventType eventType;
    public GameEventData eventData;
}
