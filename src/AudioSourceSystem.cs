/*
 * Plays sound effects from a growing pool of AudioSource objects and background music from one
 * looping source, all parented under a SourceParent object kept across scene loads. Initialize
 * reads a text list of clip names and Resources paths into a name-to-clip table, then builds the
 * music source and the first pool entries. PlayAudio moves a source from the idle list AudioList
 * to UsingAudioList. AddAudioSource returns a source to the pool and RemoveAudioSource takes it
 * off the playing list. Both play methods return at once when the player's matching setting is 0.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioSourceSystem : IGameSystem
{
    private Transform parentTran;
    private AudioSource BGMusic;
    /// <summary>
    /// Idle sources waiting for PlayAudio; they are taken from the front and added back at the end.
    /// </summary>
    private List<AudioSource> AudioList = new List<AudioSource>();
    /// <summary>
    ///  正在播放的音效的AudioSource
    /// </summary>
    private List<AudioSource> UsingAudioList = new List<AudioSource>();
    private int size = 2;  //初始AudioSource数量

    /// <summary>
    /// Filled once by LoadAudioClips; both effects and music look up their clips here by name.
    /// </summary>
    private Dictionary<string, AudioClip> NameClipDict = new Dictionary<string, AudioClip>();

    public AudioSourceSystem(MatchGameSubSystemMgr mGame) : base(mGame) { Initialize(); }
    
    /// <summary>
    /// 新增 AudioSource
    /// </summary>
    public void AddAudioSource(AudioSource audio)
    {
        AudioList.Add(audio);
    }

    /// <summary>
    /// 移除音效播放完毕的 AudioSource
    /// </summary>
    public void RemoveAudioSource(AudioSource audioSource)
    {   
        if (UsingAudioList.Contains(audioSource))
        {
            UsingAudioList.Remove(audioSource);
        }
    }

    /// <summary>
    /// An unknown name logs an error and returns null rather than throwing.
    /// </summary>
    public AudioClip GetAudioClip(string clipName)
    {
        if (NameClipDict.ContainsKey(clipName))
        {
            return NameClipDict[clipName];
        }
        Debug.LogError("没有获取到对应音效名文件");
        return null;
    }

    public override void Initialize()
    {
        // The parent has to exist before the music source and the pool are built, since both
        // attach their objects to parentTran.
        if (parentTran == null)
        {
            GameObject parent = new GameObject("SourceParent");
            GameObject.DontDestroyOnLoad(parent);
            parentTran = parent.transform;
        }
        LoadAudioClips();
        CreateMusicSource();
        InitAudioObjPool();
    }

    private void LoadAudioClips()
    {
        TextAsset ta = Resources.Load("AudioClips/AudioFile") as TextAsset;
        string[] lines = ta.text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            // A trailing '\n' leaves an empty last entry, which is skipped here, as is a line of
            // only whitespace or '\r'.
            if (string.IsNullOrEmpty(lines[i].Trim()))
            {
                continue;
            }
            // Each line is expected in the form name|path. The name is the lookup key and the path
            // goes to Resources.Load. When a name repeats, the clip from its first line is kept.
            string[] keyAndPath = lines[i].Trim().Split('|');
            string key = keyAndPath[0];
            AudioClip clip = Resources.Load<AudioClip>(keyAndPath[1]);

            if (!NameClipDict.ContainsKey(key))
            {
                NameClipDict.Add(key, clip);
            }
        }
    }

    /// <summary>
    /// 初始化音效对象池
    /// </summary>
    private void InitAudioObjPool()
    {
        for (int i = 0; i < size; i++)
        {
            CreateAudioSource();
        }
    }

    /// <summary>
    /// 新建音效 AudioSource
    /// </summary>
    private void CreateAudioSource()
    {
        GameObject obj = new GameObject("Audio");
        AudioSource audio = obj.AddComponent<AudioSource>();
        // Pooled objects start inactive and are switched on only when PlayAudio gives them a clip.
        obj.SetActive(false);
        obj.transform.parent = parentTran;
        AudioList.Add(audio);
    }

    /// <summary>
    /// 播放音效
    /// </summary>
    public void PlayAudio(string audioName, float volume = 1.0f)
    {
        if (m_MGame.DM.playerData.AudioSetting == 0)
            return;
         

        // The pool grows on demand: if both initial sources are still out, a third overlapping
        // call creates a new one.
        if (AudioList.Count <= 0)
        {
            CreateAudioSource();
        }
        AudioSource audioSource = AudioList[0];
        AudioList.RemoveAt(0);
        // This check comes after the source has been taken from the pool. On an unknown name that
        // source goes back to the pool.
        if (!NameClipDict.ContainsKey(audioName))
        {
            Debug.LogError("没有找到 " + audioName + " 音乐文件");
            AudioList.Add(audioSource);
            return;
        }

        // The controller is added once per object and reused. Init passes it this system and the
        // new clip name each time the source is taken.
        AudioSelfCtrl audioCtrl = audioSource.gameObject.GetComponent<AudioSelfCtrl>();
        if (audioCtrl == null)
        {
            audioCtrl = audioSource.gameObject.AddComponent<AudioSelfCtrl>();
        }
        audioCtrl.Init(this, audioName);
        audioSource.gameObject.SetActive(true);
        audioSource.clip = NameClipDict[audioName];
        audioSource.volume = volume;
        audioSource.Play();
        UsingAudioList.Add(audioSource);
    }

   

    /// <summary>
    /// 创建背景音乐 AudioSource
    /// </summary>
    private void CreateMusicSource()
    {
        GameObject obj = new GameObject("BGMusic");
        BGMusic = obj.AddComponent<AudioSource>();
        BGMusic.loop = true;
        obj.transform.parent = parentTran;
    }

    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayMusic(string musicName)
    {
        // With music turned off, the call returns without touching BGMusic, so any music already
        // playing keeps going.
        if (m_MGame.DM.playerData.MusicSetting == 0)
            return;

        if (!NameClipDict.ContainsKey(musicName))
        {
            Debug.LogError("没有找到 " + musicName + " 音乐文件");
            return;
        }
        BGMusic.clip = NameClipDict[musicName];
        BGMusic.Play();
    }

    /// <summary>
    /// 暂停背景音乐
    /// </summary>
    public void PauseMusic()
    {
        if (BGMusic.isPlaying)
        {
            BGMusic.Pause();
        }
    }

    /// <summary>
    /// 继续背景音乐
    /// </summary>
    public void UnPauseMusic()
    {
        // Called whatever the state, unlike pause and stop, which check isPlaying first.
        BGMusic.UnPause();
    }

    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopMusic()
    {
        if (BGMusic.isPlaying)
        {
            BGMusic.Stop();
        }
    }

    /// <summary>
    /// 改变音乐的音量大小
    /// </summary>
    public void SetMusicVolume(float volume)
    {
        BGMusic.volume = volume;
    }


    public override void Release()
    {
        // Only idle sources in AudioList are destroyed. Sources in UsingAudioList, BGMusic and the
        // parent object are left as they are.
        if (AudioList != null)
        {
            while (AudioList.Count > 0)
            {
                AudioSource audio = AudioList[0];
                if (audio.gameObject != null)
                {
                    GameObject.Destroy(audio.gameObject);
                }
                AudioList.RemoveAt(0);
            }
        }
    }
}
