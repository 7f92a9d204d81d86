using UnityEngine;

/// <summary>
/// The ripple over the screen (on the main camera) that a blast sends out from its place.
/// </summary>
public class WaterWaveEffect : MonoBehaviour
{
    public const float WAVE_TIME = 1f;

    public Vector3 WaveCenter { get; private set; }
    public float WaveTime { get; private set; }

    public void SetWaterWaveEffect(Vector3 pos)
    {
        WaveCenter = pos;
        WaveTime = WAVE_TIME;
    }

    void Update()
    {
        if (WaveTime > 0f)
        {
            WaveTime = Mathf.Max(0f, WaveTime - Time.deltaTime);
        }
    }
}
