/// <summary>
/// The prize of an achievement task.
/// </summary>
public class AchPrize : CGood
{
}
