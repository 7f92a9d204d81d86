/// <summary>
/// A bag tool's stock after a use.
/// </summary>
public class ToolNumChangeEventData : GameEventData
{
    public int toolId;
    public int toolNum;
}
