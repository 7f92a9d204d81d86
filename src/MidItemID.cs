/// <summary>
/// Item IDs: the coloured piece, the lock and the virus.
/// </summary>
public enum MidItemID
{
    Crush = 1,
    Lock = 8,
    Virus = 11,
}
