/*
 * Checks obstacles and special cells by playing prepared levels: layers lost to nearby matches and
 * to tools, level target counts, pieces that act after each turn, cats, gateways, trains,
 * barriers, the ice bear and the tutorial guide. Settle waits up to 15 seconds for play, input and
 * tool animation to go idle, and the tests call it after each move so later reads see a still
 * board. At reads a square's item on one layer, Left reads how many of a target item remain, and
 * CountItems counts the cells of the 9 by 9 board that hold an item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 11 and 12: obstacles, pieces with a turn rule, the board's structure, the tutorial guide;
/// and the rules they rest on.
/// </summary>
public class ObstacleTests
{
    static void Settle() { Assert.True(TestGame.Wait(15f, () => TestGame.Level.GameState == GameState.Playing && TestGame.Level.isAllowCheckInput && !TestGame.Level.ToolAniIsPlaying)); }

    static Item At(int row, int col, int layer) { return TestGame.Level.GetSquare(row, col).ItemsDic[layer]; }

    /// <summary>
    /// Throws if no target has this item ID.
    /// </summary>
    static int Left(int itemId) { return TestGame.Level.targetNumDic.First(t => t.Key.itemID == itemId).Value; }

    /// <summary>
    /// Two press-and-release pairs on one cell make the double tap that fires a tool piece there.
    /// </summary>
    static void DoubleTap(int row, int col)
    {
        TestGame.Pointer(row, col, true);
        TestGame.Pointer(row, col, false);
        TestGame.Pointer(row, col, true);
        TestGame.Pointer(row, col, false);
    }

    /// <summary>
    /// Null squares are skipped; a cell counts once whenever GetItem returns more than zero.
    /// </summary>
    static int CountItems(int itemId)
    {
        int n = 0;
        for (int r = 0; r < 9; r++)
            for (int c = 0; c < 9; c++)
                if (TestGame.Level.GetSquare(r, c) != null && TestGame.Level.GetSquare(r, c).GetItem(itemId) > 0) n++;
        return n;
    }

    [Fact]
    public void ObstaclesLoseLayersToMatchesBesideThemAndToolsOverThem()
    {
        TestGame.Start(level: 9);
        // Keeps the locked piece at 3,0 so the test can show it survives the hit.
        Item piece = At(3, 0, 2);
        TestGame.Drag(3, 2, 4, 2);
        Settle();

        Assert.Same(piece, At(3, 0, 2));                 // the lock took the hit, its piece stays
        Assert.Null(At(3, 0, 3));
        Assert.Null(At(3, 1, 1));                        // ice under a matched piece
        Assert.Equal(1, At(2, 0, 2).HP);                 // beside the locked piece: not hit
        Assert.Equal(1, At(2, 1, 2).HP);
        Assert.Equal(2, At(2, 2, 2).HP);
        Assert.Equal(4, At(4, 1, 2).HP);                 // colour stone of the match's colour
        Assert.Equal(5, At(4, 0, 2).HP);                 // colour stone of another colour
        // After the swap, target 5 has 3 left and targets 8 and 10 are done.
        Assert.Equal(new[] { 3, 0, 0 }, new[] { Left(5), Left(8), Left(10) });

        // The double tap at 2,8 finishes targets 5, 6, 7 and 20 and leaves one of target 9; the
        // item at 2,6 is then ID 9 with 1 HP.
        DoubleTap(2, 8);
        Settle();
        Assert.Equal(new[] { 0, 0, 0, 1, 0 }, new[] { Left(5), Left(6), Left(7), Left(9), Left(20) });
        Assert.Equal(9, At(2, 6, 2).ID);
        Assert.Equal(1, At(2, 6, 2).HP);
        Assert.DoesNotContain("Exception", TestGame.Log.ToString());
    }

    [Fact]
    public void LevelTargetsCountEachObstacleKind()
    {
        Engine.Reset();
        var counts = new Dictionary<int, int>();
        foreach (int level in new[] { 9, 10, 11, 12 })
        {
            LevelData data = null;
            new LevelDataReader().LoadLevelData(level, ref data);
            // A later level overwrites an earlier entry for the same item ID, so each kind keeps
            // the count from the last of these levels that names it.
            foreach (Target t in data.targetList) counts[t.itemID] = t.itemCount;
        }
        Assert.Equal(new Dictionary<int, int> { { 5, 3 }, { 6, 1 }, { 7, 1 }, { 9, 2 }, { 8, 1 }, { 20, 1 }, { 10, 1 }, { 11, 3 }, { 18, 2 }, { 100, 1 } }, counts);
    }

    [Fact]
    public void PiecesWithATurnRuleActAfterEachTurn()
    {
        TestGame.Start(level: 10);
        Item changer = At(2, 0, 2);
        int changerColour = changer.Color;

        DoubleTap(8, 6);                                  // clears the +moves piece
        Settle();
        // 30 moves, less 1 for the double tap, plus 5 from the piece.
        Assert.Equal(30 - 1 + 5, TestGame.Level.CurRemainMoves);
        Assert.Equal(2, At(1, 0, 2).OtherValue);          // the timed bomb counts down
        Assert.NotEqual(changerColour, changer.Color);    // the colour changer recolours
        Assert.Equal(2, CountItems(11));                  // the virus spreads
        Assert.Equal(12, At(4, 3, 2).ID);                 // the climber moves up

        DoubleTap(8, 7);                                  // clears the cocoon
        // The butterfly effect appearing shows the cocoon opened.
        Assert.True(TestGame.Wait(2f, () => GameObject.Find("ButterflyEffect0(Clone)") != null));
        Settle();

        DoubleTap(8, 4);                                  // the last pie layers, and the bomb's end
        // The board then fails, and no item 23 or Pan object remains.
        Assert.True(TestGame.Wait(10f, () => TestGame.Mgr.FailPanelUI.gameObject.activeSelf));
        Assert.Equal(0, CountItems(23));
        Assert.False(GameObject.Find("Pan(Clone)") != null);
    }

    [Fact]
    public void CocoonWithNoPieceToFlyToIsClearedAndAClimberGettingOutEndsTheLevel()
    {
        TestGame.Start(level: 905);                       // a row tool, a cocoon, a climber on an enter cell
        DoubleTap(0, 0);
        // The fail panel must come up with no cocoon left on the board and no exception logged.
        Assert.True(TestGame.Wait(10f, () => TestGame.Mgr.FailPanelUI.gameObject.activeSelf));
        Assert.Equal(0, CountItems(22));
        Assert.NotEqual(GameState.Playing, TestGame.Level.GameState);
        Assert.DoesNotContain("Exception", TestGame.Log.ToString());
    }

    [Fact]
    public void VirusSpreadsOnlyWhenNoneWasDestroyed()
    {
        TestGame.Start(level: 10);
        // Arms bag tool 3 and then sets its stock; the press at 3,0 destroys the virus there.
        TestGame.Level.ProcessUseTool(3);
        TestGame.Mgr.DM.playerData.SetKnapTool(3, 1);
        TestGame.Pointer(3, 0, true);
        TestGame.Pointer(3, 0, false);
        TestGame.Wait(1.5f);
        Settle();
        // The only virus is gone and target 11 falls from 3 to 2; since one was destroyed this
        // turn, none spread.
        Assert.Equal(0, CountItems(11));
        Assert.Equal(2, Left(11));
    }

    [Fact]
    public void CatsLeaveByExitsGatewaysCarryPiecesAndTrainsMove()
    {
        TestGame.Start(level: 11);
        Item trainPiece = At(7, 6, 2);
        Item abovePiece = At(3, 1, 2);
        TestGame.Drag(7, 1, 8, 1);
        Settle();

        // Target 18 falls from 2 to 1 as one cat leaves.
        Assert.Equal(1, Left(18));
        Assert.Equal(1, CountItems(18));                  // a new cat comes from a generator
        // The piece from 3,1 drops through the gateway to 5,1.
        Assert.Same(abovePiece, At(5, 1, 2));             // fallen through the gateway
        Assert.Same(trainPiece, At(7, 7, 2));             // one step along the track
    }

    [Fact]
    public void BarriersStopFallsAcrossTheirEdge()
    {
        TestGame.Start(level: 11);
        LevelSystem level = TestGame.Level;
        // The barrier under 1,4 blocks falls in both directions; column 3 is open.
        Assert.False(level.CanPassThrough(level.GetSquare(1, 4), Direction.DOWN));
        Assert.False(level.CanPassThrough(level.GetSquare(2, 4), Direction.UP));
        Assert.True(level.CanPassThrough(level.GetSquare(1, 3), Direction.DOWN));
    }

    [Fact]
    public void IceBearIsFreedWhenItsIceIsGone()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start(level: 12);
        GameObject freed = null;
        // TargetChange carries the bear's object when the bear is freed.
        mgr.GameEventSystem.AddEventListener(GameEventType.TargetChange, e => freed = ((CollectTargetEventData)e.eventData).bearObj);
        TestGame.Drag(3, 2, 4, 2);
        TestGame.Wait(2f);
        // Target 100, a single bear, reaches 0.
        Assert.Equal(0, Left(100));
        Assert.Equal("Bear(Clone)", freed.name);
    }

    [Fact]
    public void GuideTakesOnlyTheMarkedMoveThenHintsStart()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start(level: 13);
        Assert.True(mgr.GuideMaskPanelUI.gameObject.activeSelf);
        Item piece = TestGame.Piece(0, 0);
        // A swap other than the marked one is ignored: the piece stays put and no move is spent.
        TestGame.Drag(0, 0, 0, 1);
        TestGame.Wait(1f);
        Assert.Same(piece, TestGame.Piece(0, 0));
        Assert.Equal(20, TestGame.Level.CurRemainMoves);

        // The marked move is taken, which ends the guide and costs a move, 20 down to 19.
        TestGame.Drag(3, 2, 4, 2);
        Settle();
        Assert.False(TestGame.Level.isGuiding);
        Assert.False(mgr.GuideMaskPanelUI.gameObject.activeSelf);
        Assert.Equal(19, TestGame.Level.CurRemainMoves);
        TestGame.Wait(7.5f);
        // Maps 0-80 to row i / 9 and column i % 9; once the 7-second hint delay has passed, at
        // least one piece is in a prompt state.
        Assert.Contains(Enumerable.Range(0, 81), i => TestGame.Piece(i / 9, i % 9).animator.CurrentState.StartsWith("prompt"));
    }
}
