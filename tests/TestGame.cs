using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as host/ does: a fresh engine and PlayerPrefs file, a GameLoop object, and
/// frames of a fixed time.
/// </summary>
static class TestGame
{
    public const float FrameTime = 0.02f;

    public static MatchGameSubSystemMgr Mgr { get { return MatchGameSubSystemMgr.Instance; } }
    public static LevelSystem Level { get { return Mgr.LevelSystem; } }

    public static string NewPrefsFile()
    {
        return Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");
    }

    /// <summary>
    /// A new player (or the one the file keeps) starts the game on its level, until play begins.
    /// </summary>
    public static MatchGameSubSystemMgr Start(string prefsFile = null, int seed = 1)
    {
        Engine.Reset(prefsFile);
        UnityEngine.Random.InitState(seed);
        new GameObject("GameLoop").AddComponent<GameLoop>();
        Wait(0.1f);
        Wait(10f, () => Level.GameState == GameState.Playing && Level.isAllowCheckInput);
        return Mgr;
    }

    /// <summary>
    /// Steps frames for the seconds given, or until the condition holds.
    /// </summary>
    public static bool Wait(float seconds, Func<bool> until = null)
    {
        for (float t = 0; t < seconds; t += FrameTime)
        {
            if (until != null && until()) return true;
            Engine.Step(FrameTime);
        }
        return until != null && until();
    }

    public static void Pointer(int row, int col, bool pressed)
    {
        Square square = Level.GetSquare(row, col);
        Engine.SetPointer(Camera.main.WorldToScreenPoint(square.transform.position), pressed);
        Engine.Step(FrameTime);
    }

    /// <summary>
    /// Drags the piece of one cell onto another, as a player's finger does.
    /// </summary>
    public static void Drag(int row1, int col1, int row2, int col2)
    {
        Pointer(row1, col1, true);
        Pointer(row2, col2, true);
        Engine.SetPointer(Input.mousePosition, false);
        Engine.Step(FrameTime);
    }
}
