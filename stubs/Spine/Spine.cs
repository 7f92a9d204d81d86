// Stand-in for the Spine runtime (Spine and Spine.Unity; nothing is drawn here): a
// SkeletonAnimation whose AnimationState plays named animations in game time. Every animation
// lasts AnimationLength seconds; a track that does not loop raises its entry's Complete once when
// that time has passed.
using UnityEngine;

namespace Spine
{
    public class TrackEntry
    {
        internal float time;

        public TrackEntry(string animationName, bool loop)
        {
            AnimationName = animationName;
            Loop = loop;
        }

        public string AnimationName { get; private set; }
        public bool Loop { get; private set; }

        public event AnimationState.TrackEntryDelegate Complete;

        internal void RaiseComplete() { Complete?.Invoke(this); }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public const float AnimationLength = 1f;
        readonly System.Collections.Generic.Dictionary<int, TrackEntry> tracks = new System.Collections.Generic.Dictionary<int, TrackEntry>();

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            var entry = new TrackEntry(animationName, loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        internal void Update(float dt)
        {
            foreach (TrackEntry e in new System.Collections.Generic.List<TrackEntry>(tracks.Values))
            {
                float before = e.time;
                e.time += dt;
                if (!e.Loop && before < AnimationLength && e.time >= AnimationLength) e.RaiseComplete();
            }
        }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        readonly AnimationState state = new AnimationState();

        public AnimationState AnimationState { get { return state; } }

        void Update() { state.Update(Time.deltaTime); }
    }
}
