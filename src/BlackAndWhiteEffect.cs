using UnityEngine;

/// <summary>
/// A grey filter over the screen, enabled or not.
/// </summary>
public class BlackAndWhiteEffect : MonoBehaviour
{
}
