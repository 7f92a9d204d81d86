// Stand-in for the Unity player loop (Unity is not rebuilt here). Engine is this stand-in's own
// entry point, not a Unity type: a host calls Engine.Step once a frame with a fixed frame time and
// sets the pointer; Time, Input, Screen and Debug read what it keeps.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    interface ITick
    {
        void Tick(float deltaTime);
    }

    public static class Engine
    {
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<ITick> ticking = new List<ITick>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Queue<Action> pendingCalls = new Queue<Action>();

        /// <summary>Empties the scene and starts the clock, input and PlayerPrefs anew (a fresh player).</summary>
        public static void Reset(string playerPrefsPath = null)
        {
            roots.Clear();
            behaviours.Clear();
            ticking.Clear();
            pendingDestroy.Clear();
            pendingCalls.Clear();
            Time.Reset();
            Input.Reset();
            DG.Tweening.DOTween.KillAll();
            Resources.ClearCache();
            PlayerPrefs.Open(playerPrefsPath);
        }

        /// <summary>One frame: pending calls, Start, Update, coroutines, tweens, animations,
        /// LateUpdate, then the objects destroyed during the frame go.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            while (pendingCalls.Count > 0) Guarded(pendingCalls.Dequeue());
            MonoBehaviour[] current = behaviours.ToArray();
            foreach (MonoBehaviour mb in current)
            {
                if (mb.started || !mb.isActiveAndEnabled || mb.destroyed) continue;
                mb.started = true;
                mb.Call("Start");
            }
            foreach (MonoBehaviour mb in current)
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.Call("Update");
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.coroutines.Count > 0 && !mb.destroyed) mb.StepCoroutines();
            DG.Tweening.DOTween.Step(Time.deltaTime);
            foreach (ITick t in ticking.ToArray()) Guarded(() => t.Tick(Time.deltaTime));
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && mb.isActiveAndEnabled && !mb.destroyed) mb.Call("LateUpdate");
            ProcessDestroys();
            Input.EndFrame();
            PlayerPrefs.Flush();
        }

        /// <summary>Runs the engine's own call; an exception in the game's code is logged and the
        /// frame goes on, as in Unity.</summary>
        internal static void Guarded(Action call)
        {
            try { call(); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>Runs the call at the start of the next frame, on the game's own thread, as
        /// Unity delivers messages from the platform.</summary>
        public static void Post(Action call) { pendingCalls.Enqueue(call); }

        internal static void Register(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }

        internal static void Unroot(GameObject go) { roots.Remove(go); }

        internal static bool IsInScene(GameObject go) { return roots.Contains(go); }

        internal static IEnumerable<GameObject> Roots() { return roots.ToArray(); }

        internal static IEnumerable<GameObject> AllSceneObjects()
        {
            var stack = new Stack<Transform>();
            for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i].transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                yield return t.gameObject;
                for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
            }
        }

        internal static void Track(MonoBehaviour mb) { behaviours.Add(mb); }

        internal static void StartTicking(ITick t) { if (!ticking.Contains(t)) ticking.Add(t); }

        internal static void StopTicking(ITick t) { ticking.Remove(t); }

        /// <summary>Destroyed objects go at the end of the frame, as in Unity.</summary>
        internal static void ScheduleDestroy(Object obj) { pendingDestroy.Add(obj); }

        static void ProcessDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) go.ActivationChanged(false, true);
                DestroyTree(go);
                if (go.transform.parent != null) go.transform.parent.DetachChild(go.transform);
                roots.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.isActiveAndEnabled && mb.awoken) mb.Call("OnDisable");
                    mb.StopAllCoroutines();
                    if (mb.awoken) mb.Call("OnDestroy");
                    behaviours.Remove(mb);
                }
                if (c is ITick t) ticking.Remove(t);
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.awoken) mb.Call("OnDestroy");
                    behaviours.Remove(mb);
                }
                if (c is ITick t) ticking.Remove(t);
                c.destroyed = true;
            }
            for (int i = 0; i < go.transform.childCount; i++) DestroyTree(go.transform.GetChild(i).gameObject);
            go.destroyed = true;
        }

        /// <summary>Where the pointer is on the screen, in pixels, and whether it is pressed.</summary>
        public static void SetPointer(Vector3 screenPosition, bool pressed)
        {
            Input.mousePosition = screenPosition;
            Input.pressed = pressed;
        }

    }

    /// <summary>Game time: it runs at timeScale (0 pauses it); the unscaled frame time goes on.</summary>
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Reset() { deltaTime = unscaledDeltaTime = time = 0; frameCount = 0; timeScale = 1f; }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public enum KeyCode { None = 0, A = 97 }

    public static class Input
    {
        internal static bool pressed;
        static bool pressedBefore;
        static bool down;

        public static Vector3 mousePosition { get; internal set; }

        internal static void Reset()
        {
            pressed = pressedBefore = down = false;
            mousePosition = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            down = pressed && !pressedBefore;
        }

        internal static void EndFrame() { pressedBefore = pressed; }

        public static bool GetMouseButtonDown(int button) { return button == 0 && down; }

        public static bool GetMouseButton(int button) { return button == 0 && pressed; }

        /// <summary>The device has no keyboard (its back key comes as a platform message).</summary>
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public static class Screen
    {
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
    }

    public static class Debug
    {
        /// <summary>Where the log goes (stand-in only): standard error, so a host's printout stays its own.</summary>
        public static System.IO.TextWriter Output = Console.Error;

        public static void Log(object message) { Output.WriteLine(message); }

        public static void LogWarning(object message) { Output.WriteLine("Warning: " + message); }

        public static void LogError(object message) { Output.WriteLine("Error: " + message); }

        public static void LogException(Exception exception) { Output.WriteLine("Exception: " + exception); }
    }
}
