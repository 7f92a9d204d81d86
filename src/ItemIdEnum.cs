// File name differs from the type only because ItemID.cs (a different class) takes ItemId.cs on case-insensitive systems.
/// <summary>
/// Item ID of the colour ball.
/// </summary>
public enum ItemId
{
    Ball = 16,
}
