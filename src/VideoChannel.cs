/// <summary>
/// Which screen asked for the rewarded video being watched.
/// </summary>
public enum VideoChannel
{
    LIFE_ADD,
    REVIVE,
    DAILY_LOGIN,
    SHOP_CLOSE,
    BEFORE_TOOL,
    MANUAL_TOOL,
}
