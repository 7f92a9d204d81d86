/*
 * Works out which board squares each tool or special piece affects, turns level-layout symbols
 * into item descriptions, and hands out pooled item instances. The methods ending in 2 return a
 * queue of lists, one list per wave, ordered by distance from the target, so a caller can dequeue
 * and handle nearer squares before farther ones. The other area methods return one flat list.
 * Every shape is built from GetSquare lookups, and any lookup that returns null is skipped.
 * GetGenerateItemInfo keeps remainNotRandColors and curRandColorValue between calls, so
 * random-colour symbols draw from a colour pool that shrinks as it is used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class LevelSystem : IGameSystem
{
    /// <summary>
    /// 如果targetSquare为null返回null
    /// </summary>
    private Queue<List<Square>> GetSquaresForThreeCrossTool2(Square targetSquare)
    {
        // Wave 1 is the full ring of up to 8 cells around the target. Each later wave i is a band
        // three cells wide at distance i in each of the four directions: rows Row±i at columns
        // Col-1..Col+1, and columns Col±i at rows Row-1..Row+1. That gives at most 12 cells per
        // wave.
        if (targetSquare == null)
        {
            return null;
        }

        Queue<List<Square>> squaresQueue = new Queue<List<Square>>();

        // These are the distances from the target to each board edge. On a 9x9 board with the
        // target at row 2, col 4 they are up 2, down 6, left 4, right 4, so maxDistance is 6 and the
        // loop below runs waves 2 to 6.
        int up = targetSquare.Row;
        // The row and column counts come from the current level data, not from the squares
        // themselves. With 9 rows and the target on row 8, down is 0.
        int down = m_MGame.DM.curLevelData.row - targetSquare.Row - 1;
        int left = targetSquare.Col;
        int right = m_MGame.DM.curLevelData.col - targetSquare.Col - 1;

        int maxUpDown = Mathf.Max(up, down);
        int maxLeftRight = Mathf.Max(left, right);
        int maxDistance = Mathf.Max(maxUpDown, maxLeftRight);

        // The first wave is built by hand because at distance 1 the four bands would share their
        // corner cells. The eight single lookups give each neighbour exactly once.
        List<Square> firstLoop = new List<Square>();
        Square ul = GetSquare(targetSquare.Row - 1, targetSquare.Col - 1);
        Square utm = GetSquare(targetSquare.Row - 1, targetSquare.Col);
        Square ur = GetSquare(targetSquare.Row - 1, targetSquare.Col + 1);

        Square ml = GetSquare(targetSquare.Row, targetSquare.Col - 1);
        Square mr = GetSquare(targetSquare.Row, targetSquare.Col + 1);

        Square dl = GetSquare(targetSquare.Row + 1, targetSquare.Col - 1);
        Square dtm = GetSquare(targetSquare.Row + 1, targetSquare.Col);
        Square dr = GetSquare(targetSquare.Row + 1, targetSquare.Col + 1);

        if (ul != null)
        {
            firstLoop.Add(ul);
        }
        if (utm != null)
        {
            firstLoop.Add(utm);
        }
        if (ur != null)
        {
            firstLoop.Add(ur);
        }
        if (ml != null)
        {
            firstLoop.Add(ml);
        }
        if (mr != null)
        {
            firstLoop.Add(mr);
        }
        if (dl != null)
        {
            firstLoop.Add(dl);
        }
        if (dtm != null)
        {
            firstLoop.Add(dtm);
        }
        if (dr != null)
        {
            firstLoop.Add(dr);
        }

        // An empty wave is never enqueued, so a queue position matches a distance only while every
        // earlier wave had at least one cell.
        if (firstLoop.Count != 0)
        {
            squaresQueue.Enqueue(firstLoop);
        }

        // The loop starts at 2 because the ring above already covers distance 1. For i >= 2 the
        // row bands and column bands cannot overlap, since a shared cell would need |i| <= 1. So
        // no square appears twice in a wave.
        for (int i = 2; i <= maxDistance; i++)
        {
            List<Square> loop = new List<Square>();

            Square utm2 = GetSquare(targetSquare.Row - i, targetSquare.Col);
            Square utl2 = GetSquare(targetSquare.Row - i, targetSquare.Col - 1);
            Square utr2 = GetSquare(targetSquare.Row - i, targetSquare.Col + 1);

            Square dtm2 = GetSquare(targetSquare.Row + i, targetSquare.Col);
            Square dtl2 = GetSquare(targetSquare.Row + i, targetSquare.Col - 1);
            Square dtr2 = GetSquare(targetSquare.Row + i, targetSquare.Col + 1);

            Square ml2 = GetSquare(targetSquare.Row, targetSquare.Col - i);
            Square mlu2 = GetSquare(targetSquare.Row - 1, targetSquare.Col - i);
            Square mld2 = GetSquare(targetSquare.Row + 1, targetSquare.Col - i);

            Square mr2 = GetSquare(targetSquare.Row, targetSquare.Col + i);
            Square mru2 = GetSquare(targetSquare.Row - 1, targetSquare.Col + i);
            Square mrd2 = GetSquare(targetSquare.Row + 1, targetSquare.Col + i);

            if (utm2 != null)
            {
                loop.Add(utm2);
            }
            if (utl2 != null)
            {
                loop.Add(utl2);
            }
            if (utr2 != null)
            {
                loop.Add(utr2);
            }
            if (dtm2 != null)
            {
                loop.Add(dtm2);
            }
            if (dtl2 != null)
            {
                loop.Add(dtl2);
            }
            if (dtr2 != null)
            {
                loop.Add(dtr2);
            }
            if (ml2 != null)
            {
                loop.Add(ml2);
            }
            if (mlu2 != null)
            {
                loop.Add(mlu2);
            }
            if (mld2 != null)
            {
                loop.Add(mld2);
            }
            if (mr2 != null)
            {
                loop.Add(mr2);
            }
            if (mru2 != null)
            {
                loop.Add(mru2);
            }
            if (mrd2 != null)
            {
                loop.Add(mrd2);
            }

            // On the 9x9 example, wave 5 keeps only the three cells of row 7 around col 4, and
            // wave 6 keeps the three cells of row 8. Every other lookup at those distances returns
            // null.
            if (loop.Count != 0)
            {
                squaresQueue.Enqueue(loop);
            }
        }

        return squaresQueue;
    }


    /// <summary>
    /// Returns the diamond of cells within Manhattan distance 3 of the target, target included, as
    /// one flat list. The rows from Row-3 down to Row+3 hold 1, 3, 5, 7, 5, 3 and 1 cells, so there
    /// are at most 25 cells, listed top row first and left to right. targetSquare must be non-null
    /// because its Row and Col are read with no check.
    /// </summary>
    private List<Square> GetSquaresForBombTool(Square targetSquare)
    {
        List<Square> squares = new List<Square>();

        Square top = GetSquare(targetSquare.Row - 3, targetSquare.Col);
        if (top != null)
        {
            squares.Add(top);
        }

        for (int col = targetSquare.Col - 1; col <= targetSquare.Col + 1; col++)
        {
            Square square = GetSquare(targetSquare.Row - 2, col);
            if (square != null)
            {
                squares.Add(square);
            }
        }

        for (int col = targetSquare.Col - 2; col <= targetSquare.Col + 2; col++)
        {
            Square square = GetSquare(targetSquare.Row - 1, col);
            if (square != null)
            {
                squares.Add(square);
            }
        }

        // This centre row runs from Col-3 to Col+3, so it is the only place the target square
        // itself is added.
        for (int col = targetSquare.Col - 3; col <= targetSquare.Col + 3; col++)
        {
            Square square = GetSquare(targetSquare.Row, col);
            if (square != null)
            {
                squares.Add(square);
            }
        }

        for (int col = targetSquare.Col - 2; col <= targetSquare.Col + 2; col++)
        {
            Square square = GetSquare(targetSquare.Row + 1, col);
            if (square != null)
            {
                squares.Add(square);
            }
        }

        for (int col = targetSquare.Col - 1; col <= targetSquare.Col + 1; col++)
        {
            Square square = GetSquare(targetSquare.Row + 2, col);
            if (square != null)
            {
                squares.Add(square);
            }
        }

        Square bottom = GetSquare(targetSquare.Row + 3, targetSquare.Col);
        if (bottom != null)
        {
            squares.Add(bottom);
        }

        return squares;
    }

    /// <summary>
    /// Two waves: wave 1 is the up to 4 orthogonal neighbours, and wave 2 is every cell at
    /// Manhattan distance exactly 2. Wave 2 holds the 4 cells two steps straight out plus the 4
    /// diagonal neighbours, up to 8 cells. The target itself is never included, and a wave left
    /// empty is not enqueued.
    /// </summary>
    private Queue<List<Square>> GetSquaresForBombTool2(Square targetSquare)
    {
        if (targetSquare == null)
        {
            return null;
        }

        Queue<List<Square>> squaresQueue = new Queue<List<Square>>();

        List<Square> firstLoop = new List<Square>();

        Square utm = GetSquare(targetSquare.Row - 1, targetSquare.Col);
        Square dtm = GetSquare(targetSquare.Row + 1, targetSquare.Col);
        Square ml = GetSquare(targetSquare.Row, targetSquare.Col - 1);
        Square mr = GetSquare(targetSquare.Row, targetSquare.Col + 1);

        if (utm != null)
        {
            firstLoop.Add(utm);
        }
        if (dtm != null)
        {
            firstLoop.Add(dtm);
        }
        if (ml != null)
        {
            firstLoop.Add(ml);
        }
        if (mr != null)
        {
            firstLoop.Add(mr);
        }

        if (firstLoop.Count != 0)
        {
            squaresQueue.Enqueue(firstLoop);
        }

        List<Square> secondLoop = new List<Square>();

        Square utm2 = GetSquare(targetSquare.Row - 2, targetSquare.Col);
        Square dtm2 = GetSquare(targetSquare.Row + 2, targetSquare.Col);
        Square ml2 = GetSquare(targetSquare.Row, targetSquare.Col - 2);
        Square mr2 = GetSquare(targetSquare.Row, targetSquare.Col + 2);

        // The diagonal neighbours belong to the second wave, not the first, because waves here are
        // grouped by Manhattan distance. A diagonal cell is one row plus one column away, which
        // makes 2.
        Square utl2 = GetSquare(targetSquare.Row - 1, targetSquare.Col - 1);
        Square dtl2 = GetSquare(targetSquare.Row + 1, targetSquare.Col - 1);
        Square utr2 = GetSquare(targetSquare.Row - 1, targetSquare.Col + 1);
        Square dtr2 = GetSquare(targetSquare.Row + 1, targetSquare.Col + 1);

        if (utm2 != null)
        {
            secondLoop.Add(utm2);
        }
        if (dtm2 != null)
        {
            secondLoop.Add(dtm2);
        }
        if (ml2 != null)
        {
            secondLoop.Add(ml2);
        }
        if (mr2 != null)
        {
            secondLoop.Add(mr2);
        }

        if (utl2 != null)
        {
            secondLoop.Add(utl2);
        }
        if (dtl2 != null)
        {
            secondLoop.Add(dtl2);
        }
        if (utr2 != null)
        {
            secondLoop.Add(utr2);
        }
        if (dtr2 != null)
        {
            secondLoop.Add(dtr2);
        }

        if (secondLoop.Count != 0)
        {
            squaresQueue.Enqueue(secondLoop);
        }

        return squaresQueue;
    }


    /// <summary>
    /// Picks one piece colour at random and returns every square holding an uncovered middle-layer
    /// Piece of that colour. Colours 0 to 5 are scanned, and a colour with no matching squares gets
    /// no dictionary entry. Each colour present on the board is then equally likely, however many
    /// squares it has.
    /// </summary>
    private List<Square> GetSquaresForBallPlus()
    {
        List<Square> squares = GetAllSquares();
        Dictionary<int, List<Square>> squaresDic = new Dictionary<int, List<Square>>();

        for (int color = 0; color < 6; color++)
        {
            List<Square> list = new List<Square>();
            foreach (Square square in squares)
            {
                // A square with anything on the top layer is left out even if a matching piece
                // sits underneath it.
                if (square.IsHaveItem((int)LayerCategory.Top))
                {
                    continue;
                }
                if (!square.IsHaveItem((int)LayerCategory.Middle))
                {
                    continue;
                }
                // ItemsDic is indexed only after the IsHaveItem check above has confirmed there is
                // a middle-layer entry.
                if (square.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece && square.ItemsDic[(int)LayerCategory.Middle].Color == color)
                {
                    list.Add(square);
                }
            }

            if (list.Count != 0)
            {
                squaresDic.Add(color, list);
            }
        }

        List<int> canSelectColorList = new List<int>();
        foreach (int color in squaresDic.Keys)
        {
            canSelectColorList.Add(color);
        }

        // Unity's integer Random.Range excludes its upper bound. With colours 0 and 3 present,
        // canSelectColorList is [0, 3], so Range(0, 2) yields index 0 or 1.
        int randIndex = Random.Range(0, canSelectColorList.Count);

        return squaresDic[canSelectColorList[randIndex]];
    }

    private List<Square> GetSquaresForStrongBombTool(Square targetSquare)
    {
        // 获取左相邻砖块
        Square left = GetLeftNeighbor(targetSquare);
        // 获取右相邻砖块
        Square right = GetRightNeighbor(targetSquare);
        // 获取上相邻砖块
        Square up = GetUpNeighbor(targetSquare);
        // 获取下相邻砖块
        Square down = GetDownNeighbor(targetSquare);
        // 获取左上相邻砖块
        Square leftUp = GetLeftUpNeighbor(targetSquare);
        // 获取左下相邻砖块
        Square leftDown = GetLeftDownNeighbor(targetSquare);
        // 获取右上相邻砖块
        Square rightUp = GetRightUpNeighbor(targetSquare);
        // 获取右下相邻砖块
        Square rightDown = GetRightDownNeighbor(targetSquare);
        // 获取上方砖块
        Square twoUp = GetSquare(targetSquare.Row - 2, targetSquare.Col);
        // 获取下方砖块
        Square twoDown = GetSquare(targetSquare.Row + 2, targetSquare.Col);
        // 获取左方砖块
        Square twoLeft = GetSquare(targetSquare.Row, targetSquare.Col - 2);
        // 获取右方砖块
        Square twoRight = GetSquare(targetSquare.Row, targetSquare.Col + 2);
        // Returns the target first, then up to 12 more cells: the eight neighbour helpers' results
        // and the four cells two steps straight out, which is 13 squares at most. targetSquare is
        // added with no null check, and its Row and Col were already read above, so it must be
        // non-null.
        List<Square> squares = new List<Square>();
        squares.Add(targetSquare);
        if (left != null)
        {
            squares.Add(left);
        }
        if (right != null)
        {
            squares.Add(right);
        }
        if (up != null)
        {
            squares.Add(up);
        }
        if (down != null)
        {
            squares.Add(down);
        }
        if (twoLeft != null)
        {
            squares.Add(twoLeft);
        }
        if (twoRight != null)
        {
            squares.Add(twoRight);
        }
        if (twoUp != null)
        {
            squares.Add(twoUp);
        }
        if (twoDown != null)
        {
            squares.Add(twoDown);
        }
        if (leftUp != null)
        {
            squares.Add(leftUp);
        }
        if (leftDown != null)
        {
            squares.Add(leftDown);
        }
        if (rightUp != null)
        {
            squares.Add(rightUp);
        }
        if (rightDown != null)
        {
            squares.Add(rightDown);
        }
        return squares;
    }

    /// <summary>
    /// Four waves by Manhattan distance 1 to 4, holding at most 4, 8, 12 and 16 cells. Unlike the
    /// other wave methods, each wave is enqueued even when empty. The queue therefore always holds
    /// exactly four lists, and the nth list always means distance n.
    /// </summary>
    private Queue<List<Square>> GetSquaresForStrongBombTool2(Square targetSquare)
    {
        if (targetSquare == null)
        {
            return null;
        }

        Queue<List<Square>> squaresQueue = new Queue<List<Square>>();

        List<Square> firstLoop = new List<Square>();

        Square utm = GetSquare(targetSquare.Row - 1, targetSquare.Col);
        Square dtm = GetSquare(targetSquare.Row + 1, targetSquare.Col);
        Square ml = GetSquare(targetSquare.Row, targetSquare.Col - 1);
        Square mr = GetSquare(targetSquare.Row, targetSquare.Col + 1);

        if (utm != null)
        {
            firstLoop.Add(utm);
        }
        if (dtm != null)
        {
            firstLoop.Add(dtm);
        }
        if (ml != null)
        {
            firstLoop.Add(ml);
        }
        if (mr != null)
        {
            firstLoop.Add(mr);
        }

        squaresQueue.Enqueue(firstLoop);

        List<Square> secondLoop = new List<Square>();

        Square utm2 = GetSquare(targetSquare.Row - 2, targetSquare.Col);
        Square dtm2 = GetSquare(targetSquare.Row + 2, targetSquare.Col);
        Square ml2 = GetSquare(targetSquare.Row, targetSquare.Col - 2);
        Square mr2 = GetSquare(targetSquare.Row, targetSquare.Col + 2);

        Square utl2 = GetSquare(targetSquare.Row - 1, targetSquare.Col - 1);
        Square dtl2 = GetSquare(targetSquare.Row + 1, targetSquare.Col - 1);
        Square utr2 = GetSquare(targetSquare.Row - 1, targetSquare.Col + 1);
        Square dtr2 = GetSquare(targetSquare.Row + 1, targetSquare.Col + 1);

        if (utm2 != null)
        {
            secondLoop.Add(utm2);
        }
        if (dtm2 != null)
        {
            secondLoop.Add(dtm2);
        }
        if (ml2 != null)
        {
            secondLoop.Add(ml2);
        }
        if (mr2 != null)
        {
            secondLoop.Add(mr2);
        }

        if (utl2 != null)
        {
            secondLoop.Add(utl2);
        }
        if (dtl2 != null)
        {
            secondLoop.Add(dtl2);
        }
        if (utr2 != null)
        {
            secondLoop.Add(utr2);
        }
        if (dtr2 != null)
        {
            secondLoop.Add(dtr2);
        }

        squaresQueue.Enqueue(secondLoop);

        List<Square> thirdLoop = new List<Square>();

        // Distance 3 ring: the four cells three steps straight out, then the (±2, ±1) cells, then
        // the (±1, ±2) cells, 12 in all.
        Square utm3 = GetSquare(targetSquare.Row - 3, targetSquare.Col);
        Square dtm3 = GetSquare(targetSquare.Row + 3, targetSquare.Col);
        Square ml3 = GetSquare(targetSquare.Row, targetSquare.Col - 3);
        Square mr3 = GetSquare(targetSquare.Row, targetSquare.Col + 3);

        Square utl3 = GetSquare(targetSquare.Row - 2, targetSquare.Col - 1);
        Square dtl3 = GetSquare(targetSquare.Row + 2, targetSquare.Col - 1);
        Square utr3 = GetSquare(targetSquare.Row - 2, targetSquare.Col + 1);
        Square dtr3 = GetSquare(targetSquare.Row + 2, targetSquare.Col + 1);

        Square lul3 = GetSquare(targetSquare.Row - 1, targetSquare.Col - 2);
        Square ldl3 = GetSquare(targetSquare.Row + 1, targetSquare.Col - 2);
        Square rul3 = GetSquare(targetSquare.Row - 1, targetSquare.Col + 2);
        Square rdl3 = GetSquare(targetSquare.Row + 1, targetSquare.Col + 2);

        if (utm3 != null)
        {
            thirdLoop.Add(utm3);
        }
        if (dtm3 != null)
        {
            thirdLoop.Add(dtm3);
        }
        if (ml3 != null)
        {
            thirdLoop.Add(ml3);
        }
        if (mr3 != null)
        {
            thirdLoop.Add(mr3);
        }

        if (utl3 != null)
        {
            thirdLoop.Add(utl3);
        }
        if (dtl3 != null)
        {
            thirdLoop.Add(dtl3);
        }
        if (utr3 != null)
        {
            thirdLoop.Add(utr3);
        }
        if (dtr3 != null)
        {
            thirdLoop.Add(dtr3);
        }

        if (lul3 != null)
        {
            thirdLoop.Add(lul3);
        }
        if (ldl3 != null)
        {
            thirdLoop.Add(ldl3);
        }
        if (rul3 != null)
        {
            thirdLoop.Add(rul3);
        }
        if (rdl3 != null)
        {
            thirdLoop.Add(rdl3);
        }

        squaresQueue.Enqueue(thirdLoop);

        List<Square> forthLoop = new List<Square>();

        // Distance 4 ring, adding up to 2 + 4 + 4 + 4 + 2 = 16 cells: the (±4, 0), (±3, ±1), (±2,
        // ±2), (±1, ±3) and (0, ±4) offsets.
        Square utm4 = GetSquare(targetSquare.Row - 4, targetSquare.Col);
        Square dtm4 = GetSquare(targetSquare.Row + 4, targetSquare.Col);

        Square utl4 = GetSquare(targetSquare.Row - 3, targetSquare.Col - 1);
        Square utr4 = GetSquare(targetSquare.Row - 3, targetSquare.Col + 1);
        Square dtl4 = GetSquare(targetSquare.Row + 3, targetSquare.Col - 1);
        Square dtr4 = GetSquare(targetSquare.Row + 3, targetSquare.Col + 1);

        Square lutl4 = GetSquare(targetSquare.Row - 2, targetSquare.Col - 2);
        Square lutr4 = GetSquare(targetSquare.Row - 2, targetSquare.Col + 2);
        Square lbtl4 = GetSquare(targetSquare.Row + 2, targetSquare.Col - 2);
        Square lbtr4 = GetSquare(targetSquare.Row + 2, targetSquare.Col + 2);

        Square luul4 = GetSquare(targetSquare.Row - 1, targetSquare.Col - 3);
        Square ldul4 = GetSquare(targetSquare.Row + 1, targetSquare.Col - 3);
        Square ruul4 = GetSquare(targetSquare.Row - 1, targetSquare.Col + 3);
        Square rdul4 = GetSquare(targetSquare.Row + 1, targetSquare.Col + 3);

        Square ml4 = GetSquare(targetSquare.Row, targetSquare.Col - 4);
        Square mr4 = GetSquare(targetSquare.Row, targetSquare.Col + 4);

        if (utm4 != null)
        {
            forthLoop.Add(utm4);
        }
        if (dtm4 != null)
        {
            forthLoop.Add(dtm4);
        }

        if (utl4 != null)
        {
            forthLoop.Add(utl4);
        }
        if (utr4 != null)
        {
            forthLoop.Add(utr4);
        }
        if (dtl4 != null)
        {
            forthLoop.Add(dtl4);
        }
        if (dtr4 != null)
        {
            forthLoop.Add(dtr4);
        }

        if (lutl4 != null)
        {
            forthLoop.Add(lutl4);
        }
        if (lutr4 != null)
        {
            forthLoop.Add(lutr4);
        }
        if (lbtl4 != null)
        {
            forthLoop.Add(lbtl4);
        }
        if (lbtr4 != null)
        {
            forthLoop.Add(lbtr4);
        }

        if (luul4 != null)
        {
            forthLoop.Add(luul4);
        }
        if (ruul4 != null)
        {
            forthLoop.Add(ruul4);
        }
        if (ldul4 != null)
        {
            forthLoop.Add(ldul4);
        }
        if (rdul4 != null)
        {
            forthLoop.Add(rdul4);
        }
        if (ml4 != null)
        {
            forthLoop.Add(ml4);
        }
        if (mr4 != null)
        {
            forthLoop.Add(mr4);
        }

        squaresQueue.Enqueue(forthLoop);

        return squaresQueue;
    }

    /// <summary>
    /// Returns null when there is no target or it has no middle-layer item, so callers must handle
    /// null as well as an empty list. Otherwise it scans the whole board for middle-layer Pieces of
    /// the target's colour. A piece is taken only if it is not already being destroyed and
    /// CheckSquareMatching reports no match around it. The target square is included when it passes
    /// the same tests.
    /// </summary>
    private List<Square> GetSquaresForBallTool(Square targetSquare)
    {
        if (targetSquare == null || !targetSquare.IsHaveItem((int)LayerCategory.Middle))
        {
            return null;
        }
        List<Square> squares = new List<Square>();
        List<Square> allSquares = GetAllSquares();
        for (int i = 0; i < allSquares.Count; i++)
        {
            if (!allSquares[i].IsHaveItem((int)LayerCategory.Middle))
            {
                continue;
            }
            if (allSquares[i].ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece &&
                allSquares[i].ItemsDic[(int)LayerCategory.Middle].Color == targetSquare.ItemsDic[(int)LayerCategory.Middle].Color &&
                !allSquares[i].ItemsDic[(int)LayerCategory.Middle].IsDestroying&&
                CheckSquareMatching(allSquares[i])==false)
            {
                squares.Add(allSquares[i]);
            }
        }
        return squares;
    }
    private bool CheckSquareMatching(Square square)
    {
        bool result = false;
        // The result depends only on FindSquareAroundMatch returning at least 3 squares. A null or
        // shorter list makes the square count as not matching.
        List<Square> matchSquares = FindSquareAroundMatch(square, FindDir.All, 3);
        if (matchSquares != null && matchSquares.Count != 0 && matchSquares.Count >= 3)
        {
            result = true;
        }
        return result;
    }
    /// <summary>
    /// Returns the target's whole row followed by the column cells that are not already in that
    /// row. The shared cell appears only once. The Contains check scans rowSquares for every column
    /// cell, so the cost grows with row length times column length. targetSquare is dereferenced
    /// without a null check.
    /// </summary>
    private List<Square> GetSquaresForHVTool(Square targetSquare)
    {
        List<Square> rowSquares = GetRowSquares(targetSquare.Row);
        List<Square> colSquares = GetColSquares(targetSquare.Col);

        List<Square> squares = new List<Square>();
        squares.AddRange(rowSquares);

        foreach (Square square in colSquares)
        {
            if (rowSquares.Contains(square))
            {
                continue;
            }
            squares.Add(square);
        }
        return squares;
    }

    /// <summary>
    /// Cross-shaped waves. Wave i holds the four cells exactly i steps up, down, left and right, so
    /// each wave has at most 4 cells. maxDistance is the farthest edge distance, worked out as in the
    /// three-cross method, so the last wave reaches the farthest edge.
    /// </summary>
    private Queue<List<Square>> GetSquaresForHVTool2(Square targetSquare)
    {
        if (targetSquare == null)
        {
            return null;
        }

        Queue<List<Square>> squaresQueue = new Queue<List<Square>>();

        int up = targetSquare.Row;
        int down = m_MGame.DM.curLevelData.row - targetSquare.Row - 1;
        int left = targetSquare.Col;
        int right = m_MGame.DM.curLevelData.col - targetSquare.Col - 1;

        int maxUpDown = Mathf.Max(up, down);
        int maxLeftRight = Mathf.Max(left, right);
        int maxDistance = Mathf.Max(maxUpDown, maxLeftRight);

        // The loop starts at 1, so the target itself is never in a wave. On a 9x9 board with the
        // target at row 2, col 4, waves 5 and 6 each hold a single cell below the target, because
        // the other three directions are off the board by then.
        for (int i = 1; i <= maxDistance; i++)
        {
            List<Square> loop = new List<Square>();

            Square u = GetSquare(targetSquare.Row - i, targetSquare.Col);
            Square d = GetSquare(targetSquare.Row + i, targetSquare.Col);
            Square l = GetSquare(targetSquare.Row, targetSquare.Col - i);
            Square r = GetSquare(targetSquare.Row, targetSquare.Col + i);

            if (u != null)
            {
                loop.Add(u);
            }
            if (d != null)
            {
                loop.Add(d);
            }
            if (l != null)
            {
                loop.Add(l);
            }
            if (r != null)
            {
                loop.Add(r);
            }
            if (loop.Count != 0)
            {
                squaresQueue.Enqueue(loop);
            }
        }
        return squaresQueue;
    }




    /// <summary>
    /// Only the symbols "1" to "4" produce a tool, and any other symbol yields null. Colour -1 and
    /// HP 1 are applied only after the switch and only when genObj is non-null. This keeps the
    /// default branch from dereferencing null.
    /// </summary>
    GenItemInfo GetGenerateToolInfo(string symbol)
    {
        GenItemInfo genObj = new GenItemInfo();
        switch (symbol)
        {
            case "1":
                genObj.ID = ItemID.RowTool;
                break;
            case "2":
                genObj.ID = ItemID.ColTool;
                break;
            case "3":
                genObj.ID = ItemID.BombTool;
                break;
            case "4":
                genObj.ID = ItemID.ColorBall;
                break;
            default:
                genObj = null;
                break;
        }
        if (genObj != null)
        {
            genObj.Color = -1;
            genObj.HP = 1;
        }

        return genObj;
    }

    /// <summary>
    /// This list must match exactly the GetGenerateItemInfo cases that read curRandColorValue: "*",
    /// "6", "7" and "10" to "45". A symbol added to only one of the two switches would either draw
    /// a colour it does not use or be given the colour left over from an earlier call.
    /// </summary>
    private bool IsRanGenItem(string symbol)
    {
        //需要产生随机颜色
        bool result = false;
        switch (symbol)
        {
            case "*":    //大球
            case "6":
            case "7":
            case "10":   //小球
            case "11":
            case "12":
            case "13":
            case "14":
            case "15":
            case "16":
            case "17":
            case "18":
            case "19":
            case "20":
            case "21":
            case "22":
            case "23":
            case "24":
            case "25":
            case "26":
            case "27":
            case "28":
            case "29":
            case "30":
            case "31":
            case "32":
            case "33":
            case "34":
            case "35":
            case "36":
            case "37":
            case "38":
            case "39":
            case "40":
            case "41":
            case "42":
            case "43":
            case "44":
            case "45":
                result = true;
                break;
            default:
                break;
        }
        return result;
    }


    GenItemInfo GetGenerateItemInfo(string symbol)
    {
        // The colour is drawn before the switch, and only for symbols IsRanGenItem accepts.
        if (IsRanGenItem(symbol) == true)
        {
            //需要产生随机颜色
            if (remainNotRandColors == null)
            {
                // The first random draw builds the pool from colours 0 to 5 whose colorProbDic
                // entry exists and is non-zero. The probability values act only as an on/off
                // filter, and each remaining colour is picked with equal chance.
                remainNotRandColors = new List<int>();
                for (int i = 0; i < 6; i++)
                {
                    if (m_MGame.DM.curLevelData.colorProbDic.ContainsKey(i)
                        && m_MGame.DM.curLevelData.colorProbDic[i] != 0)
                    {
                        remainNotRandColors.Add(i);
                    }
                }
                int firstRandIndex = Random.Range(0, remainNotRandColors.Count);
                curRandColorValue = remainNotRandColors[firstRandIndex];
            }
            else
            {
                // Each later draw first removes the previous pick, so consecutive random-coloured
                // items never share a colour. With allowed colours {0, 2, 3}, a first pick of 2
                // leaves {0, 3} for the next draw, and whichever comes next is removed on the call
                // after that.
                remainNotRandColors.Remove(curRandColorValue);
                int randIndex = Random.Range(0, remainNotRandColors.Count);
                curRandColorValue = remainNotRandColors[randIndex];
            }
        }

        // "-1" returns null. A symbol that matches no case returns a fresh GenItemInfo whose
        // fields keep the values its constructor gave it.
        GenItemInfo genObj = new GenItemInfo();
        switch (symbol)
        {
            case "-1":
                genObj = null;
                break;
            case "*":    //大球
                genObj.ID = ItemID.Piece;
                genObj.Color = curRandColorValue;
                break;
            case "0":
            case "1":
            case "2":
            case "3":
            case "4":
            case "5":
                genObj.ID = ItemID.Piece;
                // int.Parse is only reached for the six literal digit cases, so it cannot fail
                // here. The digit is the colour index directly.
                genObj.Color = int.Parse(symbol);
                break;
            case "6":    //大线-水平
                genObj.ID = 4;
                genObj.Color = curRandColorValue;
                genObj.otherValue = 5;
                break;
            case "7":    //大线-垂直
                genObj.ID = 21;
                genObj.Color = curRandColorValue;
                genObj.otherValue = 5;
                break;
            case "10":   //小球
            case "11":
            case "12":
            case "13":
            case "14":
            case "15":
            case "16":
            case "17":
            case "18":
            case "19":
            case "20":
            case "21":
            case "22":
            case "23":
            case "24":
            case "25":
            case "26":
            case "27":
            case "28":
            case "29":
            case "30":
            case "31":
            case "32":
            case "33":
            case "34":
            case "35":
            case "36":
            case "37":
            case "38":
            case "39":
            case "40":
            case "41":
            case "42":
            case "43":
            case "44":
            case "45":
                genObj.ID = 3;
                genObj.Color = curRandColorValue;
                // otherValue is the symbol's offset from 10, so "10" gives 0 and "45" gives 35.
                // The colour is the random one drawn above.
                genObj.otherValue = int.Parse(symbol) - 10;
                break;
            case "50":
            case "51":
            case "52":
            case "53":
            case "54":
            case "55":
                genObj.ID = 2;
                // These fixed colours come from the symbol's offset from 50, so "53" gives colour
                // 3. No random draw happens for them.
                genObj.Color = int.Parse(symbol) - 50;
                break;
            case "60":
            case "61":
            case "62":
            case "63":
            case "64":
            case "65":
                genObj.ID = 22;
                // Same mapping with base 60: "62" gives colour 2.
                genObj.Color = int.Parse(symbol) - 60;
                break;
            case "70":
            case "71":
            case "72":
            case "73":
            case "74":
            case "75":
                genObj.ID = ItemID.ColorStone;
                // Base 70 for the colour, with a fixed HP of 5.
                genObj.Color = int.Parse(symbol) - 70;
                genObj.HP = 5;
                break;
            case "A":    //硬壳
                genObj.ID = 12;
                // Layered blockers share one ID and differ only in HP, one HP per layer. For
                // example, "C" to "G" map ID 5 to HP 1 to 5.
                genObj.HP = -1;
                break;
            case "B":    //奶油
                genObj.ID = 7;
                genObj.HP = 1;
                break;
            case "C":    //泡泡
                genObj.ID = 5;
                genObj.HP = 1;
                break;
            case "D":    //双层泡泡
                genObj.ID = 5;
                genObj.HP = 2;
                break;
            case "E":    //三层泡泡
                genObj.ID = 5;
                genObj.HP = 3;
                break;
            case "F":    //四层泡泡
                genObj.ID = 5;
                genObj.HP = 4;
                break;
            case "G":    //五层泡泡
                genObj.ID = 5;
                genObj.HP = 5;
                break;
            case "H":    //冰
                genObj.ID = 6;
                genObj.HP = 1;
                break;
            case "I":    //双层冰
                genObj.ID = 6;
                genObj.HP = 2;
                break;
            case "M":    //栅栏
                genObj.ID = 9;
                genObj.HP = 1;
                break;
            case "N":    //双层栅栏
                genObj.ID = 9;
                genObj.HP = 2;
                break;
            case "P":    //红木
                genObj.ID = ItemID.Virus;
                genObj.HP = 1;
                break;
            case "Q":    //双层红木
                genObj.ID = ItemID.Virus;
                genObj.HP = 2;
                break;
            case "X":    //小电器
                genObj.ID = 18;
                break;
            case "Y":    //大电器
                genObj.ID = 19;
                break;

            default:
                break;
        }

        return genObj;
    }

    /// <summary>
    /// 从缓存池中获取物件
    /// </summary>
    public Item GetVariableItemFromPool(int ID)
    {
        // The pool dictionary is created lazily on the first request. By the time the method
        // reaches the take step below, the list for ID always has at least one instance. The item
        // is then removed from the pool, activated and parented under ItemsRoot. This method only
        // removes from the lists, and nothing here puts a used item back.
        Item item = null;
        if (itemPoolDic == null)
        {
            itemPoolDic = new Dictionary<int, List<Item>>();
        }
        if (!itemPoolDic.ContainsKey(ID))
        {
            List<Item> list = new List<Item>();
            // The database key is the numeric ID written as a string, and the prefab path from the
            // item data is appended to "Prefabs/Items/" for Resources.Load.
            Tool.Database.ItemData data = m_MGame.DM.GetDatabase<Tool.Database.ItemDatabase>().GetDataByKey(ID.ToString());
            GameObject itemObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Items/" + data.PrefabPath));
            item = itemObj.GetComponent<Item>();
            item.ID = data.ID;
            list.Add(item);
            // itemDataDic only gains entries in this first-request branch, and Dictionary.Add
            // throws if the key is already present. So itemDataDic and itemPoolDic must gain each
            // ID together.
            itemDataDic.Add(ID, data);
            // The pool is keyed by the database's ID, while the take step reads it back by the
            // requested ID. The two must be equal, or the lookup fails.
            itemPoolDic.Add(item.ID, list);
        }
        else
        {
            // An existing but empty list gets exactly one new instance, which is taken straight
            // away. The pool therefore grows one item at a time, only when demand exceeds what is
            // stored.
            if (itemPoolDic[ID].Count == 0)
            {
                Tool.Database.ItemData data = m_MGame.DM.GetDatabase<Tool.Database.ItemDatabase>().GetDataByKey(ID.ToString());
                GameObject itemObj = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Items/" + data.PrefabPath));
                item = itemObj.GetComponent<Item>();
                item.ID = ID;
                itemPoolDic[item.ID].Add(item);
            }
        }

        item = itemPoolDic[ID][0];
        item.gameObject.SetActive(true);
        itemPoolDic[ID].RemoveAt(0);
        item.transform.SetParent(ItemsRoot);
        return item;
    }

  
    public bool IsColorCollectTarget(Item item)
    {
        // The item counts as a collect target only if it is a Piece and some target with a
        // remaining count above zero has its colour. The Piece test does not depend on the target,
        // so a non-piece always returns false after the full scan, while a match stops the loop at
        // the first hit.
        bool result = false;
        foreach (Target t in targetNumDic.Keys)
        {
            if (item.ItemData.Type == (int)ItemCategory.Piece && t.color == item.Color && targetNumDic[t] > 0)
            {
                result = true;
                break;
            }
        }
        return result;
    }
}
