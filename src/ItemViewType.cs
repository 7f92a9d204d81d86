/// <summary>
/// The middle slot, and the row tool (the column tool is the next ID).
/// </summary>
public enum ItemViewType
{
    ItemViewType_BlockLayer_1 = 2,
    ItemViewType_Hline = 13,
}
