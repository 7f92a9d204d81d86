/// <summary>
/// Shared values: the piece colours in the order of their icons color_0..color_5.
/// </summary>
public class CommonValue
{
    public class Color
    {
        public const int Blue_roundcake = 0;
        public const int Coffee_roundcake = 1;
        public const int Green_roundcake = 2;
        public const int Pink_roundcake = 3;
        public const int Red_roundcake = 4;
        public const int White_roundcake = 5;
    }
}
