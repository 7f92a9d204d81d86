/// <summary>
/// ItemsDic slots: the pieces' layer and the covers' layer above it.
/// </summary>
public class ObjectLayer
{
    public const int Normal = 2;
    public const int GaoJiJiaLiu = 3;
}
