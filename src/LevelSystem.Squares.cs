/*
 * Builds the board decorations for the current level and answers grid queries about its squares.
 * Border tiles, gateways, exits and barriers are created from m_MGame.DM.curLevelData. Gateways,
 * exits and barriers give 1-based row and column numbers, which become 0-based before lookup.
 * Every neighbour, row, column and area query goes through GetSquare, which reads squareArr and
 * returns null both off the board and for holes. Callers and the border logic therefore read null
 * as "no square here", and squareArr must be filled before any setup method runs. The explode and
 * shock-wave methods then push or punch the bottom-layer and middle-layer items on those squares.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public partial class LevelSystem : IGameSystem
{
    /// <summary>
    /// 设置边界
    /// </summary>
    private void AddBorder(int row, int col)
    {
        // Builds one border tile for the 0-based cell (row, col). If the cell has a square, an
        // outer-border prefab is centred on it and its corner pieces are chosen from the eight
        // surrounding cells. If the cell is a hole, an inner-border prefab is placed against a
        // neighbouring square and shows inner corners wherever two orthogonal neighbours meet.
        Square square = GetSquare(row, col);
        GameObject obj = null;
        if (square != null)
        {
            // A null neighbour means either off the board or a hole, because GetSquare returns
            // null in both cases. Row numbers grow downward, so Up is Row - 1.
            Square leftSq = GetLeftNeighbor(square);
            Square rightSq = GetRightNeighbor(square);
            Square upSq = GetUpNeighbor(square);
            Square downSq = GetDownNeighbor(square);

            Square upLeft = GetLeftUpNeighbor(square);
            Square downLeft = GetLeftDownNeighbor(square);
            Square upRight = GetRightUpNeighbor(square);
            Square downRignt = GetRightDownNeighbor(square);

            obj = GameObject.Instantiate<GameObject>(BorderPrefab);
            obj.transform.SetParent(BordersRoot);
            obj.transform.position = square.transform.position;
            obj.transform.localScale = Vector3.one * SCALE_FACTOR;
            //四个直角的情况,角外
            if (leftSq == null && upSq == null && upLeft == null)
            {
                // Each corner uses the same three cases, shown here for up-left. All three cells
                // empty gives the corner piece. Diagonal and up empty but left present gives a
                // straight top edge piece (Up1). Diagonal and left empty but up present gives a
                // straight left edge piece (Left1). Any other combination, including any case
                // where the diagonal holds a square, shows nothing for that corner.
                obj.transform.Find("UpLeft").gameObject.SetActive(true);
            }
            else if (upLeft == null && leftSq != null && upSq == null)
            {
                obj.transform.Find("Up1").gameObject.SetActive(true);
            }
            else if (upLeft == null && leftSq == null && upSq != null)
            {
                obj.transform.Find("Left1").gameObject.SetActive(true);
            }

            // Same three cases for the up-right corner, with Up2 and Right1 as its edge pieces.
            if (rightSq == null && upSq == null && upRight == null)
            {
                obj.transform.Find("UpRight").gameObject.SetActive(true);
            }
            else if (upRight == null && rightSq != null && upSq == null)
            {
                obj.transform.Find("Up2").gameObject.SetActive(true);
            }
            else if (upRight == null && rightSq == null && upSq != null)
            {
                obj.transform.Find("Right1").gameObject.SetActive(true);
            }

            // Same three cases for the down-left corner, with Down1 and Left2 as its edge pieces.
            if (leftSq == null && downSq == null && downLeft == null)
            {
                obj.transform.Find("DownLeft").gameObject.SetActive(true);
            }
            else if (downLeft == null && leftSq != null && downSq == null)
            {
                obj.transform.Find("Down1").gameObject.SetActive(true);
            }
            else if (downLeft == null && leftSq == null && downSq != null)
            {
                obj.transform.Find("Left2").gameObject.SetActive(true);
            }

            // Same three cases for the down-right corner, with Down2 and Right2 as its edge
            // pieces.
            if (rightSq == null && downSq == null && downRignt == null)
            {
                obj.transform.Find("DownRight").gameObject.SetActive(true);
            }
            else if (downRignt == null && rightSq != null && downSq == null)
            {
                obj.transform.Find("Down2").gameObject.SetActive(true);
            }
            else if (downRignt == null && rightSq == null && downSq != null)
            {
                obj.transform.Find("Right2").gameObject.SetActive(true);
            }
        }
        else
        {
            // There is no Square here to hand to the neighbour getters, which log an error on
            // null, so GetSquare is called with the offsets directly.
            Square leftSq = GetSquare(row, col - 1);
            Square upSq = GetSquare(row - 1, col);
            Square rightSq = GetSquare(row, col + 1);
            Square downSq = GetSquare(row + 1, col);
            obj = GameObject.Instantiate<GameObject>(InterBorderPrefab);
            obj.transform.SetParent(BordersRoot);
            obj.transform.localScale = Vector3.one * SCALE_FACTOR;
            // Each pair of orthogonal neighbours that both exist switches on one inner corner
            // piece. The position is reassigned in every matching case, in the order up-left,
            // up-right, down-left, down-right, so the last match wins. For example, with left, up
            // and right squares present, UpLeft and UpRight are both shown and the tile sits at
            // rightSq.GetLeftSidePos().
            if (leftSq != null && upSq != null)
            {
                obj.transform.position = leftSq.GetRightSidePos();
                obj.transform.Find("UpLeft").gameObject.SetActive(true);
            }

            if (rightSq != null && upSq != null)
            {
                obj.transform.position = rightSq.GetLeftSidePos();
                obj.transform.Find("UpRight").gameObject.SetActive(true);
            }

            if (leftSq != null && downSq != null)
            {
                obj.transform.position = leftSq.GetRightSidePos();
                obj.transform.Find("DownLeft").gameObject.SetActive(true);
            }

            if (rightSq != null && downSq != null)
            {
                obj.transform.position = rightSq.GetLeftSidePos();
                obj.transform.Find("DownRight").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 设置传送门
    /// </summary>
    private void SetGateWays()
    {
        if(m_MGame.DM.curLevelData.gateWayList != null && m_MGame.DM.curLevelData.gateWayList.Count > 0)
        {
            for(int i = 0;i < m_MGame.DM.curLevelData.gateWayList.Count; i++)
            {
                // Gateway entries hold 1-based coordinates, hence the -1. An entry where either
                // end is off the board or a hole is skipped without a log.
                Square sq1 = GetSquare(m_MGame.DM.curLevelData.gateWayList[i].row1 - 1, m_MGame.DM.curLevelData.gateWayList[i].col1 - 1);
                Square sq2 = GetSquare(m_MGame.DM.curLevelData.gateWayList[i].row2 - 1, m_MGame.DM.curLevelData.gateWayList[i].col2 - 1);
                if(sq1 != null && sq2 != null)
                {
                    GameObject gate1 = GameObject.Instantiate<GameObject>(GateWayPrefab);
                    // The first gate sits 0.256 below its square's centre, turned 180 degrees
                    // about z. The second sits 0.256 above its square, since subtracting
                    // Vector3.down adds an upward offset, and keeps zero rotation.
                    gate1.transform.position = sq1.transform.position - Vector3.up * 0.256f;
                    gate1.transform.localEulerAngles = new Vector3(0f, 0f, 180f);
                    // SetParent keeps the world position and rotation by default, so the placement
                    // set above survives parenting.
                    gate1.transform.SetParent(GateWaysRoot);
                    Transform childTran1 = gate1.transform.GetChild(0);
                    if (childTran1 != null)
                    {
                        // Only the x and y scale of the first child are multiplied, by
                        // SCALE_FACTOR * 2.6 on top of the prefab's own scale; z is left as it
                        // was.
                        childTran1.localScale = new Vector3(childTran1.localScale.x * SCALE_FACTOR * 2.6f, childTran1.localScale.y * SCALE_FACTOR * 2.6f, childTran1.localScale.z);
                    }

                    GameObject gate2 = GameObject.Instantiate<GameObject>(GateWayPrefab);
                    gate2.transform.position = sq2.transform.position - Vector3.down * 0.256f;
                    gate2.transform.localEulerAngles = Vector3.zero;
                    gate2.transform.SetParent(GateWaysRoot);
                    Transform childTran2 = gate2.transform.GetChild(0);
                    if (childTran2 != null)
                    {
                        childTran2.localScale = new Vector3(childTran2.localScale.x * SCALE_FACTOR * 2.6f, childTran2.localScale.y * SCALE_FACTOR * 2.6f, childTran2.localScale.z);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 设置出口
    /// </summary>
    private void SetExits()
    {
        if(m_MGame.DM.curLevelData.exitList != null && m_MGame.DM.curLevelData.exitList.Count > 0)
        {
            for(int i = 0;i < m_MGame.DM.curLevelData.exitList.Count;i++)
            {
                // The 1-based entry is converted to 0-based. Missing squares are skipped silently.
                Square sq = GetSquare(m_MGame.DM.curLevelData.exitList[i].row - 1, m_MGame.DM.curLevelData.exitList[i].col - 1);
                if (sq != null)
                {
                    // The square itself is flagged as an exit. The marker is placed 0.12 above the
                    // square's down-side point.
                    sq.IsExit = true;
                    GameObject obj = GameObject.Instantiate<GameObject>(ExitPrefab);
                    obj.transform.position = sq.GetDownSidePos() + Vector3.up * 0.12f;
                    obj.transform.SetParent(ExitsRoot);
                }
            }
        }
    }


    /// <summary>
    /// 设置栅栏
    /// </summary>
    private void SetBarriers()
    {
        if (m_MGame.DM.curLevelData.barList != null && m_MGame.DM.curLevelData.barList.Count > 0)
        {
            for (int i = 0; i < m_MGame.DM.curLevelData.barList.Count; i++)
            {
                // Each entry names two squares by 1-based coordinates. A pair is used only if both
                // squares exist and they are orthogonally adjacent: same row with columns
                // differing by one, or same column with rows differing by one. Every other entry
                // is logged and skipped with continue.
                Square sq1 = GetSquare(m_MGame.DM.curLevelData.barList[i].row1 - 1, m_MGame.DM.curLevelData.barList[i].col1 - 1);
                Square sq2 = GetSquare(m_MGame.DM.curLevelData.barList[i].row2 - 1, m_MGame.DM.curLevelData.barList[i].col2 - 1);
                if (sq1 == null || sq2 == null)
                {
                    Debug.LogError("格子不存在，不能配置栅栏！略过");
                    continue;
                }

                GameObject obj = null;
                GenBarrierInfo info1 = null;
                GenBarrierInfo info2 = null;
                // An entry with identical ends also enters this same-row branch, where the
                // equal-column check sends it to the logging else.
                if (m_MGame.DM.curLevelData.barList[i].row1 == m_MGame.DM.curLevelData.barList[i].row2)//判断是否横行
                {
                    if (m_MGame.DM.curLevelData.barList[i].col1 != m_MGame.DM.curLevelData.barList[i].col2)
                    {
                        int absSub = Mathf.Abs(m_MGame.DM.curLevelData.barList[i].col1 - m_MGame.DM.curLevelData.barList[i].col2);
                        if (absSub != 1)
                        {
                            Debug.LogError("不是横向相邻的格子，略过");
                            continue;
                        }

                        // One bar object is shared by both squares' GenBarrierInfo. Each info is
                        // marked with the side of its own square that faces the other square.
                        obj = GameObject.Instantiate<GameObject>(BarPrefab);
                        obj.transform.SetParent(BarsRoot);
                        info1 = new GenBarrierInfo();
                        info1.BarObj = obj;

                        info2 = new GenBarrierInfo();
                        info2.BarObj = obj;
                        // Example: col1 = 4 and col2 = 3 puts sq1 to the right of sq2, so sq1's
                        // barrier is on its LEFT side and sq2's is on its RIGHT side.
                        if (m_MGame.DM.curLevelData.barList[i].col1 > m_MGame.DM.curLevelData.barList[i].col2)
                        {
                            info1.Direction = (int)Direction.LEFT;
                            info2.Direction = (int)Direction.RIGHT;
                        }
                        else
                        {
                            info1.Direction = (int)Direction.RIGHT;
                            info2.Direction = (int)Direction.LEFT;
                        }
                        sq1.AddBarriers(info1);
                        sq2.AddBarriers(info2);

                    }
                    else
                    {
                        Debug.Log("数据配置错误，要求是横向相邻的格子，略过");
                        continue;
                    }
                }
                else if (m_MGame.DM.curLevelData.barList[i].col1 == m_MGame.DM.curLevelData.barList[i].col2)//判断是否竖行
                {
                    if (m_MGame.DM.curLevelData.barList[i].row1 != m_MGame.DM.curLevelData.barList[i].row2)
                    {
                        int absSub = Mathf.Abs(m_MGame.DM.curLevelData.barList[i].row1 - m_MGame.DM.curLevelData.barList[i].row2);
                        if (absSub != 1)
                        {
                            Debug.LogError("不是纵向相邻的格子，略过");
                            continue;
                        }

                        obj = GameObject.Instantiate<GameObject>(BarPrefab);
                        obj.transform.SetParent(BarsRoot);
                        info1 = new GenBarrierInfo();
                        info1.BarObj = obj;

                        info2 = new GenBarrierInfo();
                        info2.BarObj = obj;
                        // Rows grow downward, so row1 = 3 and row2 = 2 puts sq1 below sq2. sq1
                        // then gets UP and sq2 gets DOWN.
                        if (m_MGame.DM.curLevelData.barList[i].row1 > m_MGame.DM.curLevelData.barList[i].row2)
                        {
                            info1.Direction = (int)Direction.UP;
                            info2.Direction = (int)Direction.DOWN;
                        }
                        else
                        {
                            info1.Direction = (int)Direction.DOWN;
                            info2.Direction = (int)Direction.UP;
                        }
                        sq1.AddBarriers(info1);
                        sq2.AddBarriers(info2);
                    }
                    else
                    {
                        Debug.Log("数据配置错误，要求是纵向相邻的格子，略过");
                        continue;
                    }
                }
                else
                {
                    Debug.Log("数据配置错误，略过");
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// 通过行列取格子
    /// </summary>
    public Square GetSquare(int row, int col)
    {
        Square square = null;
        // Indices are 0-based and bounded by the level's row and col counts; with 9 columns, col 9
        // returns null. Null also comes back when squareArr is unset or the cell holds no square.
        if (row < 0 || row >= m_MGame.DM.curLevelData.row || col < 0 || col >= m_MGame.DM.curLevelData.col)
        {
            return null;
        }
        if (squareArr != null)
        {
            square = squareArr[row, col];
        }
        return square;
    }

    /// <summary>
    /// 取一个格子上面的格子
    /// </summary>
    public Square GetUpNeighbor(Square square)
    {
        // Null input logs and returns null. An edge square gets null from GetSquare, so every
        // getter below can return null for a valid square.
        if (square == null)
        {
            Debug.LogError("输入的格子为空");
            return null;
        }
        return GetSquare(square.Row - 1, square.Col);
    }

    /// <summary>
    /// 取一个格子下面的格子
    /// </summary>
    public Square GetDownNeighbor(Square square)
    {
        // Row + 1 is the square below, because row numbers grow downward.
        if (square == null)
        {
            Debug.LogError("输入的格子为空");
            return null;
        }
        return GetSquare(square.Row + 1, square.Col);
    }

    /// <summary>
    /// 取一个格子左面的格子
    /// </summary>
    public Square GetLeftNeighbor(Square square)
    {
        if (square == null)
        {
            Debug.LogError("输入的格子为空");
            return null;
        }
        return GetSquare(square.Row, square.Col - 1);
    }

    /// <summary>
    /// 取一个格子右面的格子
    /// </summary>
    public Square GetRightNeighbor(Square square)
    {
        if (square == null)
        {
            Debug.LogError("输入的格子为空");
            return null;
        }
        return GetSquare(square.Row, square.Col + 1);
    }

    /// <summary>
    /// 取一个格子左上方的格子
    /// </summary>
    public Square GetLeftUpNeighbor(Square square)
    {
        // The diagonal getters combine a row offset and a column offset. AddBorder uses them to
        // pick corner pieces.
        if (square == null)
        {
            Debug.LogError("输入的格子为空");
            return null;
        }
        return GetSquare(square.Row - 1, square.Col - 1);
    }

    /// <summary>
    /// 取一个格子左下方的格子
    /// </summary>
    public Square GetLeftDownNeighbor(Square square)
    {
        if (square == null)
        {
            Debug.LogError("输入的格子为空");
            return null;
        }
        return GetSquare(square.Row + 1, square.Col - 1);
    }

    /// <summary>
    /// 取一个格子右上方的格子
    /// </summary>
    public Square GetRightUpNeighbor(Square square)
    {
        if (square == null)
        {
            Debug.LogError("输入的格子为空");
            return null;
        }
        return GetSquare(square.Row - 1, square.Col + 1);
    }

    /// <summary>
    /// 取一个格子右下方的格子
    /// </summary>
    public Square GetRightDownNeighbor(Square square)
    {
        if (square == null)
        {
            Debug.LogError("输入的格子为空");
            return null;
        }
        return GetSquare(square.Row + 1, square.Col + 1);
    }

    /// <summary>
    /// 判断两个格子是否相邻
    /// </summary>
    public bool IsNeighbor(Square square1, Square square2)
    {
        if (square1 == null || square2 == null)
        {
            Debug.LogError("格子参数不能为空！");
        }
        // Only the four orthogonal neighbours count. A diagonal square, or the square itself,
        // gives false.
        if (GetUpNeighbor(square1) == square2 || GetDownNeighbor(square1) == square2 ||
            GetLeftNeighbor(square1) == square2 || GetRightNeighbor(square1) == square2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 取指定方格的所有邻居格子
    /// </summary>
    public List<Square> GetNeighbors(Square curSquare)
    {
        // Neighbours are added in the order up, down, left, right, leaving out off-board cells and
        // holes, so a corner square yields at most two. Null input is logged without returning
        // early; each getter then returns null and the list comes back empty.
        List<Square> squares = new List<Square>();
        if (curSquare == null)
        {
            Debug.LogError("输入为空");
        }
        Square up = GetUpNeighbor(curSquare);
        Square down = GetDownNeighbor(curSquare);
        Square left = GetLeftNeighbor(curSquare);
        Square right = GetRightNeighbor(curSquare);
        if (up != null)
        {
            squares.Add(up);
        }
        if (down != null)
        {
            squares.Add(down);
        }
        if (left != null)
        {
            squares.Add(left);
        }
        if (right != null)
        {
            squares.Add(right);
        }
        return squares;
    }

    /// <summary>
    /// 根据方格行列取对应棋盘上所有的方格
    /// </summary>
    private List<Square> GetSquaresForRowTool(Square targetSquare)
    {
        // Returns the whole row of the target, target included, from left to right. Null input
        // gives null.
        if (targetSquare == null)
        {
            return null;
        }
        return GetRowSquares(targetSquare.Row);
    }

    /// <summary>
    /// 根据方格行列取对应棋盘上所有的方格
    /// </summary>
    private Queue<List<Square>> GetSquaresForRowTool2(Square targetSquare)
    {
        if (targetSquare == null)
        {
            return null;
        }
        Queue<List<Square>> queue = new Queue<List<Square>>();
        // Col * 2 < column count means the target is left of centre. The loop therefore walks
        // right to the far edge so that every distance is covered, pairing column i with its
        // mirror Col * 2 - i. Mirrors that fall off the left edge leave single-square lists.
        // Example with 7 columns and target col 1: i runs 2..6 and the mirrors are 0, -1..-4, so
        // the queue holds [col2, col0], [col3], [col4], [col5], [col6]. The target itself is never
        // included.
        if (targetSquare.Col * 2 < m_MGame.DM.curLevelData.col)
        {
            for (int i = targetSquare.Col + 1; i < m_MGame.DM.curLevelData.col;i++)
            {
                Square sq1 = GetSquare(targetSquare.Row, i);
                Square sq2 = GetSquare(targetSquare.Row, targetSquare.Col * 2 - i);
                List<Square> list = new List<Square>();
                if (sq1 != null)
                {
                    list.Add(sq1);
                }
                if(sq2 != null)
                {
                    list.Add(sq2);
                }
                queue.Enqueue(list);
            }
        }
        else
        {
            // Here the target is on or right of centre, so the loop walks left to col 0 and the
            // mirrors run right. Example with 7 columns and target col 5: i runs 4..0 and the
            // mirrors are 6..10, giving [col4, col6], [col3], [col2], [col1], [col0]. A list is
            // still enqueued when both of its cells are holes, so it can be empty.
            for (int i = targetSquare.Col - 1; i >= 0; i--)
            {
                Square sq1 = GetSquare(targetSquare.Row, i);
                Square sq2 = GetSquare(targetSquare.Row, targetSquare.Col * 2 - i);
                List<Square> list = new List<Square>();
                if (sq1 != null)
                {
                    list.Add(sq1);
                }
                if (sq2 != null)
                {
                    list.Add(sq2);
                }
                queue.Enqueue(list);
            }
        }
        return queue;
    }

    /// <summary>
    /// 根据方格行列取对应棋盘上所有的方格
    /// </summary>
    private List<Square> GetSquaresForColTool(Square targetSquare)
    {
        if (targetSquare == null)
        {
            return null;
        }
        // Returns the whole column of the target, target included, from top to bottom.
        return GetColSquares(targetSquare.Col);
    }

    /// <summary>
    /// 根据方格行列取对应棋盘上所有的方格
    /// </summary>
    private Queue<List<Square>> GetSquaresForColTool2(Square targetSquare)
    {
        if (targetSquare == null)
        {
            return null;
        }
        Queue<List<Square>> queue = new Queue<List<Square>>();
        // Same outward pairing as the row version, applied down the target's column with the
        // mirror row Row * 2 - i.
        if (targetSquare.Row * 2 < m_MGame.DM.curLevelData.row)
        {
            for (int i = targetSquare.Row + 1; i < m_MGame.DM.curLevelData.row; i++)
            {
                Square sq1 = GetSquare(i, targetSquare.Col);
                Square sq2 = GetSquare(targetSquare.Row * 2 - i, targetSquare.Col);
                List<Square> list = new List<Square>();
                if (sq1 != null)
                {
                    list.Add(sq1);
                }
                if (sq2 != null)
                {
                    list.Add(sq2);
                }
                queue.Enqueue(list);
            }
        }
        else
        {
            for (int i = targetSquare.Row - 1; i >= 0; i--)
            {
                Square sq1 = GetSquare(i, targetSquare.Col);
                Square sq2 = GetSquare(targetSquare.Row * 2 - i, targetSquare.Col);
                List<Square> list = new List<Square>();
                if (sq1 != null)
                {
                    list.Add(sq1);
                }
                if (sq2 != null)
                {
                    list.Add(sq2);
                }
                queue.Enqueue(list);
            }
        }
        return queue;
    }

    /// <summary>
    /// 取某一列的格子
    /// </summary>
    private List<Square> GetColSquares(int col)
    {
        // Runs top to bottom and skips holes. An out-of-range column gives an empty list because
        // GetSquare returns null for every row; GetSquaresForThreeCrossTool depends on this at
        // board edges.
        List<Square> squares = new List<Square>();
        for (int i = 0; i < m_MGame.DM.curLevelData.row; i++)
        {
            Square square = GetSquare(i, col);
            if (square != null)
            {
                squares.Add(square);
            }
        }
        return squares;
    }

    /// <summary>
    /// 取某一行的格子
    /// </summary>
    private List<Square> GetRowSquares(int row)
    {
        // Runs left to right with the same hole skipping, and gives an empty list for an
        // out-of-range row.
        List<Square> squares = new List<Square>();
        for (int i = 0; i < m_MGame.DM.curLevelData.col; i++)
        {
            Square square = GetSquare(row, i);
            if (square != null)
            {
                squares.Add(square);
            }
        }
        return squares;
    }

    /// <summary>
    /// 取特定颜色的所有方格
    /// </summary>
    public List<Square> GetSquaresByColor(int color)
    {
        List<Square> squares = new List<Square>();
        List<Square> allSquares = GetAllSquares();
        foreach (var square in allSquares)
        {
            if(!square.IsHaveItem((int)LayerCategory.Middle))
            {
                continue;
            }
            // Only middle items that are plain pieces and whose Color matches are collected.
            // Squares without a middle item are skipped before the dictionary is indexed.
            if (square.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece && square.ItemsDic[(int)LayerCategory.Middle].Color == color)
            {
                squares.Add(square);
            }
        }
        return squares;
    }

    /// <summary>
    /// 取周围波及的方格
    /// type表示波及的范围为：1,3x3的方格（扣掉自己）；2,5x5的方格（扣掉自己）；3,7x7的方格（扣掉自己）
    /// </summary>
    private List<Square> GetWavedSquares(Square referenceSquare, int type)
    {
        // type is the half-width of the scanned block. For example, type 2 scans rows Row-2..Row+2
        // by columns Col-2..Col+2, up to 24 squares. Edges and holes give fewer: a corner square
        // with type 1 yields at most 3. type 0 returns an empty list.
        List<Square> squares = new List<Square>();
        for (int i = referenceSquare.Row - type; i <= referenceSquare.Row + type; i++)
        {
            for (int j = referenceSquare.Col - type; j <= referenceSquare.Col + type; j++)
            {
                Square square = GetSquare(i, j);
                if (square != null && square != referenceSquare)
                {
                    squares.Add(square);
                }
            }
        }
        return squares;
    }

    /// <summary>
    /// Pushes the items on every other square away from targetSquare, after a short timer, with a
    /// push that weakens toward the radius.
    /// </summary>
    public void Explode2(Square targetSquare, float radius, float force)
    {
        if (targetSquare == null)
        {
            return;
        }
        // The work runs in a 0.05 s timer callback, so squares, items and positions are read at
        // that later moment, not at call time.
        m_MGame.TimeSystem.CreateTimer(0.05f, delegate ()
        {
            if(WaveEffect != null)
            {
                WaveEffect.SetWaterWaveEffect(targetSquare.transform.position);
            }
            Vector3 center = targetSquare.transform.position;
            Vector3 dir;
            List<Square> allSquares = GetAllSquares();
            // The target's own items are skipped. An item within radius gets Impuls += offset *
            // force * ((radius - d) / radius)^2, added to any impulse it already has. Example:
            // radius 2, force 1, item 1 unit away gives offset length 1 times 0.25, a push of
            // 0.25; an item exactly 2 away gets 0.
            for (int i = 0; i < allSquares.Count;i++)
            {
                if(allSquares[i] == targetSquare)
                {
                    continue;
                }
                if (allSquares[i].IsHaveItem((int)LayerCategory.Bottom))
                {
                    Item item = allSquares[i].ItemsDic[(int)LayerCategory.Bottom];
                    // A bottom item outside the radius is not pushed; this square's middle item is
                    // still checked below.
                    if ((item.transform.position - center).magnitude <= radius)
                    {
                        dir = (item.transform.position - center) * force;
                        dir = dir * Mathf.Pow((radius - (item.transform.position - center).magnitude) / radius, 2f);
                        item.IsTweening = true;
                        item.Impuls += dir;
                    }
                }
                if (allSquares[i].IsHaveItem((int)LayerCategory.Middle))
                {
                    Item item = allSquares[i].ItemsDic[(int)LayerCategory.Middle];
                    if ((item.transform.position - center).magnitude > radius)
                    {
                        // This continue ends only the current square, because the middle item is
                        // the last thing checked for it.
                        continue;
                    }
                    dir = (item.transform.position - center) * force;
                    dir = dir * Mathf.Pow((radius - (item.transform.position - center).magnitude) / radius, 2f);
                    item.IsTweening = true;
                    item.Impuls += dir;
                }
            }
        }, false, null, null);
    }

    /// <summary>
    /// This runs straight away from a world point, so the square at the centre is included and gets
    /// a push of zero. As in Explode2, the bottom and the middle item of a square are each pushed when
    /// they are within the radius.
    /// </summary>
    public void Explode(Vector3 center, float radius, float force)
    {
        Vector3 dir;
        // Same falloff as Explode2. Example: radius 3, force 2, an item 1.5 away gets 1.5 * 2 *
        // 0.5^2, a push of length 0.75.
        List<Square> allSquares = GetAllSquares();
        for (int i = 0; i < allSquares.Count; i++)
        {
            if (allSquares[i].IsHaveItem((int)LayerCategory.Bottom))
            {
                Item item = allSquares[i].ItemsDic[(int)LayerCategory.Bottom];
                if ((item.transform.position - center).magnitude <= radius)
                {
                    dir = (item.transform.position - center) * force;
                    dir = dir * Mathf.Pow((radius - (item.transform.position - center).magnitude) / radius, 2f);
                    item.IsTweening = true;
                    item.Impuls += dir;
                }
            }
            if (allSquares[i].IsHaveItem((int)LayerCategory.Middle))
            {
                Item item = allSquares[i].ItemsDic[(int)LayerCategory.Middle];
                if ((item.transform.position - center).magnitude > radius)
                {
                    continue;
                }
                dir = (item.transform.position - center) * force;
                dir = dir * Mathf.Pow((radius - (item.transform.position - center).magnitude) / radius, 2f);
                item.IsTweening = true;
                item.Impuls += dir;
            }
        }
    }

    /// <summary>
    /// Gives a brief punch to the bottom and middle items of each square in squareList, directed
    /// away from refSquare and starting after delay seconds.
    /// </summary>
    private void MakeShockWave(Square refSquare, List<Square> squareList, float delay = 0f, float power = 0.25f, int vibrate = 3)
    {
        if(refSquare == null || squareList == null || squareList.Count == 0)
        {
            return;
        }
        float delaytime = -1f;
        float duration = 0.35f;
        // Tweening a throwaway float from -1 to 0 over delay seconds serves only as a timer; the
        // punches run in its OnComplete.
        DOTween.To(() => delaytime, x => delaytime = x, 0f, delay).OnComplete(delegate () {
            Vector3 center = refSquare.transform.position;
            for(int i = 0;i < squareList.Count;i++)
            {
                Square sq = squareList[i];
                Vector3 squarePos = sq.transform.position;
                Vector3 punch = squarePos - center;
                punch = punch.normalized;
                // Pow(x, 1) is just x, so powerFactor = power / (distance / 2). With the default
                // power 0.25, a square 1 unit away gets a punch of 0.5 and one 2 units away gets
                // 0.25, so nearer squares shake harder along the normalized outward direction.
                float powerFactor = power / Mathf.Pow(Vector3.Distance(center, squarePos) / 2f, 1f);
                punch = punch * powerFactor;
                // Items already falling or tweening are left alone, so the punch does not run on
                // top of other motion. IsTweening stays true for the 0.35 s punch and is cleared
                // when it completes.
                if(sq.IsHaveItem((int)LayerCategory.Bottom) && !sq.ItemsDic[(int)LayerCategory.Bottom].IsFalling && !sq.ItemsDic[(int)LayerCategory.Bottom].IsTweening)
                {
                    Item item = sq.ItemsDic[(int)LayerCategory.Bottom];
                    item.IsTweening = true;
                    // The local position captured before the punch is restored on completion, so
                    // the item ends exactly where it started. The null check skips an item that is
                    // gone by then.
                    Vector3 originalP = item.transform.localPosition;
                    item.transform.DOPunchPosition(punch, duration, vibrate).OnComplete(delegate ()
                    {
                        if(item != null)
                        {
                            item.IsTweening = false;
                            item.transform.localPosition = originalP;
                        }
                    });
                }
                if (sq.IsHaveItem((int)LayerCategory.Middle) && !sq.ItemsDic[(int)LayerCategory.Middle].IsFalling && !sq.ItemsDic[(int)LayerCategory.Middle].IsTweening)
                {
                    Item item = sq.ItemsDic[(int)LayerCategory.Middle];
                    item.IsTweening = true;
                    Vector3 originalP = item.transform.localPosition;
                    item.transform.DOPunchPosition(punch, duration, vibrate).OnComplete(delegate ()
                    {
                        if (item != null)
                        {
                            item.IsTweening = false;
                            item.transform.localPosition = originalP;
                        }
                    });
                }
            }
        });
    }

    /// <summary>
    /// 获取玩家点击的方格所在及相邻的三行三列的方格
    /// </summary>
    private List<Square> GetSquaresForThreeCrossTool(Square targetSquare)
    {
        // Collects the three columns and three rows through the target, for the square's column,
        // row and the ones on each side. Null input gives null.
        if (targetSquare == null)
        {
            return null;
        }
        List<Square> squares = new List<Square>();
        List<Square> colSquares = GetColSquares(targetSquare.Col);
        List<Square> leftColSquares = GetColSquares(targetSquare.Col - 1);
        List<Square> rightColSquares = GetColSquares(targetSquare.Col + 1);
        List<Square> rowSquares = GetRowSquares(targetSquare.Row);
        List<Square> upRowSquares = GetRowSquares(targetSquare.Row - 1);
        List<Square> downRowSquares = GetRowSquares(targetSquare.Row + 1);

        // The three columns are disjoint, so they are added whole. The rows overlap them in the
        // 3x3 block around the target, hence the Contains checks. Example on a 9x9 board with no
        // holes: an interior target gives 27 column squares plus 6 new squares from each row, 45
        // in all. A target in col 0 has an empty col -1 list and gives 18 plus 21, 39 in all.
        squares.AddRange(colSquares);
        squares.AddRange(leftColSquares);
        squares.AddRange(rightColSquares);
        foreach (var square in rowSquares)
        {
            if (squares.Contains(square))
            {
                continue;
            }
            squares.Add(square);
        }
        foreach (var square in upRowSquares)
        {
            if (squares.Contains(square))
            {
                continue;
            }
            squares.Add(square);
        }
        foreach (var square in downRowSquares)
        {
            if (squares.Contains(square))
            {
                continue;
            }
            squares.Add(square);
        }
        return squares;
    }
}
