/*
 * Each test drives the whole game through TestGame: a reset engine, a GameLoop object and fixed
 * 0.02 s frames, then checks on the manager, the level system, read level data or captured output.
 * Tests that only read level files call Engine.Reset first, so the reader starts from fresh state.
 * Tests that play go through TestGame.Start, which returns once the level is Playing and accepts
 * input. The tests share static singletons and Debug.Output, which is why TestGame's assembly
 * attribute runs them one at a time.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 1-3: the start, reading a level file, bringing up the board; and the rules they rest on.
/// </summary>
public class StartTests
{
    [Fact]
    public void StartPlaysThePlayersLevelWithEverySystemUp()
    {
        MatchGameSubSystemMgr mgr = null;
        // mgr is assigned inside the lambda so that Calls captures every Android-side call made
        // during the whole start.
        string calls = TestGame.Calls(() => mgr = TestGame.Start());

        Assert.NotNull(GameLoop.Instance);
        Assert.All(new object[] { mgr.TimeSystem, mgr.GameEventSystem, mgr.DM, mgr.DM.playerData, mgr.AchievementSystem, mgr.ActivitySystem,
            mgr.AudioSourceSystem, mgr.EffectSystem, mgr.AssetsSystem, mgr.FaceBookSDKSystem, mgr.ShoppingSystem, mgr.AISystem, mgr.LevelSystem,
            SDKMsgHandle.Instance, BattleFairyController.Instance }, Assert.NotNull);
        Assert.Equal(1, mgr.curPlayingLevel);
        Assert.Equal("Game_Battle", mgr.curSceneName);
        Assert.True(mgr.FirstStartCompletted);
        Assert.Equal(GameState.Playing, TestGame.Level.GameState);
        Assert.True(TestGame.Level.isAllowCheckInput);
        // The expected text must match exactly, including the order of the JSON fields.
        Assert.Contains("UnityCall(28, {\"ID\":0,\"intValue\":1,\"stringValue\":\"\"})", calls);
    }

    [Fact]
    public void LevelWithoutAFileIsLoggedAndNotPlayed()
    {
        // TestGame.Start is not used here because its wait condition reads Level.GameState, and
        // Level stays null for a level without a file. So the test does the reset, log capture and
        // GameLoop creation itself.
        Engine.Reset();
        var log = new StringWriter();
        UnityEngine.Debug.Output = log;
        // This is set after Engine.Reset so that the fresh prefs hold the missing level when
        // GameLoop starts.
        PlayerPrefs.SetInt("Level", 999);
        string calls = TestGame.Calls(() =>
        {
            new GameObject("GameLoop").AddComponent<GameLoop>();
            // 0.1 s of 0.02 s frames is five engine steps.
            TestGame.Wait(0.1f);
        });

        Assert.Null(TestGame.Mgr.LevelSystem);
        Assert.Contains("Level 999 has no level file", log.ToString());
        Assert.DoesNotContain("UnityCall(28,", calls);
    }

    [Fact]
    public void LevelFileGivesSizesLimitsAndTargets()
    {
        Engine.Reset();
        LevelData data = null;
        // data goes in as null and the reader fills it through ref.
        new LevelDataReader().LoadLevelData(1, ref data);

        Assert.Equal(9, data.row);
        Assert.Equal(9, data.col);
        Assert.Equal(20, data.moves);
        Assert.Equal(6, data.colorProbDic.Count);
        Target target = Assert.Single(data.targetList);
        Assert.Equal(1, target.itemID);
        Assert.Equal(0, target.color);
        Assert.Equal(12, target.itemCount);
        // The star score thresholds are keyed 1 to 3, one key per star.
        Assert.Equal(new[] { 1000, 2500, 4000 }, new[] { data.starsTargetDic[1], data.starsTargetDic[2], data.starsTargetDic[3] });
        // On a 9x9 board, [4, 4] is the centre cell.
        Assert.Equal("*", data.symbolLayerArr[4, 4]);
    }

    [Fact]
    public void MissingLevelFileGivesNull()
    {
        Engine.Reset();
        // data starts non-null, so the Null assertion proves the reader overwrites the ref with
        // null.
        LevelData data = new LevelData();
        new LevelDataReader().LoadLevelData(999, ref data);
        Assert.Null(data);
    }

    [Fact]
    public void ObstacleTargetsAreCountedFromTheBoardsLayers()
    {
        Engine.Reset();
        LevelData data = null;
        new LevelDataReader().LoadLevelData(900, ref data);

        // Bubble stones C, D, G (the file says 1), but not the one under a tool nor the one on the
        // missing cell; locks on cells of the map (the file says 1), not on the missing cell.
        Assert.Equal(3, data.targetList.Find(t => t.itemID == 5).itemCount);
        Assert.Equal(3, data.targetList.Find(t => t.itemID == 8).itemCount);
        // A level with only obstacle targets has no score target.
        Assert.Equal(0, data.scoreTarget);
    }

    [Fact]
    public void StonesUnderAPieAreNotCounted()
    {
        Engine.Reset();
        LevelData data = null;
        new LevelDataReader().LoadLevelData(902, ref data);

        // Five stones, four of them on the pie's cells; the file has no [tool] layer.
        Assert.Equal(1, data.targetList.Find(t => t.itemID == 5).itemCount);
    }

    [Fact]
    public void OpenTrackWhoseEndsAreARowApartIsNoLoop()
    {
        Engine.Reset();
        LevelData data = null;
        new LevelDataReader().LoadLevelData(904, ref data);

        // 1,1 1,2 1,3 2,3 2,4 2,5: both ends face right, as an open track's ends do.
        List<RoadPoint> points = data.RoadDic[1].roadPointList;
        // roadDir 3 at both ends is the value the file's comment calls facing right.
        Assert.Equal(new[] { 3, 3 }, new[] { points[0].roadDir, points[points.Count - 1].roadDir });
    }

    [Fact]
    public void BoardWithoutASymbolLayerFillsFromAboveAndIceOfNoLayerHasOne()
    {
        TestGame.Start(level: 904);
        Assert.Equal(GameState.Playing, TestGame.Level.GameState);
        // i / 9 gives the row and i % 9 the column, so for example i = 40 is cell (4, 4). Layer 2
        // holds the piece.
        for (int i = 0; i < 81; i++)
            Assert.True(TestGame.Level.GetSquare(i / 9, i % 9).IsHaveItem(2));
        Item ice = TestGame.Level.GetSquare(3, 0).ItemsDic[1];
        // The ice in layer 1 has ID 10 and 1 HP.
        Assert.Equal(new[] { 10, 1 }, new[] { ice.ID, ice.HP });
        // Start replaces Log, so only this run's output is searched.
        Assert.DoesNotContain("Exception", TestGame.Log.ToString());
    }

    [Fact]
    public void BoardComesUpFullWithNoReadyMatch()
    {
        // The seed goes to Random.InitState, so this board comes out the same on every run.
        TestGame.Start(seed: 7);
        LevelSystem level = TestGame.Level;
        int pieces = 0;
        for (int r = 0; r < 9; r++)
        {
            for (int c = 0; c < 9; c++)
            {
                Square square = level.GetSquare(r, c);
                Assert.Equal(1, square.ItemsDic[2].ID);
                // Each piece sits exactly on its cell, so filling has finished by the time Start
                // returns.
                Assert.Equal(square.transform.position, square.ItemsDic[2].transform.position);
                pieces++;
            }
        }
        Assert.Equal(81, pieces);
        Assert.Empty(level.GetAllMatch());
        Assert.Equal(0, level.CurTotalScore);
        Assert.Equal(20, level.CurRemainMoves);
        // The panel text must agree with CurRemainMoves.
        Assert.Equal("20", TestGame.Mgr.MainPanelUI.MoveText.text);
    }

    [Fact]
    public void EventBusRefusesNoneAndSendsEachListenerItsEventsOnce()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        var got = new List<GameEventType>();
        CallBackFunction listener = e => got.Add(e.eventType);
        // The None registration and the second CoinChange registration must both have no effect.
        // The final assertion checks this.
        mgr.GameEventSystem.AddEventListener(GameEventType.None, listener);
        mgr.GameEventSystem.AddEventListener(GameEventType.CoinChange, listener);
        mgr.GameEventSystem.AddEventListener(GameEventType.CoinChange, listener);

        mgr.NotifyGameEvent(new GameEvent { eventType = GameEventType.None });
        // The coin change is expected to raise CoinChange through the bus.
        mgr.DM.playerData.Coins += 10;
        mgr.GameEventSystem.RemoveEventListener(GameEventType.CoinChange, listener);
        mgr.DM.playerData.Coins += 10;

        // One entry means the None dispatch reached no one, the duplicate add did not double
        // delivery, and removal stopped the second change.
        Assert.Equal(new[] { GameEventType.CoinChange }, got);
    }

    [Fact]
    public void TimerCallsBackOnceInGameTimeAndARemovedOneNever()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        int fired = 0, removedFired = 0;
        var countdown = new List<int>();
        GameEvent e = new GameEvent { eventType = GameEventType.LimitConditionChange, eventData = new IntEventData() };
        // This is a one-shot timer of 2.5 s whose tick callback records each countdown value from
        // the shared event data.
        mgr.TimeSystem.CreateTimer(2.5, () => fired++, false, ev => countdown.Add(((IntEventData)ev.eventData).numVal), e);
        Timer removed = mgr.TimeSystem.CreateTimer(1, () => removedFired++);
        removed.Remove();

        // 4 s is 200 frames, well past 2.5 s, so a timer that fired more than once would show up
        // in fired.
        TestGame.Wait(4f);

        Assert.Equal(1, fired);
        Assert.Equal(0, removedFired);
        Assert.Equal(new[] { 3, 2, 1, 0 }, countdown);
    }

    [Fact]
    public void SecondRunReadsWhatTheFirstStored()
    {
        string prefs = TestGame.NewPrefsFile();
        TestGame.Start(prefs).DM.playerData.Coins = 321;
        // The frames let the first run store the coins before the engine is reset.
        TestGame.Wait(0.1f);

        // Starting again with the same prefs file resets the engine but keeps the stored player.
        MatchGameSubSystemMgr again = TestGame.Start(prefs);
        Assert.Equal(321, again.DM.playerData.Coins);
        File.Delete(prefs);
    }
}
