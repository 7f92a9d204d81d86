/// <summary>
/// Which lines a match search follows.
/// </summary>
public enum FindDir
{
    All,
    Horizontal,
    Vertiacl,
}
