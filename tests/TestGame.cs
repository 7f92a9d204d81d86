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
    /// What the game logged (Debug), since the last start.
    /// </summary>
    public static StringWriter Log = new StringWriter();

    /// <summary>
    /// A new player (or the one the file keeps) starts the game on its level (or the level given),
    /// until play begins.
    /// </summary>
    public static MatchGameSubSystemMgr Start(string prefsFile = null, int seed = 1, int level = 0)
    {
        Engine.Reset(prefsFile);
        Log = new StringWriter();
        UnityEngine.Debug.Output = Log;
        UnityEngine.Random.InitState(seed);
        if (level > 0) PlayerPrefs.SetInt("Level", level);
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

    /// <summary>
    /// What the run printed as calls to the Android side.
    /// </summary>
    public static string Calls(Action run)
    {
        var calls = new StringWriter();
        AndroidJavaClass.Output = calls;
        try { run(); }
        finally { AndroidJavaClass.Output = Console.Out; }
        return calls.ToString();
    }

    public static Item Piece(int row, int col) { return Level.GetSquare(row, col).ItemsDic[2]; }

    /// <summary>
    /// Paints every piece a colour of its own, then the cells given one colour: a shape that
    /// matches only with itself.
    /// </summary>
    public static void Paint(int color, params (int row, int col)[] cells)
    {
        for (int r = 0; r < 9; r++)
            for (int c = 0; c < 9; c++)
                if (Level.GetSquare(r, c) != null && Level.GetSquare(r, c).IsHaveItem(2)) Piece(r, c).Color = 100 + r * 9 + c;
        foreach (var cell in cells) Piece(cell.row, cell.col).Color = color;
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
