using UnityEngine;

/// <summary>
/// On a pooled "Audio" object of AudioSourceSystem: when its clip has played, the source goes
/// back into the pool and the object is put away.
/// </summary>
public class AudioSelfCtrl : MonoBehaviour
{
    private AudioSourceSystem audioSystem;
    private AudioSource source;

    public string ClipName { get; private set; }

    public void Init(AudioSourceSystem system, string clipName)
    {
        audioSystem = system;
        ClipName = clipName;
        source = GetComponent<AudioSource>();
    }

    void LateUpdate()
    {
        if (source == null || source.isPlaying)
        {
            return;
        }
        audioSystem.RemoveAudioSource(source);
        audioSystem.AddAudioSource(source);
        gameObject.SetActive(false);
    }
}
