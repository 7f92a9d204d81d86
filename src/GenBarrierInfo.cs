using UnityEngine;

/// <summary>
/// A barrier object and the side of the square it stands on (0 up, 1 down, 2 left, 3 right).
/// </summary>
public class GenBarrierInfo
{
    public GameObject BarObj;
    public int Direction;
}
