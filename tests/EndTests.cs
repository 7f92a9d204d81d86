/*
 * Plays levels to their end and checks what follows: the bonus time that spends leftover moves
 * after a win, the skip that ends it, stars, the turntable prize and evaluation prompt, the revive
 * panel after a loss, and a timed level's countdown. WinLevelFive makes the winning swap.
 * WinLevelFiveAndSkip adds the wait for the skip panel and the press on skip. LoseLevelSeven makes
 * the losing swap and waits for the revive panel. TestGame.Calls runs an action and returns the
 * calls made during it as text, which the tests search.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 8-10: a win with bonus time, a loss with its revive, a timed level; and their rules.
/// </summary>
public class EndTests
{
    static void WinLevelFive()
    {
        // One swap wins level 5; the hard-level test uses it on level 6 as well.
        TestGame.Drag(3, 2, 4, 2);
    }

    /// <summary>
    /// Wins level five and skips its bonus time as it starts; gives the score before the skip.
    /// </summary>
    static int WinLevelFiveAndSkip(MatchGameSubSystemMgr mgr)
    {
        WinLevelFive();
        Assert.True(TestGame.Wait(3f, () => Showing(mgr.TapToSkipPanelUI)));
        // Read before the skip so callers can measure what skipping adds.
        int score = TestGame.Level.CurTotalScore;
        mgr.TapToSkipPanelUI.SkipBtn.onClick.Invoke();
        return score;
    }

    static bool Showing(PanelUI panel) { return panel.gameObject.activeSelf; }

    [Fact]
    public void WinTurnsMovesLeftIntoToolsThenRecordsTheWin()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start(level: 5);
        string calls = TestGame.Calls(() =>
        {
            WinLevelFive();
            Assert.True(TestGame.Wait(3f, () => Showing(mgr.TapToSkipPanelUI)));
            // Bonus time spends every remaining move before the success panel appears.
            Assert.True(TestGame.Wait(10f, () => TestGame.Level.CurRemainMoves == 0));
            Assert.True(TestGame.Wait(30f, () => Showing(mgr.SuccessPanelUI)));
        });

        // The winning swap's 60 points plus at least 1000 for each of the 4 moves left over.
        Assert.True(TestGame.Level.CurTotalScore >= 60 + 4 * 1000);
        Assert.Equal(FairyGameState.Win, BattleFairyController.Instance.CurState);
        Assert.False(Showing(mgr.TapToSkipPanelUI));
        Assert.False(Showing(mgr.TurntablePanelUI));
        // The win moves the player on from level 5 to 6.
        Assert.Equal(6, mgr.DM.playerData.Level);
        // The stars saved are the ones the final score earns.
        Assert.Equal(SuccessPanelUI.GetStars(TestGame.Level.CurTotalScore, mgr.DM.curLevelData.starsTargetDic), mgr.DM.playerData.Stars);
        // The recorded call carries intValue 5, the level just won.
        Assert.Contains("UnityCall(30, {\"ID\":0,\"intValue\":5,\"stringValue\":\"\"})", calls);
    }

    [Fact]
    public void BonusTimeEndsWhenMovesLeftOutnumberThePieces()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start(level: 903);
        TestGame.Drag(0, 2, 1, 2);                        // 29 moves left, 18 cells
        // The success panel must arrive within 60 seconds, even though the 29 moves outnumber the
        // 18 cells.
        Assert.True(TestGame.Wait(60f, () => Showing(mgr.SuccessPanelUI)));
    }

    [Fact]
    public void SkipStopsBonusTimeAndCreditsTheMovesLeft()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start(level: 5);
        int score = WinLevelFiveAndSkip(mgr);
        Assert.True(TestGame.Wait(3f, () => Showing(mgr.SuccessPanelUI)));
        // Skipping credits 1800 for each move left instead of playing them out: 4 moves add 7200.
        Assert.Equal(score + 4 * 1800, TestGame.Level.CurTotalScore);
    }

    [Fact]
    public void StarsCountTheStarScoresReached()
    {
        var starScores = new System.Collections.Generic.Dictionary<int, int> { { 1, 500 }, { 2, 3000 }, { 3, 6000 } };
        // Thresholds are inclusive: 499 gives 0, 500 gives 1, 2999 gives 1, 3000 gives 2, 9000
        // gives 3.
        Assert.Equal(new[] { 0, 1, 1, 2, 3 }, new[] { 499, 500, 2999, 3000, 9000 }.Select(s => SuccessPanelUI.GetStars(s, starScores)));
        // All thresholds at 0 give no stars, even for a high score.
        Assert.Equal(0, SuccessPanelUI.GetStars(9000, new System.Collections.Generic.Dictionary<int, int> { { 1, 0 }, { 2, 0 }, { 3, 0 } }));
    }

    [Fact]
    public void HardLevelGivesItsTurntablePrizeOnlyOnTheFirstWinAndAsksForEvaluation()
    {
        string prefs = TestGame.NewPrefsFile();
        MatchGameSubSystemMgr mgr = TestGame.Start(prefs, level: 6);
        WinLevelFiveAndSkip(mgr);
        // The first win of level 6 shows the turntable together with the evaluation prompt and
        // gives one of bag tool 3.
        Assert.True(TestGame.Wait(8f, () => Showing(mgr.TurntablePanelUI)));
        Assert.True(Showing(mgr.EvaluatePanelUI));
        Assert.Equal(1, mgr.DM.playerData.GetKnapTool(3));
        TestGame.Wait(0.1f);

        // A second win on the same prefs still asks for evaluation, but the turntable stays hidden
        // for two more seconds and the tool count stays at 1.
        mgr = TestGame.Start(prefs, level: 6);
        WinLevelFiveAndSkip(mgr);
        Assert.True(TestGame.Wait(8f, () => Showing(mgr.EvaluatePanelUI)));
        TestGame.Wait(2f);
        Assert.False(Showing(mgr.TurntablePanelUI));
        Assert.Equal(1, mgr.DM.playerData.GetKnapTool(3));
        File.Delete(prefs);
    }

    static void LoseLevelSeven(MatchGameSubSystemMgr mgr)
    {
        TestGame.Drag(4, 1, 5, 1);
        Assert.True(TestGame.Wait(8f, () => Showing(mgr.RevivePanelUI)));
        // The fairy shows the Fail state once the revive panel is up.
        Assert.Equal(FairyGameState.Fail, BattleFairyController.Instance.CurState);
    }

    [Fact]
    public void GivingUpShowsTheFailScreenAndCostsALife()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start(level: 7);
        string calls = TestGame.Calls(() =>
        {
            LoseLevelSeven(mgr);
            mgr.RevivePanelUI.CloseBtn.onClick.Invoke();
            TestGame.Wait(0.1f);
        });
        Assert.True(Showing(mgr.FailPanelUI));
        // Giving up costs a life: 5 becomes 4.
        Assert.Equal(4, mgr.DM.playerData.Life);
        // The recorded call carries intValue 7, the level lost.
        Assert.Contains("UnityCall(29, {\"ID\":0,\"intValue\":7,\"stringValue\":\"\"})", calls);
    }

    [Fact]
    public void WatchedVideoAddsMovesAndPlayGoesOn()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start(level: 7);
        LoseLevelSeven(mgr);
        string calls = TestGame.Calls(() =>
        {
            mgr.RevivePanelUI.VideoBtn.onClick.Invoke();
            // Sends the JSON message a finished video would bring to the OnSDKMessage handler of
            // SDKMsgHandle.
            AndroidJavaClass.UnitySendMessage("SDKMsgHandle", "OnSDKMessage", "{\"ID\":20,\"intValue\":20,\"stringValue\":\"video\"}");
            TestGame.Wait(0.1f);
        });
        Assert.Contains("UnityCall(3, {\"ID\":0,\"intValue\":0,\"stringValue\":\"main\"})", calls);
        // The revive sets the moves to REVIVE_MOVES, returns to Playing, and accepts input again.
        Assert.Equal(RevivePanelUI.REVIVE_MOVES, TestGame.Level.CurRemainMoves);
        Assert.Equal(GameState.Playing, TestGame.Level.GameState);
        Assert.True(TestGame.Level.isAllowCheckInput);
        Assert.False(Showing(mgr.RevivePanelUI));
    }

    [Fact]
    public void CountdownReportsTheTimeLeftAndEndsLikeMovesDo()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start(level: 8);
        // On timed level 8 the move text shows the seconds left: 20 at the start, 15 after five
        // seconds.
        Assert.Equal("20", mgr.MainPanelUI.MoveText.text);
        TestGame.Wait(5f);
        Assert.Equal(15, TestGame.Level.CurRemainTime);
        Assert.Equal(TestGame.Level.timer.remainTime, TestGame.Level.CurRemainTime);
        Assert.Equal("15", mgr.MainPanelUI.MoveText.text);
        // Running out of time brings up the revive panel, as running out of moves does, within the
        // 20 seconds left.
        Assert.True(TestGame.Wait(20f, () => Showing(mgr.RevivePanelUI)));
        Assert.True(TestGame.Level.TimeOver);
    }

    [Fact]
    public void ClearedTimePieceAddsItsSeconds()
    {
        TestGame.Start(level: 8);
        // Piece ID 21 sits at 6,4; the double tap at 6,0 is expected to clear it.
        Assert.Equal(21, TestGame.Piece(6, 4).ID);
        int before = TestGame.Level.CurRemainTime;
        TestGame.Pointer(6, 0, true);
        TestGame.Pointer(6, 0, false);
        TestGame.Pointer(6, 0, true);
        TestGame.Pointer(6, 0, false);
        TestGame.Wait(1f);
        // The added seconds minus the one-second wait, checked loosely as 4 to 5 over the time
        // before.
        Assert.InRange(TestGame.Level.CurRemainTime, before + 4, before + 5);
    }
}
