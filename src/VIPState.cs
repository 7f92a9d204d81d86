/// <summary>
/// PlayerData.VIP: a player who has paid once.
/// </summary>
public enum VIPState
{
    OFF = 0,
    ON = 1,
}
