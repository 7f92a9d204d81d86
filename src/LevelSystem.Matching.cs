/*
 * Decides which same-colored tiles around a given square form a match and what kind of match it
 * is, and also holds the board's movement rules and two small click effects.
 * GetSquareColorMatchEliminateType asks FindSquareAroundMatch for the runs through the square.
 * That method calls the recursive FindMoreMatch once along the column and once along the row, and
 * keeps a run only if it reaches the required length. The classifier then names the shape (three,
 * four across or down, five in a line, T or L), and for six to eight tiles it rebuilds the list
 * down to the tiles that shape keeps. CanSwitchBetweenNeighbors, CanBeFalled and both
 * CanPassThrough overloads judge movement from per-side barriers using the class's neighbor
 * lookups, while PlayItemClickAni and ShowSelectPrompt give feedback, the latter reading the
 * shared curSelectedSquare and SelectPrompt members.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 关卡系统类（负责二级棋盘的初始化、对象实例换位、消除检测、转场）
/// </summary>
public partial class LevelSystem : IGameSystem
{
    #region 消除算法逻辑
    /// <summary>
    /// 获取颜色匹配的消除类型
    /// </summary>
    /// <param name="square"></param>
    /// <param name="squareList"></param>
    /// <returns></returns>
    private ColorMatchEliminateType GetSquareColorMatchEliminateType(Square square, out List<Square> squareList)
    {
        // Works in two steps: gather the runs through the square, then branch on how many tiles
        // they hold, since each count from 3 to 8 allows only a few shapes. For counts 3 to 5 the
        // found list is returned as it is; for 6 to 8 it is replaced by the tiles the chosen shape
        // keeps.
        ColorMatchEliminateType colorMatchEliminateType = ColorMatchEliminateType.None;

        // The list holds the column run (if 3 or longer) followed by the row run (if 3 or longer),
        // with the shared square listed once, so a column of 3 crossing a row of 3 gives 3 + 3 - 1
        // = 5 tiles. The list is therefore either empty or at least 3 long.
        squareList = FindSquareAroundMatch(square);

        // Each run is either kept whole at 3 or more or dropped, so a count below 3 can only mean
        // the list is empty.
        if (squareList.Count < 3)
        {
            colorMatchEliminateType = ColorMatchEliminateType.None;
        }
        else if (squareList.Count == 3)
        {
            // A run of exactly 3 is kept whole; no cross is possible at this count.
            colorMatchEliminateType = ColorMatchEliminateType.ThreeMatch;
        }
        else if (squareList.Count == 4)
        {
            //如果是横向的
            if (squareList[0].Row == squareList[1].Row)
            {
                // Four tiles can only be one straight run, because two crossing runs give at least
                // 3 + 3 - 1 = 5. All tiles of a run share its row or column, so comparing two
                // entries settles the axis.
                colorMatchEliminateType = ColorMatchEliminateType.FourMatch_H;
            }
            //如果是纵向的
            else if (squareList[0].Col == squareList[1].Col)
            {
                colorMatchEliminateType = ColorMatchEliminateType.FourMatch_V;
            }
        }
        else if (squareList.Count == 5)
        {
            // sameRowCount counts tiles sharing the first entry's row and sameColCount counts tiles
            // sharing its column. The first entry is the tapped tile.
            int sameColCount = 0;
            int sameRowCount = 0;
            var firstRow = squareList[0].Row;
            var firstCol = squareList[0].Col;
            // The loop starts at index 0, so both counts include the tapped tile itself.
            for (int i = 0; i < squareList.Count; i++)
            {
                if (squareList[i].Row == firstRow)
                {
                    sameRowCount += 1;
                }

                if (squareList[i].Col == firstCol)
                {
                    sameColCount += 1;
                }
            }

            // A cross of two runs of 3 through the tapped tile gives sameRowCount == 3 and sameColCount == 3 (3 + 3 - 1
            // = 5). A straight line of 5 gives 5 on one axis and 1 on the other. The 3 test must
            // stay first so that a cross is never taken for a line.
            if (sameRowCount == 3 || sameColCount == 3)
            {
                colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_TOrL;
            }
            else if (sameRowCount >= 4 || sameColCount >= 4)
            {
                colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_HOrV;
            }
        }
        else if (squareList.Count == 6)
        {
            // Six tiles come from a single run of 6, or from a run of 4 crossed by a run of 3 (4 +
            // 3 - 1 = 6). Each dictionary maps every found tile to all found tiles on its row or
            // on its column, itself included, in list order.
            Dictionary<Square, List<Square>> sameRowDic = new Dictionary<Square, List<Square>>();
            Dictionary<Square, List<Square>> sameColDic = new Dictionary<Square, List<Square>>();
            List<Square> newSquareList = new List<Square>();

            // Because j == i always matches, every tile becomes a key in both dictionaries, so
            // indexing either dictionary with a key taken from the other never misses.
            for (int i = 0; i < squareList.Count; i++)
            {
                for (int j = 0; j < squareList.Count; j++)
                {
                    if (squareList[j].Row == squareList[i].Row)
                    {
                        if (sameRowDic.ContainsKey(squareList[i]))
                        {
                            sameRowDic[squareList[i]].Add(squareList[j]);
                        }
                        else
                        {
                            List<Square> squares = new List<Square>();
                            squares.Add(squareList[j]);
                            sameRowDic.Add(squareList[i], squares);
                        }
                    }

                    if (squareList[j].Col == squareList[i].Col)
                    {
                        if (sameColDic.ContainsKey(squareList[i]))
                        {
                            sameColDic[squareList[i]].Add(squareList[j]);
                        }
                        else
                        {
                            List<Square> squares = new List<Square>();
                            squares.Add(squareList[j]);
                            sameColDic.Add(squareList[i], squares);
                        }
                    }
                }
            }
            // Only the tapped tile can have more than one found tile on both its row and its
            // column. Every other tile of a cross has a count of 1 on the axis it does not run
            // along.
            foreach (Square sq in sameRowDic.Keys)
            {
                // A row count of 1 with a column count of 6 means a vertical run of 6. Only its
                // first 5 entries, in list order, are kept as a five-in-a-line, once for the run.
                if (sameRowDic[sq].Count == 1)
                {
                    if (sameColDic[sq].Count == 6)
                    {
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_HOrV;
                        // Count - 1 is 5 here, so the loop takes entries 0 to 4 of the column
                        // list, which follows squareList order.
                        for (int j = 0; j < sameColDic[sq].Count - 1; j++)
                        {
                            newSquareList.Add(sameColDic[sq][j]);
                        }
                        break;
                    }
                }
                else if (sameRowDic[sq].Count == 3)
                {
                    // Example: a column of 4 and a row of 3 through the tapped tile give it a row
                    // count of 3 and a column count of 4. The whole row of 3 is kept, plus those
                    // column tiles other than the tapped one that IsNeighbor accepts as next to
                    // it.
                    if (sameColDic.ContainsKey(sq) && sameColDic[sq].Count == 4)
                    {
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_TOrL;
                        newSquareList.AddRange(sameRowDic[sq]);
                        for (int j = 0; j < sameColDic[sq].Count; j++)
                        {

                            if (sq != sameColDic[sq][j] && IsNeighbor(sq, sameColDic[sq][j]))
                            {
                                newSquareList.Add(sameColDic[sq][j]);
                            }
                        }

                    }
                }
                else if (sameRowDic[sq].Count == 4)
                {
                    // This mirrors the case above: a row of 4 crossed by a column of 3 keeps the
                    // whole column, plus the row tiles that IsNeighbor accepts as next to the
                    // tapped tile.
                    if (sameColDic.ContainsKey(sq) && sameColDic[sq].Count == 3)
                    {
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_TOrL;
                        newSquareList.AddRange(sameColDic[sq]);
                        for (int j = 0; j < sameRowDic[sq].Count; j++)
                        {

                            if (sq != sameRowDic[sq][j] && IsNeighbor(sq, sameRowDic[sq][j]))
                            {
                                newSquareList.Add(sameRowDic[sq][j]);
                            }
                        }
                    }
                }
                else if (sameRowDic[sq].Count == 6)
                {
                    // For a horizontal run of 6, the tapped tile's row list holds all 6 tiles, and
                    // only its first 5 are kept.
                    colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_HOrV;
                    for (int j = 0; j < sameRowDic[sq].Count - 1; j++)
                    {
                        newSquareList.Add(sameRowDic[sq][j]);
                    }
                    break;
                }
            }

            // The caller's list is replaced, so later steps act only on the kept tiles.
            squareList = newSquareList;

        }
        else if (squareList.Count == 7)
        {
            // Seven tiles come from a run of 7, from a run of 5 crossed by a run of 3, or from two
            // runs of 4 crossing (4 + 4 - 1 = 7).
            Dictionary<Square, List<Square>> sameRowDic = new Dictionary<Square, List<Square>>();
            Dictionary<Square, List<Square>> sameColDic = new Dictionary<Square, List<Square>>();
            List<Square> newSquareList = new List<Square>();

            for (int i = 0; i < squareList.Count; i++)
            {
                for (int j = 0; j < squareList.Count; j++)
                {
                    if (squareList[j].Row == squareList[i].Row)
                    {
                        if (sameRowDic.ContainsKey(squareList[i]))
                        {
                            sameRowDic[squareList[i]].Add(squareList[j]);
                        }
                        else
                        {
                            List<Square> squares = new List<Square>();
                            squares.Add(squareList[j]);
                            sameRowDic.Add(squareList[i], squares);
                        }
                    }

                    if (squareList[j].Col == squareList[i].Col)
                    {
                        if (sameColDic.ContainsKey(squareList[i]))
                        {
                            sameColDic[squareList[i]].Add(squareList[j]);
                        }
                        else
                        {
                            List<Square> squares = new List<Square>();
                            squares.Add(squareList[j]);
                            sameColDic.Add(squareList[i], squares);
                        }
                    }
                }
            }
            foreach (Square sq in sameRowDic.Keys)
            {
                if (sameRowDic[sq].Count == 1)
                {
                    // A vertical run of 7 keeps exactly 5 tiles, and a vertical run of 5 crossed
                    // by a row of 3 keeps its 5, as a row of 5 does below.
                    if (sameColDic[sq].Count == 7)
                    {
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_HOrV;
                        // This takes entries 0 to 4 of the column list, so two tiles of the run
                        // are left out.
                        for (int j = 0; j < 5; j++)
                        {
                            newSquareList.Add(sameColDic[sq][j]);
                        }
                        break;
                    }
                    else if (sameColDic[sq].Count == 5)
                    {
                        // With a column of 5 crossed by a row of 3, the tapped tile has a row
                        // count of 3 and a column count of 5, which no branch takes. The tile that
                        // lands here is therefore the first other column tile, whose row count is
                        // 1.
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_HOrV;
                        newSquareList.AddRange(sameColDic[sq]);
                        break;
                    }
                }
                else if (sameRowDic[sq].Count == 3)
                {
                    if (sameColDic[sq].Count == 3)
                    {
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_TOrL;
                        newSquareList.AddRange(sameRowDic[sq]);
                        for (int j = 0; j < sameColDic[sq].Count; j++)
                        {
                            if (!sameRowDic[sq].Contains(sameColDic[sq][j]))
                            {
                                newSquareList.Add(sameColDic[sq][j]);
                            }
                        }

                    }
                }
                else if (sameRowDic[sq].Count == 4)
                {
                    // Here two runs of 4 cross at the tapped tile. Keeping that tile plus two
                    // tiles from each axis gives 5. A run of 4 always reaches two tiles past the
                    // tapped tile on at least one side, so a pair is found on each axis.
                    if (sameColDic[sq].Count == 4)
                    {
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_TOrL;
                        newSquareList.Add(sq);
                        List<Square> leftSquares = new List<Square>();

                        // Only tiles in the match list are counted, so a square one or two steps
                        // away that is not on the runs adds nothing.
                        Square s11 = GetSquare(sq.Row, sq.Col - 1);
                        Square s12 = GetSquare(sq.Row, sq.Col - 2);


                        if (squareList.Contains(s11))
                        {
                            leftSquares.Add(s11);
                        }
                        if (squareList.Contains(s12))
                        {
                            leftSquares.Add(s12);
                        }

                        List<Square> rightSquares = new List<Square>();
                        Square s21 = GetSquare(sq.Row, sq.Col + 1);
                        Square s22 = GetSquare(sq.Row, sq.Col + 2);


                        if (squareList.Contains(s21))
                        {
                            rightSquares.Add(s21);
                        }
                        if (squareList.Contains(s22))
                        {
                            rightSquares.Add(s22);
                        }

                        List<Square> upSquares = new List<Square>();
                        Square s31 = GetSquare(sq.Row - 1, sq.Col);
                        Square s32 = GetSquare(sq.Row - 2, sq.Col);
                        if (squareList.Contains(s31))
                        {
                            upSquares.Add(s31);
                        }
                        if (squareList.Contains(s32))
                        {
                            upSquares.Add(s32);
                        }

                        List<Square> downSquares = new List<Square>();
                        Square s41 = GetSquare(sq.Row + 1, sq.Col);
                        Square s42 = GetSquare(sq.Row + 2, sq.Col);


                        if (squareList.Contains(s41))
                        {
                            downSquares.Add(s41);
                        }
                        if (squareList.Contains(s42))
                        {
                            downSquares.Add(s42);
                        }

                        // The left pair wins over the right pair, and the up pair wins over the
                        // down pair. Example: a row at columns c-2 to c+1 and a column at rows r-1
                        // to r+2 give the left pair (c-1, c-2) and the down pair (r+1, r+2),
                        // because rows r-1 and r-2 are not both found.
                        if (leftSquares.Count == 2)
                        {
                            if (upSquares.Count == 2)
                            {
                                newSquareList.AddRange(leftSquares);
                                newSquareList.AddRange(upSquares);
                            }
                            else if (downSquares.Count == 2)
                            {
                                newSquareList.AddRange(leftSquares);
                                newSquareList.AddRange(downSquares);
                            }
                        }
                        else if (rightSquares.Count == 2)
                        {
                            if (upSquares.Count == 2)
                            {
                                newSquareList.AddRange(rightSquares);
                                newSquareList.AddRange(upSquares);
                            }
                            else if (downSquares.Count == 2)
                            {
                                newSquareList.AddRange(rightSquares);
                                newSquareList.AddRange(downSquares);
                            }
                        }
                    }
                }
                else if (sameRowDic[sq].Count == 5)
                {
                    // A row of 5 crossed by a column of 3 keeps the row of 5 as a line and drops
                    // the two other column tiles. Whichever row tile reaches this branch first,
                    // its row list holds the same 5 tiles.
                    colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_HOrV;
                    newSquareList.AddRange(sameRowDic[sq]);
                    break;
                }
                else if (sameRowDic[sq].Count == 7)
                {
                    // A run of 7 keeps its first 5 entries in list order.
                    colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_HOrV;
                    for (int j = 0; j < 5; j++)
                    {
                        newSquareList.Add(sameRowDic[sq][j]);
                    }
                    break;
                }
            }
            squareList = newSquareList;

        }
        else if (squareList.Count == 8)
        {
            // Eight tiles come from a run of 8, from a run of 6 crossed by a run of 3 (6 + 3 - 1),
            // or from a run of 5 crossed by a run of 4 (5 + 4 - 1).
            Dictionary<Square, List<Square>> sameRowDic = new Dictionary<Square, List<Square>>();
            Dictionary<Square, List<Square>> sameColDic = new Dictionary<Square, List<Square>>();

            List<Square> newSquareList = new List<Square>();

            for (int i = 0; i < squareList.Count; i++)
            {
                for (int j = 0; j < squareList.Count; j++)
                {
                    if (squareList[j].Row == squareList[i].Row)
                    {
                        if (sameRowDic.ContainsKey(squareList[i]))
                        {
                            sameRowDic[squareList[i]].Add(squareList[j]);
                        }
                        else
                        {
                            List<Square> squares = new List<Square>();
                            squares.Add(squareList[j]);
                            sameRowDic.Add(squareList[i], squares);
                        }
                    }

                    if (squareList[j].Col == squareList[i].Col)
                    {
                        if (sameColDic.ContainsKey(squareList[i]))
                        {
                            sameColDic[squareList[i]].Add(squareList[j]);
                        }
                        else
                        {
                            List<Square> squares = new List<Square>();
                            squares.Add(squareList[j]);
                            sameColDic.Add(squareList[i], squares);
                        }
                    }
                }
            }
            foreach (Square sq in sameRowDic.Keys)
            {
                if (sameRowDic[sq].Count == 3)
                {

                    if (sameColDic[sq].Count == 4)
                    {
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_TOrL;

                        List<Square> leftSquares = new List<Square>();

                        Square s11 = GetSquare(sq.Row, sq.Col - 1);
                        Square s12 = GetSquare(sq.Row, sq.Col - 2);


                        if (squareList.Contains(s11))
                        {
                            leftSquares.Add(s11);
                        }
                        if (squareList.Contains(s12))
                        {
                            leftSquares.Add(s12);
                        }

                        List<Square> rightSquares = new List<Square>();
                        Square s21 = GetSquare(sq.Row, sq.Col + 1);
                        Square s22 = GetSquare(sq.Row, sq.Col + 2);

                        if (squareList.Contains(s21))
                        {
                            rightSquares.Add(s21);
                        }
                        if (squareList.Contains(s22))
                        {
                            rightSquares.Add(s22);
                        }

                        List<Square> upSquares = new List<Square>();
                        Square s31 = GetSquare(sq.Row - 1, sq.Col);
                        Square s32 = GetSquare(sq.Row - 2, sq.Col);
                        if (squareList.Contains(s31))
                        {
                            upSquares.Add(s31);
                        }
                        if (squareList.Contains(s32))
                        {
                            upSquares.Add(s32);
                        }

                        List<Square> downSquares = new List<Square>();
                        Square s41 = GetSquare(sq.Row + 1, sq.Col);
                        Square s42 = GetSquare(sq.Row + 2, sq.Col);


                        if (squareList.Contains(s41))
                        {
                            downSquares.Add(s41);
                        }
                        if (squareList.Contains(s42))
                        {
                            downSquares.Add(s42);
                        }

                        newSquareList.Add(sq);

                        if (upSquares.Count == 2)
                        {
                            newSquareList.AddRange(upSquares);
                        }
                        else if (downSquares.Count == 2)
                        {
                            newSquareList.AddRange(downSquares);
                        }

                        if (leftSquares.Count == 2)
                        {
                            newSquareList.AddRange(leftSquares);
                        }
                        else if (rightSquares.Count == 2)
                        {
                            newSquareList.AddRange(rightSquares);
                        }
                        else if (leftSquares.Count == 1 && rightSquares.Count == 1)
                        {
                            newSquareList.AddRange(leftSquares);
                            newSquareList.AddRange(rightSquares);
                        }
                    }

                    else if (sameColDic[sq].Count == 6)
                    {
                        // For a column of 6 crossed by a row of 3, the tapped tile is kept
                        // together with the four tiles above it if all four are found, and
                        // otherwise with the four below it if all of those are found. Example: a
                        // tapped tile at the top of the column has no tiles above and five below,
                        // and the four nearest below are taken.
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_HOrV;

                        newSquareList.Add(sq);
                        List<Square> upSquares = new List<Square>();
                        Square s11 = GetSquare(sq.Row - 1, sq.Col);
                        Square s12 = GetSquare(sq.Row - 2, sq.Col);
                        Square s13 = GetSquare(sq.Row - 3, sq.Col);
                        Square s14 = GetSquare(sq.Row - 4, sq.Col);
                        if (squareList.Contains(s11))
                        {
                            upSquares.Add(s11);
                        }
                        if (squareList.Contains(s12))
                        {
                            upSquares.Add(s12);
                        }
                        if (squareList.Contains(s13))
                        {
                            upSquares.Add(s13);
                        }
                        if (squareList.Contains(s14))
                        {
                            upSquares.Add(s14);
                        }

                        List<Square> downSquares = new List<Square>();
                        Square s21 = GetSquare(sq.Row + 1, sq.Col);
                        Square s22 = GetSquare(sq.Row + 2, sq.Col);
                        Square s23 = GetSquare(sq.Row + 3, sq.Col);
                        Square s24 = GetSquare(sq.Row + 4, sq.Col);
                        if (squareList.Contains(s21))
                        {
                            downSquares.Add(s21);
                        }
                        if (squareList.Contains(s22))
                        {
                            downSquares.Add(s22);
                        }
                        if (squareList.Contains(s23))
                        {
                            downSquares.Add(s23);
                        }
                        if (squareList.Contains(s24))
                        {
                            downSquares.Add(s24);
                        }

                        // Each arm is taken only when all four of its squares are found; a partial
                        // arm adds nothing.
                        if (upSquares.Count == 4)
                        {
                            newSquareList.AddRange(upSquares);
                        }
                        else if (downSquares.Count == 4)
                        {
                            newSquareList.AddRange(downSquares);
                        }
                    }

                }
                else if (sameRowDic[sq].Count == 4)
                {
                    // For a column of 5 crossed by a row of 4, the result is the tapped tile plus
                    // two tiles below it (or, failing that, two above) and two to its left (or,
                    // failing that, two to its right). Example: a column at rows r-2 to r+2 gives
                    // the down pair and a row at columns c-3 to c gives the left pair, for 1 + 2 +
                    // 2 = 5 tiles.
                    if (sameColDic[sq].Count == 5)
                    {
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_TOrL;
                        newSquareList.Add(sq);

                        List<Square> downSquares = new List<Square>();

                        for (int i = 1; i <= 2; i++)
                        {
                            Square s11 = GetSquare(sq.Row + i, sq.Col);
                            if (squareList.Contains(s11))
                            {
                                downSquares.Add(s11);
                            }
                        }

                        List<Square> upSquares = new List<Square>();

                        for (int i = 1; i <= 2; i++)
                        {
                            Square s21 = GetSquare(sq.Row - i, sq.Col);
                            if (squareList.Contains(s21))
                            {
                                upSquares.Add(s21);
                            }
                        }
                        // Down is checked before up here, the reverse of the order used when two
                        // runs of 4 cross.
                        if (downSquares.Count == 2)
                        {
                            newSquareList.AddRange(downSquares);
                        }
                        else if (upSquares.Count == 2)
                        {
                            newSquareList.AddRange(upSquares);
                        }


                        List<Square> leftSquares = new List<Square>();

                        Square s31 = GetSquare(sq.Row, sq.Col - 1);
                        Square s32 = GetSquare(sq.Row, sq.Col - 2);


                        if (squareList.Contains(s31))
                        {
                            leftSquares.Add(s31);
                        }
                        if (squareList.Contains(s32))
                        {
                            leftSquares.Add(s32);
                        }

                        List<Square> rightSquares = new List<Square>();
                        Square s41 = GetSquare(sq.Row, sq.Col + 1);
                        Square s42 = GetSquare(sq.Row, sq.Col + 2);

                        if (squareList.Contains(s41))
                        {
                            rightSquares.Add(s41);
                        }
                        if (squareList.Contains(s42))
                        {
                            rightSquares.Add(s42);
                        }
                        // Left is preferred over right, and a row of 4 always has two tiles on at
                        // least one side of the tapped tile.
                        if (leftSquares.Count == 2)
                        {
                            newSquareList.AddRange(leftSquares);
                        }
                        else if (rightSquares.Count == 2)
                        {
                            newSquareList.AddRange(rightSquares);
                        }
                    }

                }
                else if (sameRowDic[sq].Count == 5)
                {
                    continue;
                }
                else if (sameRowDic[sq].Count == 6)
                {
                    // For a row of 6 crossed by a column of 3, the result is the tapped tile plus
                    // the four tiles to its left if all are found, and otherwise the four to its
                    // right, mirroring the column-of-6 case.
                    if (sameColDic[sq].Count == 3)
                    {
                        colorMatchEliminateType = ColorMatchEliminateType.FiveMatch_HOrV;
                        newSquareList.Add(sq);
                        List<Square> leftSquares = new List<Square>();
                        for (int i = 1; i <= 4; i++)
                        {
                            Square s11 = GetSquare(sq.Row, sq.Col - i);
                            if (squareList.Contains(s11))
                            {
                                leftSquares.Add(s11);
                            }
                        }
                        List<Square> rightSquares = new List<Square>();
                        for (int i = 1; i <= 4; i++)
                        {
                            Square s1 = GetSquare(sq.Row, sq.Col + i);
                            if (squareList.Contains(s1))
                            {
                                rightSquares.Add(s1);
                            }
                        }

                        // Left is tried first, and only an arm with all four of its tiles found is
                        // added.
                        if (leftSquares.Count == 4)
                        {
                            newSquareList.AddRange(leftSquares);
                        }
                        else if (rightSquares.Count == 4)
                        {
                            newSquareList.AddRange(rightSquares);
                        }
                    }
                }
            }
            squareList = newSquareList;

        }

        // Counts 3 to 5 return the found list untouched, and counts 6 to 8 return the rebuilt
        // list. A count of 0 or above 8 returns None with the found list as it was.
        return colorMatchEliminateType;
    }

    /// <summary>
    /// 获取最大匹配的方块
    /// </summary>
    /// <param name="type">1表示横向，2表示纵向</param>
    /// <param name="squareList"></param>
    /// <returns></returns>
    private List<Square> GetMaxMatchSquares(int type, List<Square> squareList)
    {
        // Returns null when no row group (type 1) or column group (type 2) holds exactly 5 tiles.
        // Any other type value also gives null, because no group is built.
        List<Square> maxSquareList = null;
        Dictionary<Square, List<Square>> sameLineDic = new Dictionary<Square, List<Square>>();

        // Each tile is the key for its own group, so a group of k tiles appears k times, and the
        // first group reached with 5 tiles is the one returned.
        for (int i = 0; i < squareList.Count; i++)
        {
            for (int j = 0; j < squareList.Count; j++)
            {
                if (type == 1)
                {
                    if (squareList[j].Row == squareList[i].Row)
                    {
                        if (sameLineDic.ContainsKey(squareList[i]))
                        {
                            sameLineDic[squareList[i]].Add(squareList[j]);
                        }
                        else
                        {
                            List<Square> squares = new List<Square>();
                            squares.Add(squareList[j]);
                            sameLineDic.Add(squareList[i], squares);
                        }
                    }
                }
                else if (type == 2)
                {
                    if (squareList[j].Col == squareList[i].Col)
                    {
                        if (sameLineDic.ContainsKey(squareList[i]))
                        {
                            sameLineDic[squareList[i]].Add(squareList[j]);
                        }
                        else
                        {
                            List<Square> squares = new List<Square>();
                            squares.Add(squareList[j]);
                            sameLineDic.Add(squareList[i], squares);
                        }
                    }
                }
            }
        }
        foreach (List<Square> sqlist in sameLineDic.Values)
        {
            // Exactly 5 tiles are needed. Example: tiles (2,0) to (2,4) with type 1 give five keys
            // that each map to those same 5 tiles, and that group is returned, while a run of 6
            // would give groups of 6 and return null.
            if (sqlist.Count == 5)
            {
                maxSquareList = sqlist;
                break;
            }
        }

        return maxSquareList;
    }

    /// <summary>
    /// 寻找周围相同颜色的方格（使用深度优先遍历寻找）
    /// </summary>
    /// <param name="square">目标方格</param>
    /// <param name="matchCount">匹配的数量</param>
    /// <returns></returns>
    private List<Square> FindSquareAroundMatch(Square square, FindDir findDir = FindDir.All, int matchCount = 3, Dictionary<int, Square> GlobalMap = null)
    {
        // Callers may pass one map across several searches. Without one, a fresh map is used and
        // its contents are lost when the method returns.
        if (GlobalMap == null)
        {
            GlobalMap = new Dictionary<int, Square>();
        }

        List<Square> matchList = new List<Square>();


        // Only a square whose middle layer holds a Piece starts a search; anything else returns an
        // empty list.
        if (!square.IsHaveItem((int)LayerCategory.Middle) || square.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece)
        {
            return matchList;
        }

        // localMap collects one axis at a time, and its keys are the insertion indexes 0, 1, 2 and
        // so on.
        Dictionary<int, Square> localMap = new Dictionary<int, Square>();

        // The column is searched unless only Horizontal was asked for.
        if (findDir != FindDir.Horizontal)
        {
            FindMoreMatch(square, FindDir.Vertiacl, square.ItemsDic[(int)LayerCategory.Middle].Color, localMap);
        }

        //所有方向的情况都需要全部计算，以获得更多的匹配
        //维护一个全局变量GlobalMap，记录已经计算过的方格
        foreach (var foundSquare in localMap.Values)
        {
            // GlobalMap receives every tile that either search touched, including runs too short
            // to count, so a caller sharing one map can tell which tiles were already examined.
            // Each new tile's key is the map's current size, which gives it the next index.
            if (!GlobalMap.ContainsValue(foundSquare))
            {
                GlobalMap.Add(GlobalMap.Count, foundSquare);
            }
        }

        // A run counts only when it reaches matchCount; with the default of 3, a column of 2 is
        // dropped here.
        if (localMap.Count >= matchCount)
        {
            foreach (var foundSquare in localMap.Values)
            {
                if (!matchList.Contains(foundSquare))
                {
                    matchList.Add(foundSquare);
                }
            }
        }

        // This clearing is required. FindMoreMatch returns at once on a tile already in the map,
        // and the start square is in it, so without the clear the row search would find nothing.
        localMap.Clear();

        // The row is searched unless only Vertiacl was asked for.
        if (findDir != FindDir.Vertiacl)
        {
            FindMoreMatch(square, FindDir.Horizontal, square.ItemsDic[(int)LayerCategory.Middle].Color, localMap);
        }

        foreach (var foundSquare in localMap.Values)
        {
            if (!GlobalMap.ContainsValue(foundSquare))
            {
                GlobalMap.Add(GlobalMap.Count, foundSquare);
            }
        }

        // The same threshold applies to the row, and Contains keeps the shared start square from
        // being added twice. Example: a column of 3 and a row of 4 through the square give 3 + 4 -
        // 1 = 6 entries.
        if (localMap.Count >= matchCount)
        {
            foreach (var foundSquare in localMap.Values)
            {
                if (!matchList.Contains(foundSquare))
                {
                    matchList.Add(foundSquare);
                }
            }
        }

        // The result is the column run first and then the row run, or an empty list when neither
        // run reaches matchCount.
        return matchList;
    }

    /// <summary>
    /// 深度优先遍历寻找匹配的方格
    /// </summary>
    /// <param name="square"></param>
    /// <param name="dir"></param>
    /// <param name="color"></param>
    /// <param name="map"></param>
    private void FindMoreMatch(Square square, FindDir dir, int color, Dictionary<int, Square> map)
    {
        // The walk stops on any square without a middle-layer Piece, so squares holding something
        // else, or nothing, end a run.
        if (!square.IsHaveItem((int)LayerCategory.Middle) || square.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece)
        {
            return;
        }

        // Each call searches both ways along the axis, so the walk meets the square it came from
        // again. This visited check stops it from bouncing between two tiles forever.
        if (map.ContainsValue(square))
        {
            return;
        }

        // The color is compared against the start tile's color, which is passed down unchanged, so
        // a run ends at the first tile of a different color.
        if (square.ItemsDic[(int)LayerCategory.Middle].Color == color)
        {
            // Using map.Count as the key gives 0, 1, 2 and so on in visit order, and since nothing
            // is removed during a search the keys never collide. Example: for row colors A A A B,
            // starting at the middle A adds it (0), then the left A (1), then the right A (2), and
            // B stops the walk, giving 3.
            map.Add(map.Count, square);
            Square neighbor = null;
            if (dir == FindDir.Horizontal)
            {
                neighbor = GetLeftNeighbor(square);

                if (neighbor != null)
                {
                    FindMoreMatch(neighbor, dir, color, map);
                }

                neighbor = GetRightNeighbor(square);

                if (neighbor != null)
                {
                    FindMoreMatch(neighbor, dir, color, map);

                }
            }
            else if (dir == FindDir.Vertiacl)
            {
                neighbor = GetUpNeighbor(square);

                if (neighbor != null)
                {
                    FindMoreMatch(neighbor, dir, color, map);

                }

                neighbor = GetDownNeighbor(square);

                if (neighbor != null)
                {
                    FindMoreMatch(neighbor, dir, color, map);
                }

            }
        }
    }
    #endregion
    #region 消除动画

    /// <summary>
    /// 判断相邻的两个方块能否交换
    /// </summary>
    /// <param name="curSquare"></param>
    /// <param name="targetNeighbor"></param>
    public bool CanSwitchBetweenNeighbors(Square curSquare, Square targetNeighbor)
    {
        // A swap needs a middle item on both squares, both middle items switchable, any top item
        // on either square switchable, and no barrier on the shared edge. The checks run in that
        // order, and the first one that fails returns false.
        if (!curSquare.IsHaveItem((int)LayerCategory.Middle) || !targetNeighbor.IsHaveItem((int)LayerCategory.Middle))
            return false;

        if (!curSquare.IsCanSwitch((int)LayerCategory.Middle) || !targetNeighbor.IsCanSwitch((int)LayerCategory.Middle))
            return false;

        // Since && binds tighter than ||, this reads as (current square has a top item that can't
        // switch) or (target has a top item that can't switch), so a square with no top item
        // passes.
        if ((curSquare.IsHaveItem((int)LayerCategory.Top)) && !curSquare.IsCanSwitch((int)LayerCategory.Top)
            || (targetNeighbor.IsHaveItem((int)LayerCategory.Top) && !targetNeighbor.IsCanSwitch((int)LayerCategory.Top)))
            return false;

        // The barrier check also returns false when the two squares are not orthogonal neighbors.
        if (!CanPassThrough(curSquare, targetNeighbor))
            return false;

        return true;
    }

    /// <summary>
    /// 判断当前当前方块是否能走到目标方块
    /// </summary>
    /// <param name="curSquare"></param>
    /// <param name="targetNeighbor"></param>
    /// <returns></returns>

    public bool CanPassThrough(Square curSquare, Square targetNeighbor)
    {
        // The target is matched against the four orthogonal neighbors in the order up, down, left,
        // right, and the matching direction is then checked for barriers. A diagonal or more
        // distant square gives false.
        if (targetNeighbor == GetUpNeighbor(curSquare))
        {
            return CanPassThrough(curSquare, Direction.UP);
        }
        else if (targetNeighbor == GetDownNeighbor(curSquare))
        {
            return CanPassThrough(curSquare, Direction.DOWN);
        }
        else if (targetNeighbor == GetLeftNeighbor(curSquare))
        {
            return CanPassThrough(curSquare, Direction.LEFT);
        }
        else if (targetNeighbor == GetRightNeighbor(curSquare))
        {
            return CanPassThrough(curSquare, Direction.RIGHT);
        }

        return false;
    }

    /// <summary>
    /// 方块是否会下落
    /// </summary>
    /// <param name="fallTarget"></param>
    /// <returns></returns>
    public bool CanBeFalled(Square fallTarget)
    {
        // Returns true only for a square whose middle layer is empty and which an item could reach
        // from straight above or from either upper diagonal. A filled square always gives false.
        if (!fallTarget.IsHaveItem((int)LayerCategory.Middle))
        {
            if (CanPassThrough(fallTarget, Direction.UP) || CanPassThrough(fallTarget, Direction.LEFT_UP) || CanPassThrough(fallTarget, Direction.RIGHT_UP))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 判断方块能否走到指定方位
    /// </summary>
    /// <param name="curSquare"></param>
    /// <param name="dir"></param>
    /// <returns></returns>
    public bool CanPassThrough(Square curSquare, Direction dir)
    {
        // Barriers are held per side of each square, so the edge between two squares is blocked
        // when the side of either square facing the other one locks.
        switch (dir)
        {
            case Direction.UP:
                Square up = GetUpNeighbor(curSquare);

                // Orthogonal rule: the current square's UP side and the upper neighbor's DOWN side
                // are the two halves of the same edge.
                if (curSquare.BarrierCanLock((int)Direction.UP))
                {
                    return false;
                }

                // At the board edge there is no neighbor, so only the current square's own side is
                // checked.
                if (up != null)
                {
                    if (up.BarrierCanLock((int)Direction.DOWN))
                    {
                        return false;
                    }
                }
                break;
            case Direction.DOWN:
                Square down = GetDownNeighbor(curSquare);

                if (curSquare.BarrierCanLock((int)Direction.DOWN))
                {
                    return false;
                }

                if (down != null)
                {
                    if (down.BarrierCanLock((int)Direction.UP))
                    {
                        return false;
                    }
                }
                break;
            case Direction.LEFT:
                Square left = GetLeftNeighbor(curSquare);

                if (curSquare.BarrierCanLock((int)Direction.LEFT))
                {
                    return false;
                }
                if (left != null)
                {
                    if (left.BarrierCanLock((int)Direction.RIGHT))
                    {
                        return false;
                    }
                }
                break;
            case Direction.RIGHT:
                Square right = GetRightNeighbor(curSquare);

                if (curSquare.BarrierCanLock((int)Direction.RIGHT))
                {
                    return false;
                }
                if (right != null)
                {
                    if (right.BarrierCanLock((int)Direction.LEFT))
                    {
                        return false;
                    }
                }
                break;
            case Direction.LEFT_UP:

                // up, left and the other neighbor variables were declared in earlier case
                // sections. A switch shares one scope, so they are reassigned here rather than
                // declared again.
                up = GetUpNeighbor(curSquare);
                left = GetLeftNeighbor(curSquare);
                Square leftUp = GetLeftUpNeighbor(curSquare);

                // A diagonal move is open when either L-shaped route to the corner is open. If the
                // vertical edge is blocked, the route through the left square must be clear,
                // meaning both the current-to-left edge and the left-to-corner edge. If both
                // direct edges (up and left) are open, neither outer edge is checked and the move
                // passes.
                if (curSquare.BarrierCanLock((int)Direction.UP) || (up != null && up.BarrierCanLock((int)Direction.DOWN)))
                {
                    if ((curSquare.BarrierCanLock((int)Direction.LEFT) || (left != null && left.BarrierCanLock((int)Direction.RIGHT))))
                    {
                        return false;
                    }
                    // && binds tighter than ||, so this reads as (left exists and its UP side
                    // locks) or (the corner exists and its DOWN side locks).
                    if (left != null && left.BarrierCanLock((int)Direction.UP) || (leftUp != null && leftUp.BarrierCanLock((int)Direction.DOWN)))
                    {
                        return false;
                    }
                }
                else if (curSquare.BarrierCanLock((int)Direction.LEFT) || (left != null && left.BarrierCanLock((int)Direction.RIGHT)))
                {
                    // Here the vertical edge is open but the left edge is blocked, so the route
                    // through the upper square must reach the corner, and the up-to-corner edge is
                    // checked from both of its sides.
                    if ((up != null && up.BarrierCanLock((int)Direction.LEFT) || (leftUp != null && leftUp.BarrierCanLock((int)Direction.RIGHT))))
                    {
                        return false;
                    }
                }
                break;

            // This applies the same two-route rule as LEFT_UP, turned downward.
            case Direction.LEFT_DOWN:
                down = GetDownNeighbor(curSquare);
                left = GetLeftNeighbor(curSquare);
                Square leftDown = GetLeftDownNeighbor(curSquare);

                if (curSquare.BarrierCanLock((int)Direction.DOWN) || (down != null && down.BarrierCanLock((int)Direction.UP)))
                {
                    if ((curSquare.BarrierCanLock((int)Direction.LEFT) || (left != null && left.BarrierCanLock((int)Direction.RIGHT))))
                    {
                        return false;
                    }
                    if (left != null && left.BarrierCanLock((int)Direction.DOWN) || (leftDown != null && leftDown.BarrierCanLock((int)Direction.UP)))
                    {
                        return false;
                    }
                }
                else if (curSquare.BarrierCanLock((int)Direction.LEFT) || (left != null && left.BarrierCanLock((int)Direction.RIGHT)))
                {
                    if ((down != null && down.BarrierCanLock((int)Direction.LEFT) || (leftDown != null && leftDown.BarrierCanLock((int)Direction.RIGHT))))
                    {
                        return false;
                    }
                }
                break;

            // This applies the same two-route rule, mirrored to the right.
            case Direction.RIGHT_UP:

                up = GetUpNeighbor(curSquare);
                right = GetRightNeighbor(curSquare);
                Square rightUp = GetRightUpNeighbor(curSquare);

                if (curSquare.BarrierCanLock((int)Direction.UP) || (up != null && up.BarrierCanLock((int)Direction.DOWN)))
                {
                    if ((curSquare.BarrierCanLock((int)Direction.RIGHT) || (right != null && right.BarrierCanLock((int)Direction.LEFT))))
                    {
                        return false;
                    }
                    if (right != null && right.BarrierCanLock((int)Direction.UP) || (rightUp != null && rightUp.BarrierCanLock((int)Direction.DOWN)))
                    {
                        return false;
                    }
                }
                else if (curSquare.BarrierCanLock((int)Direction.RIGHT) || (right != null && right.BarrierCanLock((int)Direction.LEFT)))
                {
                    if ((up != null && up.BarrierCanLock((int)Direction.RIGHT) || (rightUp != null && rightUp.BarrierCanLock((int)Direction.LEFT))))
                    {
                        return false;
                    }
                }
                break;
            // This applies the same two-route rule, downward and to the right.
            case Direction.RIGHT_DOWN:
                down = GetDownNeighbor(curSquare);
                right = GetRightNeighbor(curSquare);
                Square rightDown = GetRightDownNeighbor(curSquare);

                if (curSquare.BarrierCanLock((int)Direction.DOWN) || (down != null && down.BarrierCanLock((int)Direction.UP)))
                {
                    if ((curSquare.BarrierCanLock((int)Direction.RIGHT) || (right != null && right.BarrierCanLock((int)Direction.LEFT))))
                    {
                        return false;
                    }
                    if (right != null && right.BarrierCanLock((int)Direction.DOWN) || (rightDown != null && rightDown.BarrierCanLock((int)Direction.UP)))
                    {
                        return false;
                    }
                }
                else if (curSquare.BarrierCanLock((int)Direction.RIGHT) || (right != null && right.BarrierCanLock((int)Direction.LEFT)))
                {
                    if ((down != null && down.BarrierCanLock((int)Direction.RIGHT) || (rightDown != null && rightDown.BarrierCanLock((int)Direction.LEFT))))
                    {
                        return false;
                    }
                }
                break;
        }
        // Reached when no barrier blocked the chosen direction, and also for any Direction value
        // not listed above.
        return true;
    }

    #region 消除动画表现

    /// <summary>
    /// 方块点击动画
    /// </summary>
    /// <param name="square"></param>
    private void PlayItemClickAni(Square square)
    {
        // The punch runs only on a middle item with nothing on the top layer. It adds a quarter of
        // the current scale for 0.2 s, with 5 vibrations and 0.5 elasticity.
        if (square != null && square.IsHaveItem((int)LayerCategory.Middle) && !square.IsHaveItem((int)LayerCategory.Top))
            square.ItemsDic[(int)LayerCategory.Middle].transform.DOPunchScale(square.ItemsDic[(int)LayerCategory.Middle].transform.localScale * 0.25f, 0.2f, 5, 0.5f).OnComplete(
                () =>
                {
                    // The item is looked up again when the tween ends, so whatever is the square's
                    // middle item at that moment is the one that gets reset.
                    if (square.ItemsDic[(int)LayerCategory.Middle] != null)
                    {
                        // A fixed scale is written instead of the scale captured at the start, so
                        // a punch begun while an earlier one was mid-way still ends at the
                        // standard size.
                        square.ItemsDic[(int)LayerCategory.Middle].transform.localScale = Vector3.one * SCALE_FACTOR;
                    }
                }
            );
    }

    /// <summary>
    /// 显示被点击的方块的光环
    /// </summary>
    /// <param name="isShow"></param>
    private void ShowSelectPrompt(bool isShow)
    {
        // Showing the prompt reads curSelectedSquare's position, so that field must be set before
        // this method is called with true.
        if (isShow)
        {
            // The prompt is activated first and then moved onto the selected square's world
            // position.
            SelectPrompt.gameObject.SetActive(true);
            SelectPrompt.position = curSelectedSquare.transform.position;

        }
        else
        {
            SelectPrompt.gameObject.SetActive(false);
        }
    }
    #endregion
    #endregion

}
