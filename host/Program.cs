// Does Unity's part for the game: makes the GameLoop object, steps frames at a fixed frame time,
// moves the pointer over board cells, presses UI buttons, delivers Android messages, and prints
// what the screen shows.
//   dotnet run --project host -- [--seed N] [--prefs FILE] < commands
// Commands, one a line: step N | wait SECONDS | press ROW COL | drag ROW COL | release |
//   button NAME (a path such as RevivePanelUI/VideoBtn also works) | message JSON | print
// Without commands it runs a few seconds and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the game without the engine's editor: Main reads a seed and an optional prefs path from
/// argument pairs, resets Engine, seeds Random and creates the GameLoop object, then runs the text
/// commands from redirected input in order. Each command that acts on the game ends by stepping at
/// least one frame of FrameTime through Frames, so its effects land before the next command.
/// Pointer places the pointer on a board cell through the main camera, Press clicks a Button found
/// by name, and Print reads the MatchGameSubSystemMgr singleton to show the level, open panels,
/// player and board. Main returns 2 at the first unknown command and 0 otherwise.
/// </summary>
static class Program
{
    /// <summary>
    /// Seconds per frame, so "wait 5" becomes 250 steps.
    /// </summary>
    const float FrameTime = 0.02f;

    static int Main(string[] args)
    {
        int seed = 1;
        string prefs = null;
        // Arguments are read as flag and value pairs; an unknown flag is skipped with its value,
        // and a last flag without a value is ignored.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--seed") seed = int.Parse(args[i + 1]);
            else if (args[i] == "--prefs") prefs = args[i + 1];
        }
        // The reset and the seed come before the GameLoop object is created, so everything its
        // Awake builds already sees them.
        Engine.Reset(prefs);
        UnityEngine.Random.InitState(seed);
        new GameObject("GameLoop").AddComponent<GameLoop>();

        // Without redirected input the empty string splits into one blank line, which the filter
        // drops, so the default commands run.
        List<string> commands = (Console.IsInputRedirected ? Console.In.ReadToEnd() : string.Empty).Split('\n').Where(l => l.Trim().Length > 0).ToList();
        if (commands.Count == 0) commands = new List<string> { "wait 5", "print" };
        foreach (string raw in commands)
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // Splits only at the first space, so a message's JSON keeps its own spaces.
            string[] p = line.Split(' ', 2);
            string arg = p.Length > 1 ? p[1].Trim() : string.Empty;
            switch (p[0])
            {
                case "step": Frames(int.Parse(arg)); break;
                // The time is read with the invariant culture and rounded to whole frames;
                // Math.Round rounds half to even, so "wait 0.05" gives 2.5 and then 2 frames.
                case "wait": Frames((int)Math.Round(float.Parse(arg, CultureInfo.InvariantCulture) / FrameTime)); break;
                case "press": Pointer(arg, true); break;
                // A drag is a press on another cell: the pointer stays down and moves there.
                case "drag": Pointer(arg, true); break;
                // Lets go at the last pointer position.
                case "release": Engine.SetPointer(Input.mousePosition, false); Frames(1); break;
                case "button": Press(arg); break;
                // Sent to the object named SDKMsgHandle that GameLoop.Awake creates; one frame
                // follows so its effect shows.
                case "message": AndroidJavaClass.UnitySendMessage("SDKMsgHandle", "OnSDKMessage", arg); Frames(1); break;
                case "print": Print(); break;
                default: Console.WriteLine("unknown command: " + line); return 2;
            }
        }
        // PlayerPrefs are saved only on this path; the return for an unknown command skips it.
        PlayerPrefs.Save();
        return 0;
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Step(FrameTime);
    }

    /// <summary>The pointer over a cell's centre, pressed, for one frame.</summary>
    static void Pointer(string arg, bool pressed)
    {
        // Expects "ROW COL" as two integers with one space between them.
        int[] rc = arg.Split(' ').Select(int.Parse).ToArray();
        Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(rc[0], rc[1]);
        if (square == null) { Console.WriteLine("no square at " + arg); return; }
        // The pointer goes to the screen point of the square's world centre.
        Engine.SetPointer(Camera.main.WorldToScreenPoint(square.transform.position), pressed);
        Frames(1);
    }

    static void Press(string name)
    {
        GameObject go = GameObject.Find(name);
        Button button = go == null ? null : go.GetComponent<Button>();
        // A button that exists but is not interactable is reported as missing and not clicked.
        if (button == null || !button.interactable) { Console.WriteLine("no button " + name + " on the screen"); return; }
        button.onClick.Invoke();
        Frames(1);
    }

    static void Print()
    {
        MatchGameSubSystemMgr mgr = MatchGameSubSystemMgr.Instance;
        LevelSystem level = mgr.LevelSystem;
        LevelData data = mgr.DM.curLevelData;
        MainPanelUI hud = mgr.MainPanelUI;
        // GameLoop.Start leaves the level unplayed when no file loads, so nothing from the level
        // is read here.
        if (data == null) { Console.WriteLine("level {0} has no level file", mgr.curPlayingLevel); return; }
        Console.WriteLine("level {0}  state {1}  input {2}  score {3}  {4} {5}", mgr.curPlayingLevel, level.GameState,
            level.isAllowCheckInput ? "allowed" : "off", hud.ScoreText.text, data.moves != 0 ? "moves" : "time", hud.MoveText.text);
        // Item 1 shows as its colour; any other item shows its ID, with ":colour" only when the
        // colour is 0 or more.
        Console.WriteLine("targets: " + string.Join(", ", level.targetNumDic.Select(t =>
            (t.Key.itemID == 1 ? "colour " + t.Key.color : "item " + t.Key.itemID + (t.Key.color >= 0 ? ":" + t.Key.color : "")) + " left " + t.Value)));
        var panels = new List<string>();
        foreach (Component panel in new Component[] { mgr.PromptWordPanelUI, mgr.TargetPromptPanelUI, mgr.TapToSkipPanelUI, mgr.GuideMaskPanelUI,
            mgr.ToolUsingMaskPanelUI, mgr.PausePanelUI, mgr.RevivePanelUI, mgr.FailPanelUI, mgr.SuccessPanelUI, mgr.TurntablePanelUI,
            mgr.EvaluatePanelUI, mgr.LifeShopPanelUI, mgr.RewardDoublePanelUI, mgr.ShopClosePopPanelUI, mgr.LevelPromptPanelUI,
            mgr.NewShopPanelUI, mgr.DiscountPackagePanelUI, mgr.HalloweenPanelUI })
        {
            // Only panels whose own root is active are listed.
            if (!panel.gameObject.activeSelf) continue;
            string texts = string.Join(" ", Texts(panel.transform).Where(t => t.Length > 0));
            string buttons = string.Join(" ", panel.GetComponentsInChildren<Button>().Where(b => b.gameObject.activeInHierarchy).Select(b => b.name));
            panels.Add(panel.name + (texts.Length > 0 ? " \"" + texts + "\"" : "") + (buttons.Length > 0 ? " [" + buttons + "]" : ""));
        }
        Console.WriteLine("panels: " + (panels.Count == 0 ? "none" : string.Join(", ", panels)));
        PlayerData player = mgr.DM.playerData;
        Console.WriteLine("player: level {0} stars {1} lives {2} coins {3} tools 3:{4} 4:{5} 5:{6}", player.Level, player.Stars, player.Life,
            player.Coins, player.GetKnapTool(3), player.GetKnapTool(4), player.GetKnapTool(5));
        Console.WriteLine("board (bottom/middle/top as id:colour^hp, #count of a timed bomb, ! a hint playing):");
        // Every column is 9 characters wide, the same as the padded cells below.
        Console.WriteLine("     " + string.Concat(Enumerable.Range(0, data.col).Select(c => c.ToString().PadRight(9))));
        for (int r = 0; r < data.row; r++)
        {
            var cells = new List<string>();
            for (int c = 0; c < data.col; c++) cells.Add(Cell(level.GetSquare(r, c)).PadRight(9));
            Console.WriteLine(r.ToString().PadLeft(3) + "  " + string.Concat(cells).TrimEnd());
        }
    }

    static IEnumerable<string> Texts(Transform t)
    {
        // Texts on objects inactive in the hierarchy are skipped; the walk is depth first, so
        // texts appear in hierarchy order.
        foreach (Text text in t.gameObject.GetComponents<Text>()) if (t.gameObject.activeInHierarchy) yield return text.text;
        for (int i = 0; i < t.childCount; i++)
            foreach (string s in Texts(t.GetChild(i))) yield return s;
    }

    static string Cell(Square square)
    {
        // "--" marks a cell with no square, while "." marks a square with no items.
        if (square == null) return "--";
        var parts = new List<string>();
        for (int layer = 1; layer <= 3; layer++)
        {
            if (!square.IsHaveItem(layer)) continue;
            Item item = square.ItemsDic[layer];
            bool prompting = item.animator != null && item.animator.CurrentState.StartsWith("prompt");
            // For example, item 8 with no colour and HP 2 reads "8^2", and item 3 with colour 4,
            // HP 1 and a count of 5 reads "3:4#5".
            parts.Add(item.ID + (item.Color >= 0 ? ":" + item.Color : "") + (item.HP > 1 ? "^" + item.HP : "") + (item.ID == 3 ? "#" + item.OtherValue : "") + (prompting ? "!" : ""));
        }
        return parts.Count == 0 ? "." : string.Join("/", parts);
    }
}
