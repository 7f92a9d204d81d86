/// <summary>
/// The bag tools: hammer, bomb and ball (PlayerData "MTool" + id).
/// </summary>
public enum ToolId
{
    Hamer = 3,
    Boom = 4,
    Ball = 5,
}
