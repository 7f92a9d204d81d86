using UnityEngine;

/// <summary>
/// A pie of four quarters: whether it is gone, where its pan stands, and the pan.
/// </summary>
public class Pie
{
    public bool isEliminated;
    public Vector3 Pos;
    public GameObject panObj;
}
