using UnityEngine;

/// <summary>
/// An ice bear under the ice: where its picture stands, its angle and size, the picture, and whether it is freed.
/// </summary>
public class Bear
{
    public Vector3 Pos;
    public Vector3 EulerAngle;
    public Vector3 Scale;
    public GameObject bearObj;
    public bool isFinded;
}
