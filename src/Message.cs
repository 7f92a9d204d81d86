/// <summary>
/// A message to or from the Android side: its MsgId and values.
/// </summary>
public class Message
{
    public int ID;
    public int intValue;
    public string stringValue = string.Empty;
}
