/*
 * Holds one level's settings as public fields with defaults, plus empty subclasses of BaseData and
 * SquareData that give the level's lists distinct element types. Grid layers are string arrays
 * indexed [row, col], and the scan methods treat "0" as an empty cell. CheckIceLayer and
 * GetIceBearTargetCount count non-"0" cells. CheckPieLayer and CheckIceBearLayer map each non-"0"
 * cell to a new Pie or Bear and the board squares it covers, fetched through
 * MatchGameSubSystemMgr.Instance.LevelSystem, so the board must be built before these two run.
 */
using System.Collections.Generic;
using UnityEngine;

//数据类(用于Json整体序列化)
public class GateWay : BaseData
{ }
public class Bar : BaseData
{ }
public class RefPosSquare : SquareData
{ }
public class Exit : SquareData
{ }

/// <summary>
/// Groups an ordered list of RoadPoint; instances are stored in RoadDic under an int key.
/// </summary>
public class Road
{
    public List<RoadPoint> roadPointList = new List<RoadPoint>();
}

public class Enter : SquareData
{ }


public class LevelData
{
    /// <summary>
    /// row and col bound every layer scan below, so each layer array used by a scan must have at
    /// least row by col cells or indexing throws.
    /// </summary>
    public int row = 9;
    public int col = 9;
    public int color = 6;
    public int hard;
    public int moves;
    public int timer;
    public int hamerUseLimit;
    public int bombUseLimit;
    public int ballUseLimit;
    public int turntablePrizeID;
    public int evaluateStart;
    public Dictionary<int, int> butterflyWeightDic = new Dictionary<int, int>();
    //字段
    public int addMovesProb;
    public int addTimeProb;
    public int rowToolProb;
    public int colToolProb;
    public int bombToolProb;
    public int ballToolProb;
    public Dictionary<int, int> colorProbDic = new Dictionary<int, int>();
    public Dictionary<int, int> randColorProbDic = new Dictionary<int, int>();
    public Dictionary<int, int> butterflyProbDic = new Dictionary<int, int>();
    public Dictionary<int, int> movesTimerProbDic = new Dictionary<int, int>();
    public Dictionary<int, int> moveStoneProbDic = new Dictionary<int, int>();
    public Dictionary<int, int> fruitsProbDic = new Dictionary<int, int>();
    public int[] fruitIDArr = new int[2] { 18, 19 };
    /// <summary>
    /// Default score goal used when nothing else sets it.
    /// </summary>
    public int scoreTarget = 200;
    public List<Target> targetList = new List<Target>();
    public Dictionary<int, int> colorTargetDic = new Dictionary<int, int>();
    public Dictionary<int, int> butterflyTargetDic = new Dictionary<int, int>();
    public Dictionary<int, int> fruitTargetDic = new Dictionary<int, int>();
    public Dictionary<int, int> starsTargetDic = new Dictionary<int, int>();
    public int stoneTarget;     //不能消除障碍物的目标数量统计
    public int moveStoneTarget;
    public int commonStoneTarget;
    public int strongStoneTarget;
    public int lockTarget;
    public int oilTarget;
    public int virusTarget;
    public int iceTarget;      //冰块(冰箱冰块目标)
    public int iceBearTarget;

    //字段
    public List<Enter> enterList = new List<Enter>();
    public List<GateWay> gateWayList = new List<GateWay>();
    public List<Exit> exitList = new List<Exit>();
    public List<RoadPoint> oldRoadList = new List<RoadPoint>();
    public Dictionary<int, Road> RoadDic = new Dictionary<int, Road>();
    public List<Bar> barList = new List<Bar>();
    /// <summary>
    /// Each layer holds string codes per cell; the methods below only interpret iceLayerArr,
    /// pieLayerArr and iceBearLayerArr.
    /// </summary>
    public string[,] map;
    public string[,] iceLayerArr;
    public string[,] iceBearLayerArr;
    public string[,] symbolLayerArr;
    public string[,] toolLayerArr;
    public string[,] pieLayerArr;
    public string[,] lockLayerArr;
    public string[,] oilLayerArr;
    public int guideEnable;
    public int guideText;
    public string guideImg;
    public RefPosSquare guideRefPosSquare;
    public int guideSknapTool;
    public string[,] guideSquareMap;

    #region 方法
    //检查冰箱冰块冰层数量(判断条件用)
    public int CheckIceLayer()
    {
        // Counts every non-"0" cell of iceLayerArr; for example a 9 by 9 grid with three cells
        // marked "1" returns 3. Unlike GetIceBearTargetCount there is no null check, so
        // iceLayerArr and each of its cells must be set.
        int iceLayerCount = 0;
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < col; j++)
            {
                if (!iceLayerArr[i, j].Equals("0"))
                {
                    iceLayerCount++;
                }
            }
        }
        return iceLayerCount;
    }

    //检查披萨的占用情况(创建小图标用)
    public Dictionary<Pie, List<Square>> CheckPieLayer()
    {
        // Every non-"0" cell adds an entry, not only "p" cells; for other codes the helper returns
        // an empty list and a Pie with no fields set.
        Dictionary<Pie, List<Square>> pieDic = new Dictionary<Pie, List<Square>>();
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < col; j++)
            {
                if (!pieLayerArr[i, j].Equals("0"))
                {
                    Pie pie;
                    List<Square> squareList = GetPieOccupySquares(i, j, out pie);
                    pieDic.Add(pie, squareList);
                }
            }
        }
        return pieDic;
    }
    private List<Square> GetPieOccupySquares(int row, int col, out Pie pie)
    {
        // For "p" the pie covers the 2 by 2 block starting at (row, col) and extending to higher
        // row and column indices.
        List<Square> squareList = new List<Square>();
        pie = new Pie();
        if (pieLayerArr[row, col].Equals("p"))
        {
            for (int i = row; i < row + 2; i++)
            {
                for (int j = col; j < col + 2; j++)
                {
                    Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(i, j);
                    // Cells off the board come back null and are skipped, so a pie at the grid
                    // edge covers fewer than four squares.
                    if (square != null)
                    {
                        squareList.Add(square);
                    }
                }
            }
            pie.isEliminated = false;
            // The anchor square is read without a null check, so a "p" cell must lie on an
            // existing square; the icon sits 0.3675 left of and below that square's right-side
            // position.
            Vector3 rightSidePos = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row, col).GetRightSidePos();
            pie.Pos = new Vector3(rightSidePos.x - 0.3675f, rightSidePos.y - 0.3675f, rightSidePos.z);
        }
        return squareList;
    }

    //检查冰熊占用情况(创建小图标用)
    public Dictionary<Bear, List<Square>> CheckIceBearLayer()
    {
        // Same pattern as CheckPieLayer: each non-"0" cell yields one new Bear key and the squares
        // it covers.
        Dictionary<Bear, List<Square>> bearDic = new Dictionary<Bear, List<Square>>();
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < col; j++)
            {
                if (!iceBearLayerArr[i, j].Equals("0"))
                {
                    Bear bear;
                    List<Square> squareList = GetBearOccupySquares(i, j, out bear);
                    bearDic.Add(bear, squareList);
                }
            }
        }
        return bearDic;
    }
    public int GetIceBearTargetCount()
    {
        // Returns 0 when no bear layer was loaded, so levels without bears need no array.
        if (iceBearLayerArr==null)
        {
            return 0;
        }
        int count = 0;
        for (int i = 0; i < row; i++)
        {
            for (int j = 0; j < col; j++)
            {
                // Counts marked cells, so the result equals the number of bears only if the layer
                // marks one cell per bear.
                if (!iceBearLayerArr[i, j].Equals("0"))
                {
                    count++;
                }
            }
        }
        return count;
    }
    private List<Square> GetBearOccupySquares(int row, int col, out Bear bear)
    {
        List<Square> squareList = new List<Square>();
        bear = new Bear();
        // Codes A to D are horizontal shapes rotated 90 degrees and H to K vertical ones with no
        // rotation; within each group the size and scale grow together (0.125, 0.25, 0.41, 0.55).
        // Any other code leaves the list empty and the Bear unset.
        switch (iceBearLayerArr[row, col])
        {
            case "A":
                // A covers two cells along row, from col to col+1.
                for (int i = col; i < col + 2; i++)
                {
                    Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row, i);
                    if (square != null)
                    {
                        squareList.Add(square);
                    }
                }
                bear.EulerAngle = new Vector3(0, 0, 90);
                bear.Scale = Vector3.one * 0.125f;
                Vector3 RSP = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row, col).GetRightSidePos();
                // The icon x is 0.3675 left of the anchor's right side; y and z stay at the
                // anchor's.
                bear.Pos = new Vector3(RSP.x - 0.3675f, RSP.y, RSP.z);
                break;
            case "B":
                // B covers 2 rows by 4 columns.
                for (int i = row; i < row + 2; i++)
                {
                    for (int j = col; j < col + 4; j++)
                    {
                        Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(i, j);
                        if (square != null)
                        {
                            squareList.Add(square);
                        }
                    }
                }
                bear.EulerAngle = new Vector3(0, 0, 90);
                bear.Scale = Vector3.one * 0.25f;
                Vector3 RSPB = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row, col + 1).GetRightSidePos();
                Vector3 pRSPB = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row + 1, col + 1).GetRightSidePos();//平均值
                // y averages rows row and row+1, placing the icon midway between the block's two
                // rows; x comes from column col+1.
                bear.Pos = new Vector3(RSPB.x - 0.3675f, (RSPB.y + pRSPB.y) / 2, RSPB.z);
                break;
            case "C":
                // C covers 3 rows by 6 columns; the icon anchors on the middle row row+1 at column
                // col+2.
                for (int i = row; i < row + 3; i++)
                {
                    for (int j = col; j < col + 6; j++)
                    {
                        Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(i, j);
                        if (square != null)
                        {
                            squareList.Add(square);
                        }
                    }
                }
                bear.EulerAngle = new Vector3(0, 0, 90);
                bear.Scale = Vector3.one * 0.41f;
                Vector3 RSPC = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row + 1, col + 2).GetRightSidePos();
                bear.Pos = new Vector3(RSPC.x - 0.3675f, RSPC.y, RSPC.z);
                break;
            case "D":
                // D covers 4 rows by 8 columns.
                for (int i = row; i < row + 4; i++)
                {
                    for (int j = col; j < col + 8; j++)
                    {
                        Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(i, j);
                        if (square != null)
                        {
                            squareList.Add(square);
                        }
                    }
                }
                bear.EulerAngle = new Vector3(0, 0, 90);
                bear.Scale = Vector3.one * 0.55f;
                Vector3 RSPD = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row + 1, col + 3).GetRightSidePos();
                Vector3 pRSPD = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row + 2, col + 3).GetRightSidePos();//平均值
                // Averaging the y of rows row+1 and row+2 centers the icon between the block's two
                // middle rows.
                bear.Pos = new Vector3(RSPD.x - 0.3675f, (RSPD.y + pRSPD.y) / 2, RSPD.z);
                break;
            case "H":
                // H covers two cells down column col.
                for (int i = row; i < row + 2; i++)
                {
                    Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(i, col);
                    if (square != null)
                    {
                        squareList.Add(square);
                    }
                }
                bear.EulerAngle = new Vector3(0, 0, 0);
                bear.Scale = Vector3.one * 0.125f;
                Vector3 DSP = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row, col).GetDownSidePos();
                // Vertical shapes place the icon from the square's down-side position, raised by
                // 0.3675.
                bear.Pos = new Vector3(DSP.x, DSP.y + 0.3675f, DSP.z);
                break;
            case "I":
                for (int i = row; i < row + 4; i++)
                {
                    for (int j = col; j < col + 2; j++)
                    {
                        Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(i, j);
                        if (square != null)
                        {
                            squareList.Add(square);
                        }
                    }
                }
                bear.EulerAngle = new Vector3(0, 0, 0);
                bear.Scale = Vector3.one * 0.25f; ;
                Vector3 DSPI = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row + 1, col).GetDownSidePos();
                Vector3 pDSPI = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row + 1, col + 1).GetDownSidePos();
                // x averages columns col and col+1 at row+1, centering the icon across the two
                // columns.
                bear.Pos = new Vector3((DSPI.x + pDSPI.x) / 2, DSPI.y + 0.3675f, DSPI.z);
                break;
            case "J":
                // J covers 6 rows by 3 columns; the icon uses the square at row+2, middle column
                // col+1.
                for (int i = row; i < row + 6; i++)
                {
                    for (int j = col; j < col + 3; j++)
                    {
                        Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(i, j);
                        if (square != null)
                        {
                            squareList.Add(square);
                        }
                    }
                }
                bear.EulerAngle = new Vector3(0, 0, 0);
                bear.Scale = Vector3.one * 0.41f; ;
                Vector3 DSPJ = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row + 2, col + 1).GetDownSidePos();
                bear.Pos = new Vector3(DSPJ.x, DSPJ.y + 0.3675f, DSPJ.z);
                break;
            case "K":
                // K covers 8 rows by 4 columns.
                for (int i = row; i < row + 8; i++)
                {
                    for (int j = col; j < col + 4; j++)
                    {
                        Square square = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(i, j);
                        if (square != null)
                        {
                            squareList.Add(square);
                        }
                    }
                }
                bear.EulerAngle = new Vector3(0, 0, 0);
                bear.Scale = Vector3.one * 0.55f;
                Vector3 DSPK_1 = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row + 3, col + 1).GetDownSidePos();
                Vector3 DSPK_2 = MatchGameSubSystemMgr.Instance.LevelSystem.GetSquare(row + 3, col + 2).GetDownSidePos();
                // x averages columns col+1 and col+2, the two middle columns; y comes from row+3.
                bear.Pos = new Vector3((DSPK_1.x + DSPK_2.x) / 2, DSPK_1.y + 0.3675f, DSPK_1.z);
                break;
        }
        // Squares are added row by row, left to right, minus any off-board cells.
        return squareList;
    }
    #endregion
}
