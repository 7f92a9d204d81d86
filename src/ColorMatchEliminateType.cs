/// <summary>
/// The shape of a colour match, which decides the tool it makes.
/// </summary>
public enum ColorMatchEliminateType
{
    None,
    ThreeMatch,
    FourMatch_H,
    FourMatch_V,
    FiveMatch_TOrL,
    FiveMatch_HOrV,
}
