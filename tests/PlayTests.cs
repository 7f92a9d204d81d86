/*
 * Exercises core play on prepared levels: swaps and refused swaps, match shapes, tools made from
 * bigger matches and fired by double tap, bag tools, hints, reshuffles and effects. Settle waits
 * for play, input and tool animation to go idle after each move. Colours records each cell as ID *
 * 10 + colour, so piece ID 2 with colour 3 reads 23, and any change on the board shows.
 * ClipsPlaying lists the clip names on active pooled audio sources. Prompting counts the pieces
 * whose animator is in a prompt state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 4-7 and 17: swaps and matches, special pieces and combos, bag tools, hints, effects.
/// </summary>
public class PlayTests
{
    static void Settle() { Assert.True(TestGame.Wait(15f, () => TestGame.Level.GameState == GameState.Playing && TestGame.Level.isAllowCheckInput && !TestGame.Level.ToolAniIsPlaying)); }

    static int[,] Colours()
    {
        var colours = new int[9, 9];
        for (int r = 0; r < 9; r++)
            for (int c = 0; c < 9; c++)
                colours[r, c] = TestGame.Piece(r, c).ID * 10 + TestGame.Piece(r, c).Color;
        return colours;
    }

    static List<string> ClipsPlaying()
    {
        var clips = new List<string>();
        foreach (Transform audio in GameObject.Find("SourceParent").transform)
        {
            AudioSelfCtrl ctrl = audio.GetComponent<AudioSelfCtrl>();
            if (ctrl != null && audio.gameObject.activeSelf) clips.Add(ctrl.ClipName);
        }
        return clips;
    }

    [Fact]
    public void SwapThatLinesUpClearsScoresCostsAMoveAndRefills()
    {
        TestGame.Start();
        TestGame.Drag(4, 1, 5, 1);
        Settle();

        // 120 points, one of 20 moves spent, and the single target now needs 9.
        Assert.Equal(120, TestGame.Level.CurTotalScore);
        Assert.Equal(19, TestGame.Level.CurRemainMoves);
        Assert.Equal(9, TestGame.Level.targetNumDic.Values.Single());
        Assert.Equal("120", TestGame.Mgr.MainPanelUI.ScoreText.text);
        // The refill cascade leaves no match on the board.
        Assert.Empty(TestGame.Level.GetAllMatch());
        Assert.DoesNotContain("Exception", TestGame.Log.ToString());
    }

    [Fact]
    public void SwapWithoutLineGoesBackWhileFarOrLockedDragsDoNothing()
    {
        TestGame.Start(level: 901);
        TestGame.Paint(0);
        int[,] before = Colours();

        // An adjacent swap that makes no line plays NotEliminate and swaps back.
        TestGame.Drag(6, 0, 6, 1);
        Assert.True(TestGame.Wait(1f, () => ClipsPlaying().Contains("NotEliminate")));
        Settle();
        // The first drag spans two cells; the second crosses the cover at 2,2, refused as the next
        // test shows.
        TestGame.Drag(6, 0, 6, 2);
        TestGame.Drag(2, 2, 2, 3);
        TestGame.Wait(1f);

        Assert.Equal(before, Colours());
        // The board is unchanged and no move is spent.
        Assert.Equal(10, TestGame.Level.CurRemainMoves);
    }

    [Fact]
    public void SwapsAreRefusedAcrossABarrierOrUnderACover()
    {
        TestGame.Start(level: 901);
        LevelSystem level = TestGame.Level;
        // A barrier lies between 0,0 and 0,1; the cover at 2,2 refuses swaps with both 2,3 and
        // 2,1.
        Assert.False(level.CanSwitchBetweenNeighbors(level.GetSquare(0, 0), level.GetSquare(0, 1)));
        Assert.True(level.CanSwitchBetweenNeighbors(level.GetSquare(0, 1), level.GetSquare(0, 2)));
        Assert.False(level.CanSwitchBetweenNeighbors(level.GetSquare(2, 2), level.GetSquare(2, 3)));
        Assert.False(level.CanSwitchBetweenNeighbors(level.GetSquare(2, 1), level.GetSquare(2, 2)));
    }

    /// <summary>
    /// Cells are "row,col" pairs; the last two cases, a T crossed at 4,4 and an L cornered at 4,4,
    /// both count as FiveMatch_TOrL.
    /// </summary>
    [Theory]
    [InlineData(ColorMatchEliminateType.ThreeMatch, "4,0 4,1 4,2")]
    [InlineData(ColorMatchEliminateType.FourMatch_H, "4,0 4,1 4,2 4,3")]
    [InlineData(ColorMatchEliminateType.FourMatch_V, "1,4 2,4 3,4 4,4")]
    [InlineData(ColorMatchEliminateType.FiveMatch_HOrV, "4,0 4,1 4,2 4,3 4,4")]
    [InlineData(ColorMatchEliminateType.FiveMatch_TOrL, "4,3 4,4 4,5 5,4 6,4")]
    [InlineData(ColorMatchEliminateType.FiveMatch_TOrL, "4,4 4,5 4,6 5,4 6,4")]
    public void MatchShapeGivesItsKind(ColorMatchEliminateType kind, string cells)
    {
        TestGame.Start();
        // Parses the pairs and passes them to Paint with 3; the board must then hold exactly one
        // match, covering all those cells.
        TestGame.Paint(3, cells.Split(' ').Select(p => (int.Parse(p.Split(',')[0]), int.Parse(p.Split(',')[1]))).ToArray());
        ColorMatchInfo match = Assert.Single(TestGame.Level.GetAllMatch());
        Assert.Equal(kind, match.colorMatchType);
        Assert.Equal(cells.Split(' ').Length, match.matchSquares.Count);
    }

    /// <summary>
    /// Each case gives the swap, the cell and piece ID of the tool it should make, and the effect
    /// that marks the making.
    /// </summary>
    [Theory]
    [InlineData(7, 2, 8, 2, 8, 2, 14, "effect_synthetise")]
    [InlineData(5, 2, 6, 2, 6, 2, 16, "effect_synthetise")]
    [InlineData(5, 7, 6, 7, 8, 7, 15, "effect_synthetise_T")]
    public void FourFiveAndTMakeTheirToolWithItsEffect(int r1, int c1, int r2, int c2, int toolRow, int toolCol, int toolId, string effect)
    {
        TestGame.Start(level: 2);
        TestGame.Drag(r1, c1, r2, c2);
        // The effect is found by its prefab name with "(Clone)" within half a second.
        Assert.True(TestGame.Wait(0.5f, () => GameObject.Find(effect + "(Clone)") != null));
        Settle();
        Assert.Equal(toolId, TestGame.Piece(toolRow, toolCol).ID);
    }

    [Fact]
    public void DoubleTappedToolFiresAndCostsAMove()
    {
        TestGame.Start(level: 2);
        TestGame.Pointer(0, 0, true);
        TestGame.Pointer(0, 0, false);
        TestGame.Pointer(0, 0, true);
        TestGame.Pointer(0, 0, false);
        // Firing starts the tool animation at once.
        Assert.True(TestGame.Level.ToolAniIsPlaying);
        Settle();
        Assert.Equal(29, TestGame.Level.CurRemainMoves);
        // Moves fall from 30 to 29, and 0,0 no longer holds piece 13.
        Assert.NotEqual(13, TestGame.Piece(0, 0).ID);
    }

    [Fact]
    public void LineToolsSwappedTogetherClearTheirRowAndColumn()
    {
        TestGame.Start(level: 901);
        TestGame.Drag(4, 4, 4, 5);
        var cleared = new HashSet<(int, int)>();
        bool started = false;
        // Polls during the animation, because cleared cells refill: a cell counts once it lacks a
        // layer-2 item or its piece is destroying. The wait ends only after the animation has
        // started and then stopped.
        TestGame.Wait(5f, () =>
        {
            started |= TestGame.Level.ToolAniIsPlaying;
            for (int r = 0; r < 9; r++)
                for (int c = 0; c < 9; c++)
                    if (!TestGame.Level.GetSquare(r, c).IsHaveItem(2) || TestGame.Piece(r, c).IsDestroying) cleared.Add((r, c));
            return started && !TestGame.Level.ToolAniIsPlaying;
        });
        // Row 4 and column 5, 17 cells in all.
        var area = new HashSet<(int, int)>(Enumerable.Range(0, 9).Select(i => (4, i)).Concat(Enumerable.Range(0, 9).Select(i => (i, 5))));
        Assert.Equal(area, cleared);
    }

    [Fact]
    public void BagToolsHitThePressedCellAndSpendTheirStock()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        PlayerData player = mgr.DM.playerData;
        player.SetKnapTool(3, 2);
        player.SetKnapTool(4, 1);
        player.SetKnapTool(5, 1);
        var used = new List<string>();
        mgr.GameEventSystem.AddEventListener(GameEventType.ToolUseChange, e =>
            used.Add(((ToolNumChangeEventData)e.eventData).toolId + ":" + ((ToolNumChangeEventData)e.eventData).toolNum));

        Item hit = TestGame.Piece(4, 4);
        TestGame.Level.ProcessUseTool(3);
        TestGame.Pointer(4, 4, true);
        TestGame.Pointer(4, 4, false);
        // ProcessUseTool arms bag tool 3, the press at 4,4 uses it, and the fairy goes into
        // Conjure.
        Assert.Equal(FairyGameState.Conjure, BattleFairyController.Instance.CurState);
        Assert.True(TestGame.Wait(2f, () => hit.IsDestroying || !hit.gameObject.activeSelf));
        Settle();
        TestGame.Level.ProcessUseTool(4);
        TestGame.Pointer(2, 2, true);
        TestGame.Pointer(2, 2, false);
        Settle();
        int colour = TestGame.Piece(6, 6).Color;
        TestGame.Level.ProcessUseTool(5);
        TestGame.Pointer(6, 6, true);
        TestGame.Pointer(6, 6, false);
        Settle();

        // Each use raises ToolUseChange with the stock left: 2 to 1, then 1 to 0 twice.
        Assert.Equal(new[] { "3:1", "4:0", "5:0" }, used);
        Assert.Equal(new[] { 1, 0, 0 }, new[] { player.GetKnapTool(3), player.GetKnapTool(4), player.GetKnapTool(5) });
        Assert.DoesNotContain("Exception", TestGame.Log.ToString());
    }

    [Fact]
    public void CancelledBagToolLeavesTheNextPressAPlainPress()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        mgr.DM.playerData.SetKnapTool(3, 1);
        Item piece = TestGame.Piece(4, 4);
        TestGame.Level.ProcessUseTool(3);
        // Cancelling disarms the tool, so the press is a plain one: the piece stays and the stock
        // stays 1.
        TestGame.Level.CancelUseTool();
        TestGame.Pointer(4, 4, true);
        TestGame.Pointer(4, 4, false);
        TestGame.Wait(2f);

        Assert.Same(piece, TestGame.Piece(4, 4));
        Assert.Equal(1, mgr.DM.playerData.GetKnapTool(3));
    }

    static int Prompting()
    {
        int n = 0;
        for (int r = 0; r < 9; r++)
            for (int c = 0; c < 9; c++)
                if (TestGame.Piece(r, c).animator.CurrentState.StartsWith("prompt")) n++;
        return n;
    }

    [Fact]
    public void IdleBoardIsHintedSevenSecondsAfterPlayResumes()
    {
        TestGame.Start();
        TestGame.Drag(4, 1, 5, 1);
        Settle();
        TestGame.Wait(6.5f);
        // No hint at 6.5 seconds; at least three hinted pieces by 7.5 seconds.
        Assert.Equal(0, Prompting());
        TestGame.Wait(1f);
        Assert.True(Prompting() >= 3);
    }

    [Fact]
    public void HintScanStoppedBeforeItRunsShowsNoHint()
    {
        TestGame.Start();
        // Stopping the scan straight after starting it means no hint appears, even after 8
        // seconds.
        TestGame.Mgr.AISystem.ProcessCheckPossibleCombines();
        TestGame.Mgr.AISystem.StopCheckPossibleCombinesCoroutine();
        TestGame.Wait(8f);
        Assert.Equal(0, Prompting());
    }

    [Fact]
    public void BoardWithoutAMoveIsReshuffledIntoOneWithAMoveAndNoMatch()
    {
        TestGame.Start(level: 4);
        // A board with no move shows "NoMoreMatch" and is then shuffled.
        Assert.True(TestGame.Wait(3f, () => TestGame.Mgr.PromptWordPanelUI.WordText.text == "NoMoreMatch"));
        Settle();
        Assert.Empty(TestGame.Level.GetAllMatch());
        // The first place for a move: 1,0 up to 0,0 lines up with 0,1 and 0,2.
        int colour = TestGame.Piece(1, 0).Color;
        Assert.Equal(new[] { colour, colour }, new[] { TestGame.Piece(0, 1).Color, TestGame.Piece(0, 2).Color });
        Assert.NotEqual(colour, TestGame.Piece(0, 0).Color);
        // The shuffled board gets its hint after the same idle delay.
        TestGame.Wait(7.5f);
        Assert.True(Prompting() >= 3);
    }

    [Fact]
    public void EffectsPlayWhereTheyAreSentAndGoBackToTheirPool()
    {
        TestGame.Start();
        TestGame.Drag(4, 1, 5, 1);
        GameObject effect = null;
        // The clear effect must stand on square 5,1, 6,1 or 7,1.
        Assert.True(TestGame.Wait(1f, () => (effect = GameObject.Find("effect_xiaochu_0(Clone)")) != null));
        Vector3 at = effect.transform.position;
        Assert.Contains(new[] { 5, 6, 7 }, r => TestGame.Level.GetSquare(r, 1).transform.position == at);
        Settle();
        TestGame.Wait(1f);
        // Once played, the effect goes inactive, back in its pool.
        Assert.False(effect.activeSelf);

        int finished = 0;
        TestGame.Mgr.EffectSystem.PlayHVToolEffect(true, Vector3.zero, () => finished++);
        TestGame.Mgr.EffectSystem.Play2BallEffect(Vector3.zero, 0, () => finished++);
        TestGame.Wait(9f);
        // Both effects call their finished callback once within 9 seconds.
        Assert.Equal(2, finished);
        Assert.DoesNotContain("Exception", TestGame.Log.ToString());
    }
}
