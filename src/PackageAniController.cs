using UnityEngine;

/// <summary>
/// The package on the heads-up display (its Box shows while there is one); it may be taken only
/// while isAllowClick (bonus time ends that).
/// </summary>
public class PackageAniController : MonoBehaviour
{
    public static PackageAniController Instance;

    public bool isAllowClick;
    public GameObject Box;

    void Awake()
    {
        Instance = this;
    }
}
