using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Every board, level, timer, audio and prompt access goes through MatchGameSubSystemMgr.Instance;
/// GetSquare is the one place that checks LevelSystem for null, and the other calls assume it
/// exists.
/// </summary>
public class AICoroutine : MonoBehaviour
{
    /// <summary>
    /// Hint list of the latest scan: entry 0 is the square a piece moves into, entry 1 the square
    /// whose piece moves there, and the rest the pieces it lines up with; a single entry means only
    /// a tool square was found. It is null when a scan finds nothing. PlayPromptAni reads it each
    /// time the timer fires, so whatever list it holds at that moment is the one animated.
    /// </summary>
    List<Square> nextMoveSquares;
    /// <summary>
    /// Holds only the newest timer, because PlayPromptAni replaces it each time it fires; StopTips
    /// removes whichever timer it holds at that moment.
    /// </summary>
    Timer LoopTimer;
    // The scan that runs now, kept so that a stop ends it wherever it waits.
    Coroutine checkCoroutine;

    #region 查找可消除的方块
    /// <summary>
    /// Searches the whole board for the best hint move and either starts the hint loop or, when
    /// none exists, announces it and hands over to FindNewMatch. Apart from the one-frame wait at
    /// the start and the 0.75-second wait in the no-move branch it has no yield, so the scan of
    /// every square finishes within a single frame.
    /// </summary>
    IEnumerator CheckPossibleCombines()
    {
        // The scan starts on the frame after the coroutine is started, so a call to
        // ProcessCheckPossibleCombines returns before any square is read.
        yield return null;
        
        StopCoroutine(FindNewMatch());
        if (nextMoveSquares == null)
            nextMoveSquares = new List<Square>();
        else 
            nextMoveSquares.Clear();
    
        // Maps each destination square to the single candidate list kept for it; GetAllBestChoice
        // later chooses one of these.
        Dictionary<Square, List<Square>> BestChoiceDic = new Dictionary<Square, List<Square>>();

        // Neighbour lookups near the edge pass indices below 0 or beyond the row and col counts to
        // GetSquare; every shape test below treats a null result as an absent piece.
        for (int row = 0; row < MatchGameSubSystemMgr.Instance.DM.curLevelData.row; row++)
        {
            for (int col = 0; col < MatchGameSubSystemMgr.Instance.DM.curLevelData.col; col++)
            {
                // This scan never inspects moveHere's own item, so it may hold any colour, a tool
                // or nothing; only the CanSwitchBetweenNeighbors calls below involve it.
                Square moveHere = GetSquare(row, col);
                if (moveHere == null)
                {
                    continue;
                }
                // One candidate list per colour index, filled only for colours that yield at least
                // one shape.
                Dictionary<int, List<Square>> choices = new Dictionary<int, List<Square>>();
                // For each colour the question is whether a piece of that colour can be moved into
                // moveHere to complete a line; the same 0 to 5 range is used by
                // HandleRandomSwitch.
                for (int i = 0; i < 6; i++)
                {
                    // The eight squares used by every shape: moveThis1 and Match12 are one and two
                    // columns to the left, moveThis2 and Match2 one and two to the right,
                    // moveThis3 and Match13 at row-1 and row-2, moveThis4 and Match22 at row+1 and
                    // row+2. The moveThis squares are the ones a piece can be swapped in from, and
                    // each of them may also serve as part of a line.
                    Square moveThis1 = GetSquare(row, col - 1);
                    Square Match12 = GetSquare(row, col - 2);
                    Square moveThis2 = GetSquare(row, col + 1);
                    Square Match2 = GetSquare(row, col + 2);
                    Square moveThis3 = GetSquare(row - 1, col);
                    Square Match13 = GetSquare(row - 2, col);
                    Square moveThis4 = GetSquare(row + 1, col);
                    Square Match22 = GetSquare(row + 2, col);
                    // Each item variable is set only when its square exists and holds a
                    // middle-layer Piece of colour i; any other case leaves it null, and every
                    // shape test below reads null as no usable piece there.
                    Item moveThis1Item = null;
                    if (moveThis1 != null && moveThis1.IsHaveItem((int)LayerCategory.Middle) && moveThis1.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece &&
                    moveThis1.ItemsDic[(int)LayerCategory.Middle].Color == i)
                        moveThis1Item = moveThis1.ItemsDic[(int)LayerCategory.Middle];
                    Item Match12Item = null;
                    if (Match12 != null && Match12.IsHaveItem((int)LayerCategory.Middle) && Match12.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece &&
                    Match12.ItemsDic[(int)LayerCategory.Middle].Color == i)
                        Match12Item = Match12.ItemsDic[(int)LayerCategory.Middle];
                    Item moveThis2Item = null;
                    if (moveThis2 != null && moveThis2.IsHaveItem((int)LayerCategory.Middle) && moveThis2.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece &&
                    moveThis2.ItemsDic[(int)LayerCategory.Middle].Color == i)
                        moveThis2Item = moveThis2.ItemsDic[(int)LayerCategory.Middle];
                    Item Match2Item = null;
                    if (Match2 != null && Match2.IsHaveItem((int)LayerCategory.Middle) && Match2.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece &&
                    Match2.ItemsDic[(int)LayerCategory.Middle].Color == i)
                        Match2Item = Match2.ItemsDic[(int)LayerCategory.Middle];
                    Item moveThis3Item = null;
                    if (moveThis3 != null && moveThis3.IsHaveItem((int)LayerCategory.Middle) && moveThis3.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece &&
                    moveThis3.ItemsDic[(int)LayerCategory.Middle].Color == i)
                        moveThis3Item = moveThis3.ItemsDic[(int)LayerCategory.Middle];
                    Item Match13Item = null;
                    if (Match13 != null && Match13.IsHaveItem((int)LayerCategory.Middle) && Match13.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece &&
                    Match13.ItemsDic[(int)LayerCategory.Middle].Color == i)
                        Match13Item = Match13.ItemsDic[(int)LayerCategory.Middle];
                    Item moveThis4Item = null;
                    if (moveThis4 != null && moveThis4.IsHaveItem((int)LayerCategory.Middle) && moveThis4.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece &&
                    moveThis4.ItemsDic[(int)LayerCategory.Middle].Color == i)
                        moveThis4Item = moveThis4.ItemsDic[(int)LayerCategory.Middle];
                    Item Match22Item = null;
                    if (Match22 != null && Match22.IsHaveItem((int)LayerCategory.Middle) && Match22.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece &&
                    Match22.ItemsDic[(int)LayerCategory.Middle].Color == i)
                        Match22Item = Match22.ItemsDic[(int)LayerCategory.Middle];

                    // Keyed by shape rank: 4 line of five, 3 corner or T shape, 2 line of four, 1
                    // line of three. Each rank gets at most one entry, chosen at random from its
                    // candidates.
                    Dictionary<int, List<Square>> choicesByTier = new Dictionary<int, List<Square>>();
                    List<List<Square>> lineFivePossibleSquares = new List<List<Square>>();
                    // Rank 4, horizontal: two colour-i pieces on each side of moveHere, so a
                    // colour-i piece brought in from row-1 or row+1 makes five in a row.
                    if ((moveThis1Item != null && Match12Item != null && Match2Item != null && moveThis2Item != null))
                    {
                        if (moveThis3Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                        {
                            // Every candidate list starts with moveHere and then the square whose
                            // piece moves into it; SetPlayerTips and GetSwitchPos rely on that
                            // order, and the remaining entries are the pieces the move lines up
                            // with. A line-of-five list therefore has 6 entries.
                            List<Square> lineFiveSquares_1 = new List<Square>();
                            lineFiveSquares_1.Add(moveHere);
                            lineFiveSquares_1.Add(moveThis3);
                            lineFiveSquares_1.Add(Match12);
                            lineFiveSquares_1.Add(moveThis1);
                            lineFiveSquares_1.Add(moveThis2);
                            lineFiveSquares_1.Add(Match2);
                            lineFivePossibleSquares.Add(lineFiveSquares_1);
                        }
                        if (moveThis4Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                        {
                            List<Square> lineFiveSquares_2 = new List<Square>();
                            lineFiveSquares_2.Add(moveHere);
                            lineFiveSquares_2.Add(moveThis4);
                            lineFiveSquares_2.Add(Match12);
                            lineFiveSquares_2.Add(moveThis1);
                            lineFiveSquares_2.Add(moveThis2);
                            lineFiveSquares_2.Add(Match2);
                            lineFivePossibleSquares.Add(lineFiveSquares_2);
                        }
                    }

                    // Rank 4, vertical: the same five-in-a-column case, with the moving piece
                    // coming from the left or right neighbour.
                    if (moveThis3Item != null && Match13Item != null && Match22Item != null && moveThis4Item != null)
                    {
                        if (moveThis1Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                        {
                            List<Square> lineFiveSquares_3 = new List<Square>();
                            lineFiveSquares_3.Add(moveHere);
                            lineFiveSquares_3.Add(moveThis1);
                            lineFiveSquares_3.Add(Match13);
                            lineFiveSquares_3.Add(moveThis3);
                            lineFiveSquares_3.Add(moveThis4);
                            lineFiveSquares_3.Add(Match22);
                            lineFivePossibleSquares.Add(lineFiveSquares_3);
                        }
                        if (moveThis2Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                        {
                            List<Square> lineFiveSquares_4 = new List<Square>();
                            lineFiveSquares_4.Add(moveHere);
                            lineFiveSquares_4.Add(moveThis2);
                            lineFiveSquares_4.Add(Match13);
                            lineFiveSquares_4.Add(moveThis3);
                            lineFiveSquares_4.Add(moveThis4);
                            lineFiveSquares_4.Add(Match22);
                            lineFivePossibleSquares.Add(lineFiveSquares_4);
                        }
                    }
                    
                    // Random.Range with integer bounds excludes the upper bound, so index runs
                    // over 0 to Count-1; with two candidates each has an even chance.
                    if (lineFivePossibleSquares.Count != 0)
                    {
                        int index = Random.Range(0, lineFivePossibleSquares.Count);
                        choicesByTier.Add(4, lineFivePossibleSquares[index]);
                    }

                    // Rank 3: a pair along one axis meets pieces along the other axis at moveHere.
                    // Each of these lists also has 6 entries, the same length as a rank-4 list.
                    List<List<Square>> sPossibleSquares1 = new List<List<Square>>();
                    // Corner of the left pair and the row-1 pair; the piece can come from row+1 or
                    // from the right, the two sides the corner does not use.
                    if (Match12Item != null && moveThis1Item != null && Match13Item != null && moveThis3Item != null)
                    {
                        if (moveThis4Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                        {
                            List<Square> sSquares_1 = new List<Square>();
                            sSquares_1.Add(moveHere);
                            sSquares_1.Add(moveThis4);
                            sSquares_1.Add(Match12);
                            sSquares_1.Add(moveThis1);
                            sSquares_1.Add(Match13);
                            sSquares_1.Add(moveThis3);
                            sPossibleSquares1.Add(sSquares_1);
                        }
                        if (moveThis2Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                        {
                            List<Square> sSquares_2 = new List<Square>();
                            sSquares_2.Add(moveHere);
                            sSquares_2.Add(moveThis2);
                            sSquares_2.Add(Match12);
                            sSquares_2.Add(moveThis1);
                            sSquares_2.Add(Match13);
                            sSquares_2.Add(moveThis3);
                            sPossibleSquares1.Add(sSquares_2);
                        }
                    }

                    // This and the next two blocks repeat the corner test for the row-1 pair with
                    // the right pair, the right pair with the row+1 pair, and the row+1 pair with
                    // the left pair, each taking the piece from one of the two free sides.
                    if (Match13Item != null && moveThis3Item != null && Match2Item != null && moveThis2Item != null)
                    {
                        if (moveThis1Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                        {
                            List<Square> sSquares_3 = new List<Square>();
                            sSquares_3.Add(moveHere);
                            sSquares_3.Add(moveThis1);
                            sSquares_3.Add(Match13);
                            sSquares_3.Add(moveThis3);
                            sSquares_3.Add(Match2);
                            sSquares_3.Add(moveThis2);
                            sPossibleSquares1.Add(sSquares_3);
                        }
                        if (moveThis4Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                        {
                            List<Square> sSquares_4 = new List<Square>();
                            sSquares_4.Add(moveHere);
                            sSquares_4.Add(moveThis4);
                            sSquares_4.Add(Match13);
                            sSquares_4.Add(moveThis3);
                            sSquares_4.Add(Match2);
                            sSquares_4.Add(moveThis2);
                            sPossibleSquares1.Add(sSquares_4);
                        }
                    }

                    if (Match2Item != null && moveThis2Item != null && Match22Item != null && moveThis4Item != null)
                    {
                        if (moveThis1Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                        {
                            List<Square> sSquares_5 = new List<Square>();
                            sSquares_5.Add(moveHere);
                            sSquares_5.Add(moveThis1);
                            sSquares_5.Add(Match2);
                            sSquares_5.Add(moveThis2);
                            sSquares_5.Add(Match22);
                            sSquares_5.Add(moveThis4);
                            sPossibleSquares1.Add(sSquares_5);
                        }
                        if (moveThis3Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                        {
                            List<Square> sSquares_6 = new List<Square>();
                            sSquares_6.Add(moveHere);
                            sSquares_6.Add(moveThis3);
                            sSquares_6.Add(Match2);
                            sSquares_6.Add(moveThis2);
                            sSquares_6.Add(Match22);
                            sSquares_6.Add(moveThis4);
                            sPossibleSquares1.Add(sSquares_6);
                        }
                    }

                    if (Match22Item != null && moveThis4Item != null && Match12Item != null && moveThis1Item != null)
                    {
                        if (moveThis2Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                        {
                            List<Square> sSquares_7 = new List<Square>();
                            sSquares_7.Add(moveHere);
                            sSquares_7.Add(moveThis2);
                            sSquares_7.Add(Match22);
                            sSquares_7.Add(moveThis4);
                            sSquares_7.Add(Match12);
                            sSquares_7.Add(moveThis1);
                            sPossibleSquares1.Add(sSquares_7);
                        }
                        if (moveThis3Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                        {
                            List<Square> sSquares_8 = new List<Square>();
                            sSquares_8.Add(moveHere);
                            sSquares_8.Add(moveThis3);
                            sSquares_8.Add(Match22);
                            sSquares_8.Add(moveThis4);
                            sSquares_8.Add(Match12);
                            sSquares_8.Add(moveThis1);
                            sPossibleSquares1.Add(sSquares_8);
                        }
                    }

                    // T shapes: a pair on one side plus one piece on each perpendicular side, with
                    // the piece moved in from the side opposite the pair. Here the left pair with
                    // single pieces at row-1 and row+1 takes a piece from the right.
                    if ((Match12Item != null && moveThis1Item != null && moveThis3Item != null && moveThis4Item != null && moveThis2Item != null) && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                    {
                        List<Square> sSquares_9 = new List<Square>();
                        sSquares_9.Add(moveHere);
                        sSquares_9.Add(moveThis2);
                        sSquares_9.Add(Match12);
                        sSquares_9.Add(moveThis1);
                        sSquares_9.Add(moveThis3);
                        sSquares_9.Add(moveThis4);
                        sPossibleSquares1.Add(sSquares_9);
                    }
                    // Row-1 pair with single pieces to the left and right, taking the piece from
                    // row+1.
                    if ((Match13Item != null && moveThis3Item != null && moveThis1Item != null && moveThis2Item != null && moveThis4Item != null) && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                    {
                        List<Square> sSquares_10 = new List<Square>();
                        sSquares_10.Add(moveHere);
                        sSquares_10.Add(moveThis4);
                        sSquares_10.Add(Match13);
                        sSquares_10.Add(moveThis3);
                        sSquares_10.Add(moveThis1);
                        sSquares_10.Add(moveThis2);
                        sPossibleSquares1.Add(sSquares_10);
                    }
                    // Right pair with both row singles takes the piece from the left; the next
                    // block is the row+1 pair with left and right singles, taking it from row-1.
                    if ((Match2Item != null && moveThis2Item != null && moveThis3Item != null && moveThis4Item != null && moveThis1Item != null) && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                    {
                        List<Square> sSquares_11 = new List<Square>();
                        sSquares_11.Add(moveHere);
                        sSquares_11.Add(moveThis1);
                        sSquares_11.Add(Match2);
                        sSquares_11.Add(moveThis2);
                        sSquares_11.Add(moveThis3);
                        sSquares_11.Add(moveThis4);
                        sPossibleSquares1.Add(sSquares_11);
                    }
                    if ((Match22Item != null && moveThis4Item != null && moveThis1Item != null && moveThis2Item != null && moveThis3Item != null) && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                    {
                        List<Square> sSquares_12 = new List<Square>();
                        sSquares_12.Add(moveHere);
                        sSquares_12.Add(moveThis3);
                        sSquares_12.Add(Match22);
                        sSquares_12.Add(moveThis4);
                        sSquares_12.Add(moveThis1);
                        sSquares_12.Add(moveThis2);
                        sPossibleSquares1.Add(sSquares_12);
                    }
                    if (sPossibleSquares1.Count != 0)
                    {
                        int index = Random.Range(0, sPossibleSquares1.Count);
                        choicesByTier.Add(3, sPossibleSquares1[index]);
                    }

                    // Rank 2, four in a line: a pair on one side and a single piece on the other
                    // side of moveHere along the same axis, with the piece moved in from either
                    // perpendicular side. These lists have 5 entries.
                    List<List<Square>> fPossibleSquares = new List<List<Square>>();
                    if (Match12Item != null && moveThis1Item != null && moveThis2Item != null)
                    {
                        if (moveThis3Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                        {
                            List<Square> fSquares_1 = new List<Square>();
                            fSquares_1.Add(moveHere);
                            fSquares_1.Add(moveThis3);
                            fSquares_1.Add(Match12);
                            fSquares_1.Add(moveThis1);
                            fSquares_1.Add(moveThis2);
                            fPossibleSquares.Add(fSquares_1);
                        }
                        if (moveThis4Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                        {
                            List<Square> fSquares_2 = new List<Square>();
                            fSquares_2.Add(moveHere);
                            fSquares_2.Add(moveThis4);
                            fSquares_2.Add(Match12);
                            fSquares_2.Add(moveThis1);
                            fSquares_2.Add(moveThis2);
                            fPossibleSquares.Add(fSquares_2);
                        }
                    }

                    // Right pair with a left single; the two blocks after it are the vertical
                    // versions, row-1 pair with a row+1 single and row+1 pair with a row-1 single,
                    // each taking the piece from the left or right.
                    if (Match2Item != null && moveThis2Item != null && moveThis1Item != null)
                    {
                        if (moveThis3Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                        {
                            List<Square> fSquares_3 = new List<Square>();
                            fSquares_3.Add(moveHere);
                            fSquares_3.Add(moveThis3);
                            fSquares_3.Add(Match2);
                            fSquares_3.Add(moveThis2);
                            fSquares_3.Add(moveThis1);
                            fPossibleSquares.Add(fSquares_3);
                        }
                        if (moveThis4Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                        {
                            List<Square> fSquares_4 = new List<Square>();
                            fSquares_4.Add(moveHere);
                            fSquares_4.Add(moveThis4);
                            fSquares_4.Add(Match2);
                            fSquares_4.Add(moveThis2);
                            fSquares_4.Add(moveThis1);
                            fPossibleSquares.Add(fSquares_4);
                        }
                    }

                    if (Match13Item != null && moveThis3Item != null && moveThis4Item != null)
                    {
                        if (moveThis1Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                        {
                            List<Square> fSquares_5 = new List<Square>();
                            fSquares_5.Add(moveHere);
                            fSquares_5.Add(moveThis1);
                            fSquares_5.Add(Match13);
                            fSquares_5.Add(moveThis3);
                            fSquares_5.Add(moveThis4);
                            fPossibleSquares.Add(fSquares_5);
                        }
                        if (moveThis2Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                        {
                            List<Square> fSquares_6 = new List<Square>();
                            fSquares_6.Add(moveHere);
                            fSquares_6.Add(moveThis2);
                            fSquares_6.Add(Match13);
                            fSquares_6.Add(moveThis3);
                            fSquares_6.Add(moveThis4);
                            fPossibleSquares.Add(fSquares_6);
                        }
                    }

                    if (Match22Item != null && moveThis4Item != null && moveThis3Item != null)
                    {
                        if (moveThis1Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                        {
                            List<Square> fSquares_7 = new List<Square>();
                            fSquares_7.Add(moveHere);
                            fSquares_7.Add(moveThis1);
                            fSquares_7.Add(Match22);
                            fSquares_7.Add(moveThis4);
                            fSquares_7.Add(moveThis3);
                            fPossibleSquares.Add(fSquares_7);
                        }
                        if (moveThis2Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                        {
                            List<Square> fSquares_8 = new List<Square>();
                            fSquares_8.Add(moveHere);
                            fSquares_8.Add(moveThis2);
                            fSquares_8.Add(Match22);
                            fSquares_8.Add(moveThis4);
                            fSquares_8.Add(moveThis3);
                            fPossibleSquares.Add(fSquares_8);
                        }
                    }

                    if (fPossibleSquares.Count != 0)
                    {
                        int index = Random.Range(0, fPossibleSquares.Count);
                        choicesByTier.Add(2, fPossibleSquares[index]);
                    }

                    // Rank 1, three in a line, 4-entry lists. Each axis has three layouts: a pair
                    // on one side, taken from any of the three other sides; a single on each side,
                    // taken from either perpendicular side; and a pair on the opposite side.
                    List<List<Square>> dPossibleSquares = new List<List<Square>>();
                    // Left pair: the piece may come from row-1, row+1 or the right.
                    if (moveThis1Item != null && Match12Item != null)
                    {
                        if (moveThis3Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                        {
                            List<Square> dSquares_1 = new List<Square>();
                            dSquares_1.Add(moveHere);
                            dSquares_1.Add(moveThis3);
                            dSquares_1.Add(Match12);
                            dSquares_1.Add(moveThis1);
                            dPossibleSquares.Add(dSquares_1);
                        }
                        if (moveThis4Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                        {
                            List<Square> dSquares_2 = new List<Square>();
                            dSquares_2.Add(moveHere);
                            dSquares_2.Add(moveThis4);
                            dSquares_2.Add(Match12);
                            dSquares_2.Add(moveThis1);
                            dPossibleSquares.Add(dSquares_2);
                        }
                        if (moveThis2Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                        {
                            List<Square> dSquares_3 = new List<Square>();
                            dSquares_3.Add(moveHere);
                            dSquares_3.Add(moveThis2);
                            dSquares_3.Add(Match12);
                            dSquares_3.Add(moveThis1);
                            dPossibleSquares.Add(dSquares_3);
                        }
                    }

                    // One piece on each side of moveHere in the row, so only a row-1 or row+1
                    // neighbour can supply the middle piece.
                    if (moveThis1Item != null && moveThis2Item != null)
                    {
                        if (moveThis3Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                        {
                            List<Square> dSquares_4 = new List<Square>();
                            dSquares_4.Add(moveHere);
                            dSquares_4.Add(moveThis3);
                            dSquares_4.Add(moveThis1);
                            dSquares_4.Add(moveThis2);
                            dPossibleSquares.Add(dSquares_4);
                        }
                        if (moveThis4Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                        {
                            List<Square> dSquares_5 = new List<Square>();
                            dSquares_5.Add(moveHere);
                            dSquares_5.Add(moveThis4);
                            dSquares_5.Add(moveThis1);
                            dSquares_5.Add(moveThis2);
                            dPossibleSquares.Add(dSquares_5);
                        }
                    }

                    // Right pair: the piece may come from row-1, row+1 or the left.
                    if (Match2Item != null && moveThis2Item != null)
                    {
                        if (moveThis3Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                        {
                            List<Square> dSquares_6 = new List<Square>();
                            dSquares_6.Add(moveHere);
                            dSquares_6.Add(moveThis3);
                            dSquares_6.Add(Match2);
                            dSquares_6.Add(moveThis2);
                            dPossibleSquares.Add(dSquares_6);
                        }
                        if (moveThis4Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                        {
                            List<Square> dSquares_7 = new List<Square>();
                            dSquares_7.Add(moveHere);
                            dSquares_7.Add(moveThis4);
                            dSquares_7.Add(Match2);
                            dSquares_7.Add(moveThis2);
                            dPossibleSquares.Add(dSquares_7);
                        }
                        if (moveThis1Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                        {
                            List<Square> dSquares_8 = new List<Square>();
                            dSquares_8.Add(moveHere);
                            dSquares_8.Add(moveThis1);
                            dSquares_8.Add(Match2);
                            dSquares_8.Add(moveThis2);
                            dPossibleSquares.Add(dSquares_8);
                        }
                    }

                    // Row-1 pair: the piece may come from the left, row+1 or the right; the row+1
                    // pair block further down mirrors it.
                    if (Match13Item != null && moveThis3Item != null)
                    {
                        if (moveThis1Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                        {
                            List<Square> dSquares_9 = new List<Square>();
                            dSquares_9.Add(moveHere);
                            dSquares_9.Add(moveThis1);
                            dSquares_9.Add(Match13);
                            dSquares_9.Add(moveThis3);
                            dPossibleSquares.Add(dSquares_9);
                        }
                        if (moveThis4Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis4))
                        {
                            List<Square> dSquares_10 = new List<Square>();
                            dSquares_10.Add(moveHere);
                            dSquares_10.Add(moveThis4);
                            dSquares_10.Add(Match13);
                            dSquares_10.Add(moveThis3);
                            dPossibleSquares.Add(dSquares_10);
                        }
                        if (moveThis2Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                        {
                            List<Square> dSquares_11 = new List<Square>();
                            dSquares_11.Add(moveHere);
                            dSquares_11.Add(moveThis2);
                            dSquares_11.Add(Match13);
                            dSquares_11.Add(moveThis3);
                            dPossibleSquares.Add(dSquares_11);
                        }
                    }

                    // Vertical counterpart with one piece on each side in the column; the moving
                    // piece comes from the left or right.
                    if (moveThis3Item != null && moveThis4Item != null)
                    {
                        if (moveThis1Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                        {
                            List<Square> dSquares_12 = new List<Square>();
                            dSquares_12.Add(moveHere);
                            dSquares_12.Add(moveThis1);
                            dSquares_12.Add(moveThis3);
                            dSquares_12.Add(moveThis4);
                            dPossibleSquares.Add(dSquares_12);
                        }
                        if (moveThis2Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                        {
                            List<Square> dSquares_13 = new List<Square>();
                            dSquares_13.Add(moveHere);
                            dSquares_13.Add(moveThis2);
                            dSquares_13.Add(moveThis3);
                            dSquares_13.Add(moveThis4);
                            dPossibleSquares.Add(dSquares_13);
                        }
                    }

                    if (Match22Item != null && moveThis4Item != null)
                    {
                        if (moveThis1Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis1))
                        {
                            List<Square> dSquares_14 = new List<Square>();
                            dSquares_14.Add(moveHere);
                            dSquares_14.Add(moveThis1);
                            dSquares_14.Add(Match22);
                            dSquares_14.Add(moveThis4);
                            dPossibleSquares.Add(dSquares_14);
                        }
                        if (moveThis3Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis3))
                        {
                            List<Square> dSquares_15 = new List<Square>();
                            dSquares_15.Add(moveHere);
                            dSquares_15.Add(moveThis3);
                            dSquares_15.Add(Match22);
                            dSquares_15.Add(moveThis4);
                            dPossibleSquares.Add(dSquares_15);
                        }
                        if (moveThis2Item != null && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis2))
                        {
                            List<Square> dSquares_16 = new List<Square>();
                            dSquares_16.Add(moveHere);
                            dSquares_16.Add(moveThis2);
                            dSquares_16.Add(Match22);
                            dSquares_16.Add(moveThis4);
                            dPossibleSquares.Add(dSquares_16);
                        }
                    }

                    if (dPossibleSquares.Count != 0)
                    {
                        int index = Random.Range(0, dPossibleSquares.Count);
                        choicesByTier.Add(1, dPossibleSquares[index]);
                    }

                    // Highest rank wins for this colour, so a rank-4 list beats a rank-3 list even
                    // though both have 6 entries.
                    List<Square> colorBestChoice = GetBestChoice(choicesByTier);
                    if (colorBestChoice != null) choices.Add(i, colorBestChoice);
                }

                // Reduces the per-colour lists to one for this square by length; when no colour
                // gave a shape, a tool square still yields a one-entry list.
                List<Square> bestChoice = GetSquareBestChoice(choices, moveHere);
                if (bestChoice != null)
                    BestChoiceDic.Add(moveHere, bestChoice);
            }
        }
        // Picks one list across all squares, or null when no square produced any; the field now
        // holds that result.
        nextMoveSquares = GetAllBestChoice(BestChoiceDic);
        if (nextMoveSquares != null)
        {
            // ShowTips ignores one-entry tool lists, so a board whose only option is a tool gets
            // no animated hint, and FindNewMatch is not started either.
            ShowTips(nextMoveSquares);
            yield break;
        }

        // Reached only when GetAllBestChoice returned null. The wait below belongs to this
        // coroutine, so StopCheckPossibleCombinesCoroutine during it keeps FindNewMatch from
        // running.
        MatchGameSubSystemMgr.Instance.PromptWordPanelUI.PropWord("NoMoreMatch");
        yield return new WaitForSeconds(0.75f);
        // FindNewMatch has no yield before its yield break, so its whole search, any rearrangement
        // and, on success, the restart of this scan all happen inside this StartCoroutine call.
        StartCoroutine(FindNewMatch());
        MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("Refresh", 1.0f);
    }

    /// <summary>
    /// Chooses among the per-square lists by length: any 6-entry list (rank 4 or 3) first, then 5
    /// (rank 2), then 4 (rank 1), then a one-entry tool list, picking at random within a length.
    /// Example: square A with 6 entries, B with 6 and C with 4 give A or B with equal odds and
    /// never C.
    /// </summary>
    List<Square> GetAllBestChoice(Dictionary<Square, List<Square>> choices)
    {
        List<Square> squares = null;
        Dictionary<int, List<PromptSquares>> weightChoiceDic = new Dictionary<int, List<PromptSquares>>();
        // A null or empty map leaves every bucket missing, so the method returns null.
        if (choices != null && choices.Count != 0)
        {
            foreach (var square in choices.Keys)
            {
                // Lengths are grouped rather than ranks, so a corner shape and a line of five
                // compete as equals here.
                if (choices[square].Count == 6 || choices[square].Count == 5 || choices[square].Count == 4 || choices[square].Count == 1)
                {
                    AddWeightChoices(weightChoiceDic, choices[square].Count, square, choices[square]);
                }
            }
        }

        if (weightChoiceDic.ContainsKey(6))
        {
            // Random.Range with integer bounds never returns Count, and every bucket present holds
            // at least one entry, so the index is always valid.
            int index = Random.Range(0, weightChoiceDic[6].Count);
            squares = weightChoiceDic[6][index].squareList;
        }
        else if (weightChoiceDic.ContainsKey(5))
        {
            int index = Random.Range(0, weightChoiceDic[5].Count);
            squares = weightChoiceDic[5][index].squareList;
        }
        else if (weightChoiceDic.ContainsKey(4))
        {
            // Among three-in-a-line lists, those whose destination square X holds a tool with no
            // top item are preferred; if none do, all of them compete.
            List<List<Square>> hasToolSquareList = new List<List<Square>>();
            for (int i = 0; i < weightChoiceDic[4].Count; i++)
            {
                PromptSquares promptSquares = weightChoiceDic[4][i];
                if (promptSquares.X != null && CheckToolSquare(promptSquares.X))
                {
                    hasToolSquareList.Add(promptSquares.squareList);
                }
            }

            if (hasToolSquareList.Count != 0)
            {
                int index = Random.Range(0, hasToolSquareList.Count);
                squares = hasToolSquareList[index];
            }
            else
            {
                // No tool destination: any three-in-a-line list may be chosen, each with equal
                // odds.
                int index = Random.Range(0, weightChoiceDic[4].Count);
                squares = weightChoiceDic[4][index].squareList;
            }
        }
        else if (weightChoiceDic.ContainsKey(1))
        {
            int index = Random.Range(0, weightChoiceDic[1].Count);
            squares = weightChoiceDic[1][index].squareList;
        }
        // Null when no bucket exists, which CheckPossibleCombines takes as no move on the board.
        return squares;
    }

    /// <summary>
    /// Appends a PromptSquares for square and its list under key, creating the bucket on first use;
    /// each square comes at most once from the caller because the squares are the keys of a
    /// dictionary.
    /// </summary>
    void AddWeightChoices(Dictionary<int, List<PromptSquares>> weightChoiceDic, int key, Square square, List<Square> squares)
    {
        PromptSquares ps = new PromptSquares();
        ps.X = square;
        ps.squareList = squares;
        if (weightChoiceDic.ContainsKey(key))
        {
            weightChoiceDic[key].Add(ps);
        }
        else
        {
            List<PromptSquares> psList = new List<PromptSquares>();
            psList.Add(ps);
            weightChoiceDic.Add(key, psList);
        }
    }

    /// <summary>
    /// Walks colours 0 to 5 and keeps the longest list; a later colour replaces the kept one only
    /// when strictly longer, so on a tie the lower colour index wins. Example: colour 1 with 4
    /// entries and colour 3 with 6 give colour 3's list; colours 2 and 4 both with 6 give colour
    /// 2's. If no colour has a list, it returns a one-entry list holding square when
    /// CheckToolSquare accepts it, otherwise null.
    /// </summary>
    List<Square> GetSquareBestChoice(Dictionary<int, List<Square>> choices, Square square)
    {
        List<Square> squares = null;
        if (choices != null && choices.Count != 0)
        {
            for (int i = 0; i < 6; i++)
            {
                if (choices.ContainsKey(i))
                {
                    if (squares == null)
                    {
                        squares = choices[i];
                    }
                    else
                    {
                        if (choices[i].Count > squares.Count)
                        {
                            squares = choices[i];
                        }
                    }
                }
            }
        }
        // The tool fallback applies only when no colour yields a shape, so a tool square that is
        // also the destination of a line is judged by that line.
        if (squares == null)
        {
            if (square != null && CheckToolSquare(square))
            {
                squares = new List<Square>();
                squares.Add(square);
            }
        }
        return squares;
    }

    /// <summary>
    /// Returns the entry under the highest key present among 4, 3, 2 and 1, or null if none of them
    /// is present; other keys are ignored.
    /// </summary>
    List<Square> GetBestChoice(Dictionary<int, List<Square>> choices)
    {
        List<Square> squares = null;
        if (choices != null)
        {
            if (choices.ContainsKey(4))
            {
                squares = choices[4];
            }
            else if (choices.ContainsKey(3))
            {
                squares = choices[3];
            }
            else if (choices.ContainsKey(2))
            {
                squares = choices[2];
            }
            else if (choices.ContainsKey(1))
            {
                squares = choices[1];
            }
        }
        return squares;
    }
    #endregion

    #region 未找到出現可消除的位置時，重新搜索并交換位置
    //查找有没有可以产生可消除的交换，检查到第一个交换位置时让其产生匹配，并打乱其他方块，已经匹配的方块不动
    IEnumerator FindNewMatch()
    {
        Square moveHere, moveThis, match1, match2;
        // Columns outer and rows inner, so the first hit is in the lowest column, then the lowest
        // row. The loop never yields before a hit, so the whole search runs in the frame it
        // starts; if no square passes any pattern, the coroutine ends without changing the board
        // or the game state.
        for (int col = 0; col < MatchGameSubSystemMgr.Instance.DM.curLevelData.col; col++)
        {
            for (int row = 0; row < MatchGameSubSystemMgr.Instance.DM.curLevelData.row; row++)
            {
                // Sixteen patterns follow for each square. Each names moveHere, the neighbour
                // moveThis to swap with it, and match1 and match2, which would line up with the
                // piece that lands on moveHere. This one takes moveThis at row+1 with the line to
                // the left at col-1 and col-2.
                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row + 1, col);
                match1 = GetSquare(row, col - 1);
                match2 = GetSquare(row, col - 2);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    // HandleRandomSwitch recolours the four squares so the pattern becomes a real
                    // move; when it cannot, the game state is set to Over. Either way the search
                    // ends at the first pattern that passes.
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row - 1, col);
                match1 = GetSquare(row, col - 1);
                match2 = GetSquare(row, col - 2);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                // This and the next pattern take moveThis from row+1 and row-1 with the line to
                // the right at col+1 and col+2.
                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row + 1, col);
                match1 = GetSquare(row, col + 1);
                match2 = GetSquare(row, col + 2);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row - 1, col);
                match1 = GetSquare(row, col + 1);
                match2 = GetSquare(row, col + 2);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                // moveThis to the right with the line in the same column at row-2 and row-1; the
                // next pattern uses row+1 and row+2 instead.
                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row, col + 1);
                match1 = GetSquare(row - 2, col);
                match2 = GetSquare(row - 1, col);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row, col + 1);
                match1 = GetSquare(row + 1, col);
                match2 = GetSquare(row + 2, col);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }


                // moveThis to the left with the line at row-1 and row-2; the next pattern uses
                // row+1 and row+2.
                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row, col - 1);
                match1 = GetSquare(row - 1, col);
                match2 = GetSquare(row - 2, col);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row, col - 1);
                match1 = GetSquare(row + 1, col);
                match2 = GetSquare(row + 2, col);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                // Straight swaps: the piece from col-1 lands on moveHere and lines up with col+1
                // and col+2; the following three do the same from the right and from row-1 and
                // row+1 along the column.
                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row, col - 1);
                match1 = GetSquare(row, col + 1);
                match2 = GetSquare(row, col + 2);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row, col + 1);
                match1 = GetSquare(row, col - 1);
                match2 = GetSquare(row, col - 2);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row - 1, col);
                match1 = GetSquare(row + 1, col);
                match2 = GetSquare(row + 2, col);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row + 1, col);
                match1 = GetSquare(row - 1, col);
                match2 = GetSquare(row - 2, col);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }


                // Middle cases: the piece lands between two line squares, here from the left or
                // right with the line at row+1 and row-1; the last two take it from row-1 or row+1
                // with the line at col-1 and col+1.
                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row, col - 1);
                match1 = GetSquare(row + 1, col);
                match2 = GetSquare(row - 1, col);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row, col + 1);
                match1 = GetSquare(row + 1, col);
                match2 = GetSquare(row - 1, col);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row - 1, col);
                match1 = GetSquare(row, col - 1);
                match2 = GetSquare(row, col + 1);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }

                moveHere = GetSquare(row, col);
                moveThis = GetSquare(row + 1, col);
                match1 = GetSquare(row, col - 1);
                match2 = GetSquare(row, col + 1);
                if (CheckSquaresCanGenMatch(moveHere, moveThis, match1, match2))
                {
                    if (!HandleRandomSwitch(moveHere, moveThis, match1, match2))
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
                    }
                    else
                        ResetCheckPossibleCombines();
                    yield break;
                }
            }
        }
    }

    //产生可交换的条件后，随机打乱除Match外的其他方块(匹配的块不做交换)
    bool HandleRandomSwitch(Square moveHere, Square moveThis, Square Match1, Square Match2)
    {
        //所有颜色的还没有匹配的方块
        List<Square> nonPlainSquares = new List<Square>();
        // This collects every plain piece of every colour. Whatever is not
        // pinned into the forced match gets shuffled.
        List<Square> plainSquares = new List<Square>();
        // One entry per colour index, so colorsSquares[i] ends up holding the plain pieces of
        // colour i.
        List<List<Square>> colorsSquares = new List<List<Square>>();
        // For each colour, pieces are dropped if they carry a top item or a middle item that is
        // not a plain piece, so only plain pieces are moved.
        for (int i = 0; i < 6; i++)
        {
            // The same scratch list is reused for every colour, so it is emptied at the top of
            // each pass.
            nonPlainSquares.Clear();
            // The returned list is filtered by Remove calls below and then stored as this colour's
            // entry.
            List<Square> squares = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquaresByColor(i);

            for (int j = 0; j < squares.Count; j++)
            {
                //移除有特效的方块
                if (squares[j].IsHaveItem((int)LayerCategory.Top) || (squares[j].IsHaveItem((int)LayerCategory.Middle) && squares[j].ItemsDic[(int)LayerCategory.Middle].ID != ItemID.Piece))
                {
                    nonPlainSquares.Add(squares[j]);
                }
            }
            // Removal waits until the j loop ends, since removing inside it would shift later
            // entries and skip some.
            for (int k = 0; k < nonPlainSquares.Count; k++)
            {
                if (squares.Contains(nonPlainSquares[k])) squares.Remove(nonPlainSquares[k]);
            }
            colorsSquares.Add(squares);
            plainSquares.AddRange(squares);
        }

        bool foundLineColor = false;
        Square moveHereSource = null, moveThisSource = null, match1Source = null, match2Source = null;
        // Takes the first colour with at least three plain pieces and uses its first three as the
        // line pieces. Example: counts 2, 5 and 4 for colours 0, 1 and 2 pick colour 1. If no
        // colour qualifies, no forced move can be built and false is returned.
        for (int i = 0; i < colorsSquares.Count; i++)
        {
            List<Square> curMatchSquares = colorsSquares[i];
            // Three is the minimum because one piece goes to moveThis and two to match1 and
            // match2.
            if (curMatchSquares.Count >= 3)
            {
                foundLineColor = true;
                match1Source = curMatchSquares[0];
                match2Source = curMatchSquares[1];
                moveThisSource = curMatchSquares[2];
                plainSquares.Remove(match1Source);
                plainSquares.Remove(match2Source);
                plainSquares.Remove(moveThisSource);
                // Only the first qualifying colour is used; the break leaves later colours
                // unexamined.
                break;
            }
        }
        if (foundLineColor)
        {
            bool foundOtherColor = false;
            for (int i = 0; i < colorsSquares.Count; i++)
            {
                List<Square> curMatchSquares = colorsSquares[i];
                // moveHereSource must differ in colour from moveThisSource. If they matched, moveHere
                // would already complete the line and the board would start with a match.
                if (curMatchSquares.Count > 0 && curMatchSquares[0].ItemsDic[(int)LayerCategory.Middle].Color != moveThisSource.ItemsDic[(int)LayerCategory.Middle].Color)
                {
                    moveHereSource = curMatchSquares[0];
                    plainSquares.Remove(moveHereSource);
                    foundOtherColor = true;
                    break;
                }
            }
            // False when no colour list starts with a piece of a different colour from
            // moveThisSource, since moveHere would then have to take the line colour too.
            if (foundOtherColor)
            {
                // Each call pairs a source square with its target; the sources were chosen so
                // moveThis, match1 and match2 receive the line colour and moveHere a different
                // one.
                MatchGameSubSystemMgr.Instance.LevelSystem.SwitchWithSquare(moveHereSource, moveHere);
                MatchGameSubSystemMgr.Instance.LevelSystem.SwitchWithSquare(match1Source, Match1);
                MatchGameSubSystemMgr.Instance.LevelSystem.SwitchWithSquare(match2Source, Match2);
                MatchGameSubSystemMgr.Instance.LevelSystem.SwitchWithSquare(moveThisSource, moveThis);
                // The four targets are taken out of the shuffle; the four sources were removed
                // earlier, so up to eight squares stay fixed.
                plainSquares.RemoveAll(s => s == moveHere || s == Match1 || s == Match2 || s == moveThis);

                RandomSwitch(plainSquares);
                // The shuffle repeats until no ready-made line of three exists in any direction,
                // so the new layout does not clear itself before the player acts. Pieces that are
                // not shuffled may hold a line whatever the shuffle does, so the tries are bounded.
                for (int tries = 0; tries < 100 && MatchGameSubSystemMgr.Instance.LevelSystem.GetAllMatch(FindDir.All, 3).Count > 0; tries++)
                {
                    // Each retry shuffles the current layout again rather than restoring an
                    // earlier one; after 100 retries the board is kept even if a line remains.
                    RandomSwitch(plainSquares);
                }

                //结束处理防止玩家滑动
                float moveTime = 0.5f;
                // All tweens are joined, so they run together over 0.5 seconds, each moving a
                // middle item from where it is drawn to its square's position.
                Sequence curDOTSequence = DOTween.Sequence();
                curDOTSequence.Join(moveHereSource.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(moveHereSource.transform.position, moveTime));
                curDOTSequence.Join(match1Source.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(match1Source.transform.position, moveTime));
                curDOTSequence.Join(match2Source.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(match2Source.transform.position, moveTime));
                curDOTSequence.Join(moveThisSource.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(moveThisSource.transform.position, moveTime));
                curDOTSequence.Join(moveHere.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(moveHere.transform.position, moveTime));
                curDOTSequence.Join(Match1.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(Match1.transform.position, moveTime));
                curDOTSequence.Join(Match2.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(Match2.transform.position, moveTime));
                curDOTSequence.Join(moveThis.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(moveThis.transform.position, moveTime));
                // Shuffled squares are animated too, since their items may have changed squares; a
                // square left in place just tweens to where it already is.
                foreach (Square square in plainSquares)
                {
                    curDOTSequence.Join(square.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(square.transform.position, moveTime));
                }
                // Appended after the joined tweens, so the state is set to Playing only when every
                // move has finished; the scan restarted by the caller does not wait for this.
                curDOTSequence.AppendCallback(() =>
                {
                    MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Playing;
                });
                curDOTSequence.Play();
                // True tells FindNewMatch to restart the hint scan.
                return true;
            }
            else
                return false;
        }
        else
        {
            // No colour has three plain pieces; FindNewMatch then sets the game state to Over.
            return false;
        }
    }

    /// <summary>
    /// Pairs the given squares at random and switches each pair once. Working on a copy leaves the
    /// caller's list unchanged, which HandleRandomSwitch needs because it shuffles and then
    /// animates the same list. Example: five squares give two switches and one square untouched;
    /// zero or one square gives none.
    /// </summary>
    void RandomSwitch(List<Square> allSquares)
    {
        List<Square> cacheList = new List<Square>();
        for (int i = 0; i < allSquares.Count; i++)
        {
            cacheList.Add(allSquares[i]);
        }
        Square first = null, second = null;
        // Both picks are removed from the copy, so no square takes part in two switches in one
        // call.
        while (cacheList.Count > 1)
        {
            int index = Random.Range(0, cacheList.Count);
            first = cacheList[index];
            cacheList.Remove(first);

            index = Random.Range(0, cacheList.Count);
            second = cacheList[index];
            cacheList.Remove(second);
            MatchGameSubSystemMgr.Instance.LevelSystem.SwitchWithSquare(first, second);
        }
    }
    #endregion

    #region 2方块可以交换并产生匹配的条件
    //产生可消除的条件
    bool CheckSquaresCanGenMatch(Square moveHere, Square moveThis, Square match1, Square match2)
    {
        // Only presence, plain pieces, the absence of a top item on the two swapping
        // squares, and switchability are checked. Colour is left to the rearrangement.
        if (moveHere == null || moveThis == null || match1 == null || match2 == null) return false;
        if (!moveHere.IsHaveItem((int)LayerCategory.Middle) || !moveThis.IsHaveItem((int)LayerCategory.Middle) || !match1.IsHaveItem((int)LayerCategory.Middle) || !match2.IsHaveItem((int)LayerCategory.Middle)) return false;
        if (moveHere.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece || moveThis.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece ||
            match1.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece || match2.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece) return false;
        if (moveHere.IsHaveItem((int)LayerCategory.Top) || moveThis.IsHaveItem((int)LayerCategory.Top)) return false;

        if (!MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis)) return false;
        return true;
    }

    /// <summary>
    /// Returns null when the level system is not set; otherwise whatever LevelSystem.GetSquare
    /// returns for those indices, including ones outside the board, and every caller here checks
    /// the result for null.
    /// </summary>
    Square GetSquare(int row, int col)
    {
        if (MatchGameSubSystemMgr.Instance.LevelSystem == null)
            return null;
        return MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row, col);
    }

    /// <summary>
    /// True when moveThis, match1 and match2 are Pieces of one colour and moveHere and moveThis can
    /// switch, meaning that swap would make a line now. Unlike CheckSquaresCanGenMatch, moveHere
    /// only needs to exist, and top items are not checked.
    /// </summary>
    bool CheckSquaresMatch(Square moveHere, Square moveThis, Square match1, Square match2)
    {
        if (moveHere == null || moveThis == null || match1 == null || match2 == null) return false;
        if (!moveThis.IsHaveItem((int)LayerCategory.Middle) || !match1.IsHaveItem((int)LayerCategory.Middle) || !match2.IsHaveItem((int)LayerCategory.Middle)) return false;
        if (moveThis.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece || match1.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece ||
            match2.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece) return false;
        if (match1.ItemsDic[(int)LayerCategory.Middle].Color == match2.ItemsDic[(int)LayerCategory.Middle].Color
            && match1.ItemsDic[(int)LayerCategory.Middle].Color == moveThis.ItemsDic[(int)LayerCategory.Middle].Color
            && MatchGameSubSystemMgr.Instance.LevelSystem.CanSwitchBetweenNeighbors(moveHere, moveThis))
        {
            return true;
        }
        return false;
    }
    #endregion


    #region 提示
    /// <summary>
    /// A tool square holds a tool in the middle and no top item.
    /// </summary>
    bool CheckToolSquare(Square square)
    {
        if (square == null) return false;
        if (!square.IsHaveItem((int)LayerCategory.Middle) || square.IsHaveItem((int)LayerCategory.Top)) return false;
        // Only the Tool item type qualifies; a Piece or any other type returns false.
        if (square.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Tool) return true;
        return false;
    }
    /// <summary>
    /// Encodes where moveThis lies from moveHere: 1 same row with higher col, 2 same row otherwise,
    /// 3 same column with higher row, 4 same column otherwise, 0 when they share neither. Example:
    /// moveHere at (2,3) and moveThis at (2,4) give 1. The value goes to PlayPromptAni, and 0 is
    /// also what the line pieces receive.
    /// </summary>
    private int GetSwitchPos(Square moveHere, Square moveThis)
    {
        int pos = 0;
        if (moveHere.Row == moveThis.Row)
        {
            if (moveHere.Col < moveThis.Col)
            {
                pos = 1;
            }
            else
            {
                pos = 2;
            }
        }
        else if (moveHere.Col == moveThis.Col)
        {
            if (moveHere.Row < moveThis.Row)
            {
                pos = 3;
            }
            else
            {
                pos = 4;
            }
        }
        return pos;
    }

    /// <summary>
    /// Animates the hint: the moving piece at entry 1 gets the direction from GetSwitchPos and
    /// every line piece from entry 2 on gets 0, while the destination at entry 0 is not animated.
    /// Lists under 4 entries, such as a one-entry tool hint, are ignored.
    /// </summary>
    private void SetPlayerTips(List<Square> tipSquares)
    {
        if (tipSquares == null || tipSquares.Count < 4)
        {
            return;
        }

        if (tipSquares.Count >= 4)
        {
            int switchPos = GetSwitchPos(tipSquares[0], tipSquares[1]);
            if (tipSquares[1].ItemsDic[(int)LayerCategory.Middle] != null)
                tipSquares[1].ItemsDic[(int)LayerCategory.Middle].PlayPromptAni(switchPos);
            for (int i = 2; i < tipSquares.Count; i++)
            {
                if (tipSquares[i].ItemsDic[(int)LayerCategory.Middle] != null)
                    tipSquares[i].ItemsDic[(int)LayerCategory.Middle].PlayPromptAni(0);
            }
        }
    }

    /// <summary>
    /// Starts the hint loop for any list of two or more entries, running PlayPromptAni when the
    /// timer of 7 fires. Null and one-entry tool lists start nothing, and StopTips returns early on
    /// the same test, so the two stay in step.
    /// </summary>
    void ShowTips(List<Square> nextMoveSquares)
    {
        if (nextMoveSquares == null || nextMoveSquares.Count == 1) return;
        LoopTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(7, PlayPromptAni);
    }

    /// <summary>
    /// Plays the prompt on the current nextMoveSquares and creates the next timer with itself as
    /// callback, so the prompt repeats until StopTips removes the timer held in LoopTimer.
    /// </summary>
    private void PlayPromptAni()
    {
        SetPlayerTips(nextMoveSquares);
        LoopTimer = MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(7, PlayPromptAni);
    }

    /// <summary>
    /// Removes the pending timer and stops prompt animations on the listed squares. It relies on
    /// nextMoveSquares still holding the hint, so it has to run before that list is cleared.
    /// </summary>
    public void StopTips()
    {
        if (nextMoveSquares == null || nextMoveSquares.Count == 1) return;
        // Because PlayPromptAni stores each new timer, the one removed here is the one still
        // pending.
        if (LoopTimer != null) LoopTimer.Remove();
        StopPlayerTips(nextMoveSquares);
    }

    /// <summary>
    /// Stops the prompt on every listed square that still has a middle item, including the
    /// destination at entry 0.
    /// </summary>
    private void StopPlayerTips(List<Square> tipSquares)
    {
        if (tipSquares == null || tipSquares.Count < 4)
        {
            return;
        }

        for (int i = 0; i < tipSquares.Count; i++)
        {
            // Squares whose middle item has gone since the hint was shown are skipped.
            if (tipSquares[i].IsHaveItem((int)LayerCategory.Middle))
                tipSquares[i].ItemsDic[(int)LayerCategory.Middle].StopPromptAni();
        }
    }
    #endregion

    /// <summary>
    /// Restarts from scratch: stops any hint loop and running scan, then starts a new scan, which
    /// begins reading squares only on the next frame.
    /// </summary>
    void ResetCheckPossibleCombines()
    {
        StopCheckPossibleCombinesCoroutine();
        ProcessCheckPossibleCombines();
    }

    /// <summary>
    /// Public entry point for a scan. Only the latest handle is kept, so ResetCheckPossibleCombines
    /// stops the current scan before starting another.
    /// </summary>
    public void ProcessCheckPossibleCombines()
    {
        checkCoroutine = StartCoroutine(CheckPossibleCombines());
    }

    /// <summary>
    /// StopTips runs first because it reads nextMoveSquares; clearing the list first would leave
    /// fewer than four entries, so StopPlayerTips would return without stopping the animations.
    /// Stopping the scan during its 0.75-second wait also keeps FindNewMatch from starting.
    /// </summary>
    public void StopCheckPossibleCombinesCoroutine()
    {
        StopTips();
        if (nextMoveSquares != null)
            nextMoveSquares.Clear();
        if (checkCoroutine != null)
            StopCoroutine(checkCoroutine);
    }

    /// <summary>
    /// Pairs a destination square X with the candidate list found for it, so GetAllBestChoice can
    /// test X for a tool after grouping lists by length.
    /// </summary>
    private class PromptSquares
    {
        /// <summary>
        /// The destination square, a key of the scan's map.
        /// </summary>
        public Square X;
        /// <summary>
        /// The candidate list for X, in the entry order SetPlayerTips expects.
        /// </summary>
        public List<Square> squareList;
    }
}
