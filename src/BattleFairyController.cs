using Spine;
using Spine.Unity;
using UnityEngine;

/// <summary>
/// The fairy beside the board (a Spine skeleton): it breathes while idle, attacks on long combos,
/// conjures the bag tools, and plays the win and fail of the level.
/// </summary>
public class BattleFairyController : MonoBehaviour
{
    public static BattleFairyController Instance;

    private SkeletonAnimation skeleton;

    public FairyGameState CurState { get; private set; }

    void Awake()
    {
        Instance = this;
        skeleton = GetComponent<SkeletonAnimation>();
        PlayGameFairyAni(FairyGameState.Idle);
    }

    /// <summary>
    /// Plays the state's animation (Idle loops) and calls back once it has played.
    /// </summary>
    public void PlayGameFairyAni(FairyGameState state, AnimationState.TrackEntryDelegate onComplete = null)
    {
        CurState = state;
        TrackEntry entry = skeleton.AnimationState.SetAnimation(0, state.ToString(), state == FairyGameState.Idle);
        if (onComplete != null)
        {
            entry.Complete += onComplete;
        }
    }

    /// <summary>
    /// The combo is over: an attack goes back to breathing.
    /// </summary>
    public void ResetSomeArgs()
    {
        if (CurState == FairyGameState.Attack)
        {
            PlayGameFairyAni(FairyGameState.Idle);
        }
    }
}
