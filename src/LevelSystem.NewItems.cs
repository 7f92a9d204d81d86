/*
 * Works out which way a merge effect should point when matched squares combine into a new item. It
 * also spawns new items, plays a small shake on the squares around a match, passes crashes on to
 * neighbouring squares and maps eliminate types to score weights. ComputeSynDir splits the matched
 * squares into four straight arms around the spawn square, and GetGenBombEffectDir2 uses it when
 * three or four neighbours match. GetGenBombEffectDir instead reads the L or T shape from how many
 * matched neighbours each square has. Item.IsTweening is shared state: spawning and shaking set it
 * while a tween runs and clear it on completion, and WaveNeighbors skips items that already have
 * it set. GenNewItemAtTargetSquare also clears Square.IsGenerating once the new item is settled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public partial class LevelSystem : IGameSystem {
    #region 计算十字特效方向
    /// <summary>
    /// 计算十字特效方向
    /// </summary>
    private Dictionary<SynthetiseDir, List<Square>> ComputeSynDir(List<Square> squareList, Square newItemGenSquare) {
        // Each arm holds only squares that share a row or column with the spawn square. Squares
        // off both lines, and the spawn square itself, fall into no arm.
        List<Square> leftList = new List<Square>();
        List<Square> rightList = new List<Square>();
        List<Square> upList = new List<Square>();
        List<Square> downList = new List<Square>();
        Dictionary<SynthetiseDir, List<Square>> dir_List_Dic = new Dictionary<SynthetiseDir, List<Square>>();
        for (int i = 0; i < squareList.Count; i++) {
            if (squareList[i].Row == newItemGenSquare.Row) {
                if (squareList[i].Col < newItemGenSquare.Col) {
                    leftList.Add(squareList[i]);
                } else if (squareList[i].Col > newItemGenSquare.Col) {
                    rightList.Add(squareList[i]);
                }
            }
            if (squareList[i].Col == newItemGenSquare.Col) {
                // A greater Row counts as up and a smaller Row as down. A greater Col counts as
                // right.
                if (squareList[i].Row > newItemGenSquare.Row) {
                    upList.Add(squareList[i]);
                } else if (squareList[i].Row < newItemGenSquare.Row) {
                    downList.Add(squareList[i]);
                }
            }
        }
        // All four keys are always present, even with empty lists, so callers can index any
        // direction without a lookup check.
        dir_List_Dic.Add(SynthetiseDir.Left, leftList);
        dir_List_Dic.Add(SynthetiseDir.Right, rightList);
        dir_List_Dic.Add(SynthetiseDir.Up, upList);
        dir_List_Dic.Add(SynthetiseDir.Down, downList);
        return dir_List_Dic;
    }
    #endregion
    #region -------------------------L型 ,T型合成炸弹 特效方向计算----------
    /// <summary>
    /// 计算合成炸弹TYPE类型
    /// </summary>
    private SynthetiseDir GetGenBombEffectDir2(List<Square> squareList, Square newItemGenSquare) {
        SynthetiseDir dir = SynthetiseDir.None;
        // Only matched squares directly beside the spawn square are counted. The number of them
        // picks the case: three or four means a T or cross, two means a corner, and one or none
        // leaves None.
        List<Square> neighbors = GetNeighbors(newItemGenSquare);
        List<Square> sameColorNeighbors = new List<Square>();
        for (int i = 0; i < squareList.Count; i++) {
            for (int j = 0; j < neighbors.Count; j++) {
                if (neighbors[j] == squareList[i]) {
                    sameColorNeighbors.Add(neighbors[j]);
                }
            }
        }
        if (sameColorNeighbors.Count != 0) {
            if (sameColorNeighbors.Count == 3 || sameColorNeighbors.Count == 4) {
                Dictionary<SynthetiseDir, List<Square>> dirDic = ComputeSynDir(squareList, newItemGenSquare);
                // The longest arm wins. Left is the starting choice and an arm replaces it only
                // when strictly longer, so Left wins any tie it is part of. For example, Left 2,
                // Up 2, Right 0 and Down 0 gives Left.
                List<Square> longestArm = dirDic[SynthetiseDir.Left];
                dir = SynthetiseDir.Left;
                foreach (KeyValuePair<SynthetiseDir, List<Square>> arm in dirDic) {
                    if (arm.Value.Count > longestArm.Count) {
                        longestArm = arm.Value;
                        dir = arm.Key;
                    }

                }

            } else if (sameColorNeighbors.Count == 2) {
                // The -1 start means "not seen". If a neighbour matches none of the four lookups,
                // its slot stays -1 and no corner is chosen.
                int firstNeighborDir = -1;
                int secondNeighborDir = -1;
                Square up = GetUpNeighbor(newItemGenSquare);
                Square down = GetDownNeighbor(newItemGenSquare);
                Square left = GetLeftNeighbor(newItemGenSquare);
                Square right = GetRightNeighbor(newItemGenSquare);
                // Index 0 and index 1 follow the order of squareList, because the outer loop above
                // runs over squareList. The mapping below therefore checks both orders, so up+left
                // and left+up both give LeftUp.
                for (int i = 0; i < sameColorNeighbors.Count; i++) {
                    if (sameColorNeighbors[i] == up) {
                        if (i == 0) {
                            firstNeighborDir = (int)Direction.UP;
                        } else if (i == 1) {
                            secondNeighborDir = (int)Direction.UP;
                        }
                    }
                    if (sameColorNeighbors[i] == down) {
                        if (i == 0) {
                            firstNeighborDir = (int)Direction.DOWN;
                        } else if (i == 1) {
                            secondNeighborDir = (int)Direction.DOWN;
                        }
                    }
                    if (sameColorNeighbors[i] == left) {
                        if (i == 0) {
                            firstNeighborDir = (int)Direction.LEFT;
                        } else if (i == 1) {
                            secondNeighborDir = (int)Direction.LEFT;
                        }
                    }
                    if (sameColorNeighbors[i] == right) {
                        if (i == 0) {
                            firstNeighborDir = (int)Direction.RIGHT;
                        } else if (i == 1) {
                            secondNeighborDir = (int)Direction.RIGHT;
                        }
                    }
                }
                // Two opposite neighbours, such as up with down or left with right, form a
                // straight line and fit no branch. In that case dir stays None.
                if (firstNeighborDir == (int)Direction.UP) {
                    if (secondNeighborDir == (int)Direction.LEFT) {
                        dir = SynthetiseDir.LeftUp;
                    } else if (secondNeighborDir == (int)Direction.RIGHT) {
                        dir = SynthetiseDir.RightUp;
                    }
                } else if (firstNeighborDir == (int)Direction.DOWN) {
                    if (secondNeighborDir == (int)Direction.LEFT) {
                        dir = SynthetiseDir.LeftBot;
                    } else if (secondNeighborDir == (int)Direction.RIGHT) {
                        dir = SynthetiseDir.RightBot;
                    }
                } else if (firstNeighborDir == (int)Direction.LEFT) {
                    if (secondNeighborDir == (int)Direction.UP) {
                        dir = SynthetiseDir.LeftUp;
                    } else if (secondNeighborDir == (int)Direction.DOWN) {
                        dir = SynthetiseDir.LeftBot;
                    }
                } else if (firstNeighborDir == (int)Direction.RIGHT) {
                    if (secondNeighborDir == (int)Direction.UP) {
                        dir = SynthetiseDir.RightUp;
                    } else if (secondNeighborDir == (int)Direction.DOWN) {
                        dir = SynthetiseDir.RightBot;
                    }
                }
            }
        }
        return dir;
    }
    #endregion
    #region 合成炸弹特效方向
    /// <summary>
    /// 获取炸弹特效方向
    /// </summary>
    private SynthetiseDir GetGenBombEffectDir(List<Square> squareList) {
        SynthetiseDir dir = SynthetiseDir.None;
        Square synSquare = null;
        List<Square> synNeighborSquares = new List<Square>();
        List<Square> Have2NeghborsSquare = new List<Square>();
        // Each square is classed by how many of its neighbours are also in the list. Three marks
        // the stem of a T (synSquare, and the last one found wins). Two marks a corner or an inner
        // arm square. synNeighborSquares gathers every neighbour hit, with repeats.
        for (int i = 0; i < squareList.Count; i++) {
            List<Square> neighborSquares = GetNeighbors(squareList[i]);
            int count = 0;
            for (int j = 0; j < neighborSquares.Count; j++) {
                if (squareList.Contains(neighborSquares[j])) {
                    synNeighborSquares.Add(neighborSquares[j]);
                    count++;
                }
            }
            if (count == 3) {
                synSquare = squareList[i];
            } else if (count == 2) {
                Have2NeghborsSquare.Add(squareList[i]);
            }
        }
        // T shape example: row squares (0,0),(0,1),(0,2) plus (1,1),(2,1). (0,1) has three
        // neighbours and becomes synSquare. (1,1) is the only square with two, so the first branch
        // below passes the pair (0,1),(1,1) to MakeSureSynDir.
        if (synSquare != null) {
            if (Have2NeghborsSquare.Count == 1) {
                dir = MakeSureSynDir(synSquare, Have2NeghborsSquare[0]);
            } else if (Have2NeghborsSquare.Count == 2) {
                // middle is the first gathered neighbour that is neither two-neighbour square.
                // refSquare is then the two-neighbour square that shares neither row nor column
                // with middle. If no square fits, refSquare stays null when it is passed on.
                Square middle = synNeighborSquares.Find(t => t != Have2NeghborsSquare[0] && t != Have2NeghborsSquare[1]);
                Square refSquare = null;
                for (int i = 0; i < Have2NeghborsSquare.Count; i++) {
                    if (Have2NeghborsSquare[i].Row != middle.Row && Have2NeghborsSquare[i].Col != middle.Col) {
                        refSquare = Have2NeghborsSquare[i];
                        break;
                    }
                }
                dir = MakeSureSynDir(synSquare, refSquare);
            }

        } else {
            // L shape example with 3-long arms: (0,0),(0,1),(0,2),(1,0),(2,0). Only the corner
            // (0,0) and the inner arm squares (0,1) and (1,0) have two neighbours, which gives
            // exactly three here.
            if (Have2NeghborsSquare.Count == 3) {
                Square middle = null;
                // The corner is the two-neighbour square that touches both other two-neighbour
                // squares. In the example above that is (0,0), whose neighbours include (0,1) and
                // (1,0).
                for (int i = 0; i < Have2NeghborsSquare.Count; i++) {
                    List<Square> neighborSquares = GetNeighbors(Have2NeghborsSquare[i]);
                    int count = 0;
                    for (int j = 0; j < Have2NeghborsSquare.Count; j++) {
                        if (neighborSquares.Contains(Have2NeghborsSquare[j])) {
                            count++;
                        }
                        if (count == 2) {
                            middle = Have2NeghborsSquare[i];
                            break;
                        }
                    }
                    if (count == 2) {
                        break;
                    }
                }
                Square up = GetUpNeighbor(middle);
                Square down = GetDownNeighbor(middle);
                Square left = GetLeftNeighbor(middle);
                Square right = GetRightNeighbor(middle);
                // The corner's two arm neighbours pick the diagonal, for example up and right give
                // RightUp. The checks are not exclusive, so if more than one pair matched, the
                // later check would overwrite dir.
                if (Have2NeghborsSquare.Contains(up) && Have2NeghborsSquare.Contains(right)) {
                    dir = SynthetiseDir.RightUp;
                }
                if (Have2NeghborsSquare.Contains(up) && Have2NeghborsSquare.Contains(left)) {
                    dir = SynthetiseDir.LeftUp;
                }
                if (Have2NeghborsSquare.Contains(down) && Have2NeghborsSquare.Contains(right)) {
                    dir = SynthetiseDir.RightBot;
                }
                if (Have2NeghborsSquare.Contains(down) && Have2NeghborsSquare.Contains(left)) {
                    dir = SynthetiseDir.LeftBot;
                }
                Debug.Log("L型炸弹合成特效方向===" + dir);
            }
        }
        return dir;
    }
    #endregion
    #region 判断方向
    /// <summary>
    /// 判断方向
    /// </summary>
    private int GetColorItemPullDir(Square square, Square refSquare) {
        // Returns 0 when either square is null or both are the same object. It returns 1 for the
        // same row (left/right) and 2 for the same column (up/down). A different square in both
        // the same row and the same column ends as 2, since the column test runs last.
        int dir = 0;
        if (square == null || refSquare == null)
            return dir;
        if (square != refSquare) {
            if (square.Row == refSquare.Row) {//左右
                dir = 1;
            }
            if (square.Col == refSquare.Col) {//上下
                dir = 2;
            }
        }
        return dir;
    }
    #endregion
    #region 随机生成一个颜色块
    /// <summary>
    /// //随机生成一个颜色块
    /// </summary>
    private void GenRandColorItemAtTargetSquare(Square square, string symbol = "*") {
        GenItemInfo itemInfo = GetGenerateItemInfo(symbol);
        if (itemInfo != null) {
            itemInfo.square = square;
        }
        // The current middle-layer item is removed first, so the new colour item does not sit
        // alongside it.
        if (square.IsHaveItem((int)LayerCategory.Middle)) {
            square.RemoveItem(square.ItemsDic[(int)LayerCategory.Middle]);
        }
        GenNewItemAtTargetSquare(itemInfo);
        // If the new item makes a run of three or more around the square, the method calls itself
        // with "*". That call removes the item just placed and draws again, and this repeats until
        // the draw forms no match.
        List<Square> pieceSquares = FindSquareAroundMatch(square, FindDir.All, 3);
        if (pieceSquares != null && pieceSquares.Count >= 3) {
            GenRandColorItemAtTargetSquare(square, "*");
        } else {
            return;
        }
    }

    /// <summary>
    /// 生成新元素没有移动动画
    /// </summary>
    public Item GenNewItemAtTargetSquare(GenItemInfo itemInfo, bool isNeedGenAni = true) {
        Item item = null;
        // The item comes from a pool keyed by item ID, and Init applies the rest of itemInfo. A
        // null square leaves the item unplaced, but it is still returned.
        item = GetVariableItemFromPool(itemInfo.ID);
        item.Init(itemInfo);
        if (itemInfo.square != null)
            itemInfo.square.AddItem(item);
        // IsTweening is set before the type check so the item counts as busy until one of the
        // branches below clears it.
        item.IsTweening = true;
        // Only the row tool, column tool, bomb tool and colour ball get the grow-in animation.
        // Every other item, and these ones when isNeedGenAni is false, is marked settled at once.
        if (itemInfo.ID == ItemID.RowTool || itemInfo.ID == ItemID.ColTool || itemInfo.ID == ItemID.BombTool || itemInfo.ID == ItemID.ColorBall) {
            if (isNeedGenAni) {
                Vector3 scale = item.transform.localScale;
                item.transform.localScale = Vector3.zero;
                // The item scales up from zero to its prefab scale over 0.3 seconds. Only when the
                // tween completes are IsTweening and the square's IsGenerating cleared.
                item.transform.DOScale(scale, 0.3f).OnComplete(() => {
                    item.IsTweening = false;
                    if (itemInfo.square != null)
                        itemInfo.square.IsGenerating = false;
                });
            } else {
                item.IsTweening = false;
                if (itemInfo.square != null)
                    itemInfo.square.IsGenerating = false;
            }
        } else {
            item.IsTweening = false;
            if (itemInfo.square != null)
                itemInfo.square.IsGenerating = false;
        }
        return item;
    }
    #endregion

    #region 波动周围元素
    /// <summary>
    /// 取出受影响的格子的列表
    /// </summary>
    private List<Square> GetAllEffectSqaures(Queue<List<Square>> effectedSquares) {
        if (effectedSquares == null)
            return null;

        // Flattens the waves in queue order without dequeuing them, so the caller's queue is left
        // intact. Squares that appear in several waves are kept once per wave.
        List<Square> effectedSqauresList = new List<Square>();
        foreach (var wave in effectedSquares) {
            effectedSqauresList.AddRange(wave);
        }
        return effectedSqauresList;
    }

    /// <summary>
    ///  波动周围元素
    /// </summary>
    private void WaveNeighbors(Square square, List<Square> matchSqaures) {
        if (square == null || matchSqaures == null) {
            return;
        }
        // A square holding an Unclearable item on the top or middle layer sends out no shake.
        if (square.IsHaveItem((int)LayerCategory.Top) && square.ItemsDic[(int)LayerCategory.Top].ItemData.Type == (int)ItemCategory.Unclearable
            || square.IsHaveItem((int)LayerCategory.Middle) && square.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Unclearable) {
            return;
        }
        Square upSquare = GetUpNeighbor(square);
        Square downSquare = GetDownNeighbor(square);
        Square leftSquare = GetLeftNeighbor(square);
        Square rightSquare = GetRightNeighbor(square);
        // A neighbour shakes only if it is not part of the match, has no top-layer item, and holds
        // a middle item that can fall and is not already tweening. That last test stops a second
        // punch from stacking on a running one.
        if (upSquare != null && !matchSqaures.Contains(upSquare) && !upSquare.IsHaveItem((int)LayerCategory.Top) && upSquare.IsHaveItem((int)LayerCategory.Middle)
        && upSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.canFall && !upSquare.ItemsDic[(int)LayerCategory.Middle].IsTweening) {
            Item upItem = upSquare.ItemsDic[(int)LayerCategory.Middle];
            if (upItem != null) {
                upItem.IsTweening = true;
                // The punch moves 0.05 units away from the matched square, here upward, over 0.25
                // seconds with one vibration. The neighbours below follow the same pattern with
                // down, left and right offsets.
                upItem.transform.DOPunchPosition(new Vector3(0, 0.05f, 0), 0.25f, 1).OnComplete(() => {
                    if (upItem != null) {
                        upItem.IsTweening = false;
                    }
                });
            }


        }
        if (downSquare != null && !matchSqaures.Contains(downSquare) && !downSquare.IsHaveItem((int)LayerCategory.Top) && downSquare.IsHaveItem((int)LayerCategory.Middle)
        && downSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.canFall && !downSquare.ItemsDic[(int)LayerCategory.Middle].IsTweening) {
            Item downItem = downSquare.ItemsDic[(int)LayerCategory.Middle];
            if (downItem != null) {
                downItem.IsTweening = true;
                downItem.transform.DOPunchPosition(new Vector3(0, -0.05f, 0), 0.25f, 1).OnComplete(() => {
                    if (downItem != null) {
                        downItem.IsTweening = false;
                    }
                });
            }
        }
        if (leftSquare != null && !matchSqaures.Contains(leftSquare) && !leftSquare.IsHaveItem((int)LayerCategory.Top) && leftSquare.IsHaveItem((int)LayerCategory.Middle)
        && leftSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.canFall && !leftSquare.ItemsDic[(int)LayerCategory.Middle].IsTweening) {
            Item leftItem = leftSquare.ItemsDic[(int)LayerCategory.Middle];
            if (leftItem != null) {
                leftItem.IsTweening = true;
                leftItem.transform.DOPunchPosition(new Vector3(-0.05f, 0, 0), 0.25f, 1).OnComplete(() => {
                    if (leftItem != null) {
                        leftItem.IsTweening = false;
                    }
                });
            }
        }
        if (rightSquare != null && !matchSqaures.Contains(rightSquare) && !rightSquare.IsHaveItem((int)LayerCategory.Top) && rightSquare.IsHaveItem((int)LayerCategory.Middle)
        && rightSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.canFall && !rightSquare.ItemsDic[(int)LayerCategory.Middle].IsTweening) {
            Item rightItem = rightSquare.ItemsDic[(int)LayerCategory.Middle];
            if (rightItem != null) {
                rightItem.IsTweening = true;
                rightItem.transform.DOPunchPosition(new Vector3(0.05f, 0, 0), 0.25f, 1).OnComplete(() => {
                    if (rightItem != null) {
                        rightItem.IsTweening = false;
                    }
                });
            }
        }
    }
    #endregion

    #region 检验碰撞
    /// <summary>
    /// 检查周围格子的碰撞
    /// </summary>
    public void CheckNeighbors(Square square, List<Square> matchedSquares = null) {
        // Uses the same Unclearable guard as WaveNeighbors. square is dereferenced without a null
        // check, so callers must pass a real square.
        if (square.IsHaveItem((int)LayerCategory.Top) && square.ItemsDic[(int)LayerCategory.Top].ItemData.Type == (int)ItemCategory.Unclearable
            || square.IsHaveItem((int)LayerCategory.Middle) && square.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Unclearable) {
            return;
        }
        List<Square> neighborSquareList = GetNeighbors(square);
        for (int i = 0; i < neighborSquareList.Count; i++) {
            Square neighbor = neighborSquareList[i];
            // With no matchedSquares every neighbour is crashed. Otherwise neighbours that were
            // matched themselves are skipped, so they are not hit twice by the same elimination.
            if (matchedSquares == null) {
                DealWithNeighorCrash(square, neighbor);
            } else if (!matchedSquares.Contains(neighbor)) {
                DealWithNeighorCrash(square, neighbor);
            }
        }
    }

    /// <summary>
    /// 处理周围格子的碰撞
    /// </summary>
    private void DealWithNeighorCrash(Square square, Square neighbor) {
        // A colour stone neighbour takes the crash only under the colour rule checked in
        // CheckColorStoneItemExternalCrash. Every other neighbour always takes a Match-type crash.
        if (neighbor.IsHaveItem((int)LayerCategory.Middle) && neighbor.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.ColorStone) {
            if (CheckColorStoneItemExternalCrash(square, neighbor)) {
                neighbor.OnExternalCrash(EliminateScoreWieghtType.Match);
            }
        } else {
            neighbor.OnExternalCrash(EliminateScoreWieghtType.Match);
        }
    }

    /// <summary>
    /// 检查是否让碰撞
    /// </summary>
    private bool CheckColorStoneItemExternalCrash(Square square, Square neighbor) {
        bool isCrash = false;
        if (square == null || neighbor == null)
            return false;
        // True only when the source square's middle item is a Piece and the neighbour's is a
        // ColorStone of the same Color. Any other pairing, or a missing middle item on either
        // side, gives false.
        if (square.IsHaveItem((int)LayerCategory.Middle) && square.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.Piece && neighbor.IsHaveItem((int)LayerCategory.Middle) && neighbor.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.ColorStone) {
            if (square.ItemsDic[(int)LayerCategory.Middle].Color == neighbor.ItemsDic[(int)LayerCategory.Middle].Color) {
                isCrash = true;
            }
        }
        return isCrash;
    }

    /// <summary>
    /// Maps an eliminate type to a score multiplier: Match 1, H_V 1.5, Bomb 2, Ball 2.5, Hamer 2.
    /// Any other value falls through the switch and keeps the default of 1.
    /// </summary>
    public float GetScoreWeight(EliminateScoreWieghtType type) {
        float weight = 1;
        switch (type) {
            case EliminateScoreWieghtType.Match:
                weight = 1;
                break;
            case EliminateScoreWieghtType.H_V:
                weight = 1.5f;
                break;
            case EliminateScoreWieghtType.Bomb:
                weight = 2f;
                break;
            case EliminateScoreWieghtType.Ball:
                weight = 2.5f;
                break;
            case EliminateScoreWieghtType.Hamer:
                weight = 2f;
                break;
        }
        return weight;
    }
    #endregion

}
