using UnityEngine;

/// <summary>
/// A target counted down: how many are left, and where the cleared piece (or freed bear) was.
/// </summary>
public class CollectTargetEventData : GameEventData
{
    public Target target;
    public int remainNum;
    public GameObject bearObj;
    public Vector3 refPos;
}
