// Stand-ins for Unity's built-in components and assets (Unity is not rebuilt here; nothing is
// drawn or heard): renderers and sprites, the orthographic camera, 2D colliders, animators,
// particle systems and audio, each keeping the state the game reads and counting its time.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The rect and pivot arguments are ignored and only a name is kept here, whereas a
            // sprite made by Unity's Sprite.Create keeps that rect and pivot.
            return new Sprite { name = texture == null ? "sprite" : texture.name };
        }
    }

    public class Texture2D : Object
    {
        Color32[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public int width { get; private set; }
        public int height { get; private set; }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }

        /// <summary>
        /// Apply does nothing in this stub; in Unity it uploads the pixels set since the last Apply
        /// to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Font : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }

        public string text { get; private set; }
    }

    public class RuntimeAnimatorController : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class ParticleSystemRenderer : Renderer { }

    public class SpriteMask : Behaviour
    {
        public Sprite sprite;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        /// <summary>The enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.AllSceneObjects())
                {
                    if (go.tag != "MainCamera" || !go.activeInHierarchy) continue;
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // Only the camera's position and orthographicSize enter the mapping here, in both
            // directions, and its rotation is ignored, whereas Unity maps through the camera's
            // full transform, rotation included.
            Vector3 c = transform.position;
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
        }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        public int value;

        public static implicit operator int(LayerMask m) { return m.value; }

        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }

        /// <summary>The layer's number; a name not seen before takes the next user layer (8 on).</summary>
        public static int NameToLayer(string layerName)
        {
            // A name not yet known is added and gets a new layer number here, whereas Unity's
            // NameToLayer returns -1 for a layer that is not defined. GetMask below therefore sets
            // a bit for every name it is given.
            int i = names.IndexOf(layerName);
            if (i >= 0) return i;
            names.Add(layerName);
            return names.Count - 1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public class Collider2D : Behaviour
    {
        internal virtual bool OverlapPoint(Vector2 p) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        public Vector2 offset = Vector2.zero;

        internal override bool OverlapPoint(Vector2 p)
        {
            Vector3 s = transform.lossyScale;
            Vector3 c = transform.TransformPoint(offset);
            // The box stays axis-aligned here: rotation moves its centre through TransformPoint
            // but does not turn the box, whereas Unity's BoxCollider2D turns with its transform.
            float hw = Math.Abs(size.x * s.x) / 2f, hh = Math.Abs(size.y * s.y) / 2f;
            return p.x >= c.x - hw && p.x <= c.x + hw && p.y >= c.y - hh && p.y <= c.y + hh;
        }
    }

    public static class Physics2D
    {
        /// <summary>The first enabled collider on a layer in the mask that holds the point.</summary>
        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (GameObject go in Engine.AllSceneObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Collider2D c in go.GetComponents<Collider2D>())
                    if (c.enabled && c.OverlapPoint(point)) return c;
            }
            return null;
        }
    }

    public struct AnimatorStateInfo
    {
        internal float time;

        public float normalizedTime { get { return time / Animator.StateLength; } }
    }

    /// <summary>Keeps the state it was told to play and how long that state has played; every
    /// state lasts StateLength seconds.</summary>
    public class Animator : Behaviour, ITick
    {
        internal const float StateLength = 1f;
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        float stateTime;

        public RuntimeAnimatorController runtimeAnimatorController;

        public string CurrentState { get; private set; } = "Idle";

        public bool isInitialized { get { return gameObject.activeInHierarchy && runtimeAnimatorController != null; } }

        public void Play(string stateName)
        {
            CurrentState = stateName;
            stateTime = 0f;
            Engine.StartTicking(this);
        }

        /// <summary>
        /// The value is only stored here and never changes CurrentState, whereas in Unity a
        /// parameter can drive the controller's transitions.
        /// </summary>
        public void SetBool(string name, bool value) { bools[name] = value; }

        /// <summary>
        /// layerIndex is ignored, so every layer reports the same single state, whereas Unity keeps
        /// a state for each layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { time = stateTime }; }

        internal override void OnEnabledChanged()
        {
            if (enabled) { stateTime = 0f; Engine.StartTicking(this); }
        }

        /// <summary>As Unity does when the object is deactivated (keepAnimatorStateOnDisable off).</summary>
        internal void ReturnToDefaultState() { CurrentState = "Idle"; stateTime = 0f; }

        void ITick.Tick(float dt)
        {
            if (enabled && gameObject.activeInHierarchy) stateTime += dt;
        }
    }

    /// <summary>Plays for `duration` seconds (or until Stop when it loops), then is no longer playing.</summary>
    public class ParticleSystem : Component, ITick
    {
        float playedTime;

        public float duration = 1f;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            playedTime = 0f;
            Engine.StartTicking(this);
        }

        void ITick.Tick(float dt)
        {
            if (!isPlaying || !gameObject.activeInHierarchy) return;
            playedTime += dt;
            if (playedTime >= duration) isPlaying = false;
        }
    }

    /// <summary>A clip's name and length in seconds; the sound itself is not kept.</summary>
    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    /// <summary>Plays a clip in game time: a clip that does not loop stops after its length.</summary>
    public class AudioSource : Behaviour, ITick
    {
        bool paused;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        public float time { get; private set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            time = 0f;
            paused = false;
            isPlaying = clip != null;
            Engine.StartTicking(this);
        }

        public void Pause()
        {
            if (isPlaying) paused = true;
            isPlaying = false;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            isPlaying = true;
        }

        public void Stop()
        {
            paused = false;
            isPlaying = false;
            time = 0f;
        }

        void ITick.Tick(float dt)
        {
            if (!isPlaying || !gameObject.activeInHierarchy) return;
            // The playback time advances by the scaled frame time that Engine.Step passes in, so
            // timeScale 0 halts it here, whereas Unity's audio plays on in real time whatever
            // Time.timeScale is.
            time += dt;
            if (time < clip.length) return;
            if (loop) time -= clip.length;
            else { isPlaying = false; time = 0f; }
        }
    }
}
