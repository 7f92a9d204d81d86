/// <summary>
/// Item kinds and slots by older names: Diamond is the coloured piece type, HV the tool type; Goods and BALL_ITEM the middle slot, Bedrock the top one.
/// </summary>
public enum ItemType
{
    Diamond = 1,
    Goods = 2,
    BALL_ITEM = 2,
    HV = 3,
    Bedrock = 3,
}
