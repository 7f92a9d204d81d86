/*
 * Builds and runs the match board for the current level. Init creates the level object, the empty
 * square grid, the pools and the cached prefabs. GenerateSquareAndItems then fills the grid from
 * the level data's layer maps and runs the setup steps for bears, pies, barriers, gateways, exits,
 * roads, borders and the mask. Initialize resets per-attempt counters and targets, and
 * PlayLevelParentTran slides the board in and then switches the state to Falling. While the level
 * runs, train roads shift item dictionaries square by square, pies are checked as their quarters
 * empty, and guide squares pulse on a self-renewing timer.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using DG.Tweening;
using Tool.Database;
// 关卡系统
public partial class LevelSystem : IGameSystem
{
    // ------------------------------------- 方法

    #region 角色是否能垂直方向的行走
    private bool CheckVerticalAccess(Square target)
    {
        // A null start square has no vertical path at all.
        if (target == null)
        {
            return false;
        }
        // Walks upward from the target square, following gateways in reverse, until it reaches a
        // spawn square or a square holding a fallable item (true), or hits a blocker or runs off
        // the board (false).
        var square = target;
        while (square != null)
        {
            // A non-fallable item, or a wall on the up or down side of any square on the way,
            // stops the column for good.
            if (square.IsHaveNotFallableItem() || !CanPassThrough(square, Direction.DOWN) || !CanPassThrough(square, Direction.UP))
            {
                return false;
            }
            // A spawn square or a fallable item above means something can still drop into the
            // target column.
            if (IsGenSquare(square) || square.IsHaveFallableItem())
            {
                return true;
            }
            // Only empty middle-layer squares are walked through; the spawn check here is already
            // known false from the step above.
            if (!square.IsHaveItem((int)LayerCategory.Middle) && !IsGenSquare(square))
            {
                // Gateway data uses 1-based rows and columns, so the 0-based square is shifted by
                // +1 here and the gateway's entry point by -1 below. A gateway ending at this
                // square sends the walk on to its entry square instead of the square above.
                var gateWay = this.GetGateWayTo(square.Row + 1, square.Col + 1);
                if (gateWay != null)
                {
                    square = GetSquare(gateWay.row1 - 1, gateWay.col1 - 1);
                    continue;
                }

                // Without a gateway the walk moves to the square directly above; a null neighbor
                // ends the loop and the method returns false.
                square = GetUpNeighbor(square);
                continue;
            }
        }
        return false;
    }
    #endregion

    #region 判断是否为生成格
    /// <summary>
    /// Only squares recorded in createrList while the board is generated count as spawn squares; a
    /// null square or an empty list gives false.
    /// </summary>
    public bool IsGenSquare(Square target)
    {
        if (target == null || this.createrList == null || this.createrList.Count == 0)
        {
            return false;
        }
        if (this.createrList.Contains(target))
        {
            return true;
        }
        return false;
    }
    #endregion

    #region 当有可掉落物品下落时
    /// <summary>
    /// Moves the middle-layer item of target onto fallTarget and records the step in the item's
    /// fall path. Clearing the source slot has to come last, because the lines before it still
    /// reach the item through target. Always returns true.
    /// </summary>
    private bool ProcessOnFall(Square target, Square fallTarget, FallInfo fallInfo)
    {
        // Marking the item busy before its animation runs keeps it flagged as moving until the
        // fall path is played.
        target.ItemsDic[(int)LayerCategory.Middle].IsBusy = true;
        target.ItemsDic[(int)LayerCategory.Middle].Square = fallTarget;
        fallTarget.ItemsDic[(int)LayerCategory.Middle] = target.ItemsDic[(int)LayerCategory.Middle];
        target.ItemsDic[(int)LayerCategory.Middle].FallPath.Add(fallInfo);
        target.ItemsDic[(int)LayerCategory.Middle] = null;
        return true;
    }
    #endregion

    #region 处理物品垂直上升
    /// <summary>
    /// Only appends the climb step to the middle item's path; the caller must make sure that item
    /// exists.
    /// </summary>
    private void ProcessAniItemOnClimb(Square target, ClimbPathInfo climbInfo)
    {
        target.ItemsDic[(int)LayerCategory.Middle].ClimbPath.Add(climbInfo);
    }
    #endregion

    #region 通过起始位置获取传送带
    /// <summary>
    /// Finds the gateway whose entry (row1, col1) matches; both values are 1-based. List.Find gives
    /// null when no gateway starts there.
    /// </summary>
    private GateWay GetGateWayFrom(int beginRow, int beginCol)
    {
        return m_MGame.DM.curLevelData.gateWayList.Find(t => t.row1 == beginRow && t.col1 == beginCol);
    }
    #endregion

    #region 通过目的位置获取传送带
    /// <summary>
    /// Finds the gateway whose exit (row2, col2) matches, with 1-based values, or null if none ends
    /// there.
    /// </summary>
    private GateWay GetGateWayTo(int endRow, int endCol)
    {
        return m_MGame.DM.curLevelData.gateWayList.Find(t => t.row2 == endRow && t.col2 == endCol);
    }
    #endregion

    #region 从新开始
    /// <summary>
    /// Restarting only re-runs Initialize; the squares and items built by GenerateSquareAndItems
    /// are left as they are.
    /// </summary>
    public void ResetIn()
    {
        Initialize();
    }
    #endregion

    #region 初始化本系统
    /// <summary>
    /// Resets state, score and counters, then rebuilds the remaining-count table from the level's
    /// target list.
    /// </summary>
    public override void Initialize()
    {
        GameState = GameState.Initialize;
        isContinuousTrigger = false;
        ToolAniIsPlaying = false;
        FirstEliminateHappened = false;
        CurTotalScore = 0;
        Hit = 0;
        ManualGenToolTimes = 0;
        // The dictionary is cleared and reused after the first call, so callers that keep a
        // reference to it still see the new counts.
        if (null == targetNumDic)
        {
            targetNumDic = new Dictionary<Target, int>();
        }
        else
        {
            targetNumDic.Clear();
        }
        // Each target starts at its configured itemCount. Dictionary.Add throws if the same Target
        // object appears twice in the list.
        for (int i = 0; i < m_MGame.DM.curLevelData.targetList.Count; i++)
        {
            targetNumDic.Add(m_MGame.DM.curLevelData.targetList[i], m_MGame.DM.curLevelData.targetList[i].itemCount);
        }
        // Moves win over the timer: a level with moves 20 and timer 60 only sets CurRemainMoves.
        // When both are 0, neither value is touched and the previous one stays.
        if (0 != m_MGame.DM.curLevelData.moves)
        {
            CurRemainMoves = m_MGame.DM.curLevelData.moves;
        }
        else if (0 != m_MGame.DM.curLevelData.timer)
        {
            CurRemainTime = m_MGame.DM.curLevelData.timer;
        }
    }
    #endregion

    #region PlayLevelParentTran
    /// <summary>
    /// Slides the level root to its centring offset over 0.5 s with an OutBack ease. After a
    /// further 0.25 s it shows the target prompt and switches to Falling, which lets the falling
    /// phase start only once the board is in place.
    /// </summary>
    public void PlayLevelParentTran()
    {
        Vector3 newPos = this.GetMapOffset();
        LevelObj.transform.DOLocalMove(newPos, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
        {
            m_MGame.TimeSystem.CreateTimer(0.25, () =>
            {
                m_MGame.TargetPromptPanelUI.Show();
                GameState = GameState.Falling;
            }, false);
        });
    }
    #endregion

    #region 初始化相关数据类
    /// <summary>
    /// Sets up scene references and containers for the current level. It must run before
    /// GenerateSquareAndItems, which writes into squareArr, createrList and the roots found here.
    /// </summary>
    private void Init()
    {
        // Needs a camera named "Main Camera" with a WaterWaveEffect component; GameObject.Find
        // returns null otherwise and GetComponent would then throw.
        this.WaveEffect = GameObject.Find("Main Camera").GetComponent<WaterWaveEffect>();
        this.LevelObj = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Level"));
        this.LevelObj.name = "Level";
        // The board starts at local x = -7; PlayLevelParentTran later tweens it to the offset from
        // GetMapOffset.
        this.LevelObj.transform.localPosition = new Vector3(-7, 0, 0);
        this.startPos = this.LevelObj.transform.Find("StartPos");
        this.SquaresRoot = this.LevelObj.transform.Find("SquaresRoot");
        this.ItemsRoot = this.LevelObj.transform.Find("ItemsRoot");
        this.LevelMaskTran = this.LevelObj.transform.Find("LevelMask");
        this.ItemMask = this.LevelMaskTran.GetComponent<SpriteMask>();
        this.BarsRoot = this.LevelObj.transform.Find("BarsRoot");
        this.GateWaysRoot = this.LevelObj.transform.Find("GateWaysRoot");
        this.ExitsRoot = this.LevelObj.transform.Find("ExitsRoot");
        this.BordersRoot = this.LevelObj.transform.Find("BordersRoot");
        this.SelectPrompt = this.LevelObj.transform.Find("SelectPrompt");
        this.SelectPrompt.localScale = Vector3.one * SCALE_FACTOR;
        // The grid is sized [row, col] from the level data; cells with no square stay null, which
        // CreateMaskTexture relies on.
        this.squareArr = new Square[m_MGame.DM.curLevelData.row, m_MGame.DM.curLevelData.col];
        this.createrList = new List<Square>();
        this.itemPoolDic = new Dictionary<int, List<Item>>();
        this.itemDataDic = new Dictionary<int, ItemData>();
        this.GlobalMatchMap = new Dictionary<int, Square>();

        // Prefabs are loaded only when the field is still null, so later calls reuse what was
        // loaded before.
        if (SquarePrefab == null)
        {
            SquarePrefab = Resources.Load<GameObject>("Prefabs/Square");
        }
        if (BarPrefab == null)
        {
            BarPrefab = Resources.Load<GameObject>("Prefabs/Bar");
        }
        if (GateWayPrefab == null)
        {
            GateWayPrefab = Resources.Load<GameObject>("Prefabs/GateWay");
        }
        if (this.TwoBallAniPrefab == null)
        {
            TwoBallAniPrefab = Resources.Load<GameObject>("Prefabs/TwoBallToolEffect");
        }
        if (ExitPrefab == null)
        {
            ExitPrefab = Resources.Load<GameObject>("Prefabs/Exit");
        }
        if (BorderPrefab == null)
        {
            BorderPrefab = Resources.Load<GameObject>("Prefabs/Border");
        }
        if (InterBorderPrefab == null)
        {
            InterBorderPrefab = Resources.Load<GameObject>("Prefabs/InterBorder");
        }
        if (BearPrefab == null)
        {
            BearPrefab = Resources.Load<GameObject>("Prefabs/Bear");
        }
        if (PanPrefab == null)
        {
            PanPrefab = Resources.Load<GameObject>("Prefabs/Pan");
        }
        if (this.HamerPrefab == null)
        {
            HamerPrefab = Resources.Load<GameObject>("Prefabs/hamertool_use");
        }
        // The six butterfly effects are loaded in index order 0 to 5, so list index i holds
        // ButterflyEffect i. The list is refilled only when it is missing or empty.
        if (ButterflyPrefabs == null || ButterflyPrefabs.Count == 0)
        {
            if (ButterflyPrefabs == null)
            {
                ButterflyPrefabs = new List<GameObject>();
            }

            var butterfly1 = Resources.Load<GameObject>("Prefabs/ButterflyEffect0");
            var butterfly2 = Resources.Load<GameObject>("Prefabs/ButterflyEffect1");
            var butterfly3 = Resources.Load<GameObject>("Prefabs/ButterflyEffect2");
            var butterfly4 = Resources.Load<GameObject>("Prefabs/ButterflyEffect3");
            var butterfly5 = Resources.Load<GameObject>("Prefabs/ButterflyEffect4");
            var butterfly6 = Resources.Load<GameObject>("Prefabs/ButterflyEffect5");
            ButterflyPrefabs.Add(butterfly1);
            ButterflyPrefabs.Add(butterfly2);
            ButterflyPrefabs.Add(butterfly3);
            ButterflyPrefabs.Add(butterfly4);
            ButterflyPrefabs.Add(butterfly5);
            ButterflyPrefabs.Add(butterfly6);
        }
    }
    #endregion

    #region 根据物品ID从配置表中获取物品配置内容
    /// <summary>
    /// Returns null for an id with no entry instead of throwing.
    /// </summary>
    public ItemData GetItemData(int id)
    {
        if (itemDataDic.ContainsKey(id))
        {
            return itemDataDic[id];
        }
        return null;
    }
    #endregion

    #region 生成Squares和游戏物品
    /// <summary>
    /// Builds one square per non-"0" map cell, then stacks that cell's layers in a fixed order:
    /// ice, then a tool or a symbol item, then lock, oil and the guide mark. Randomly coloured
    /// items are placed after the whole grid exists.
    /// </summary>
    private void GenerateSquareAndItems()
    {
        // The grid origin is moved left by half the board width and up by half its height, using a
        // 0.5 * 1.47 step. For 9 columns: x = 0.36 - 0.735 * 4.5 = -2.9475; for 9 rows: y = 0.5 +
        // 3.3075 = 3.8075.
        this.startPos.localPosition = new Vector3(0.36f, 0.5f, 0);
        Vector3 squareInstPos = this.startPos.localPosition;
        squareInstPos.x -= 0.5f * 1.47f * (m_MGame.DM.curLevelData.col / 2f);
        squareInstPos.y += 0.5f * 1.47f * (m_MGame.DM.curLevelData.row / 2f);
        List<Square> needGenSquareArr = new List<Square>();
        {
            for (int row = 0; row < m_MGame.DM.curLevelData.row; row++)
            {
                for (int col = 0; col < m_MGame.DM.curLevelData.col; col++)
                {
                    if (m_MGame.DM.curLevelData.map[row, col] != "0")
                    {
                        var newSquareObj = GameObject.Instantiate(this.SquarePrefab);
                        newSquareObj.transform.SetParent(this.SquaresRoot);
                        var componentSquare = newSquareObj.GetComponent<Square>();
                        componentSquare.Init(row, col, squareInstPos);
                        squareArr[row, col] = componentSquare;
                        // When the level lists entry points, only those 1-based cells spawn new
                        // items; otherwise every square in row 0 does.
                        if (m_MGame.DM.curLevelData.enterList != null && m_MGame.DM.curLevelData.enterList.Count != 0)
                        {
                            // 记录可生成物的squre
                            if (m_MGame.DM.curLevelData.enterList.Find(t => t.row == row + 1 && t.col == col + 1) != null)
                            {
                                createrList.Add(componentSquare);
                            }
                        }
                        else
                        {
                            // 记录可生成物的squre
                            if (row == 0 && squareArr[row, col] != null)
                            {
                                createrList.Add(squareArr[row, col]);
                            }
                        }
                        // 冰块层
                        if (m_MGame.DM.curLevelData.iceLayerArr != null && "0" != m_MGame.DM.curLevelData.iceLayerArr[row, col])
                        {
                            // Ice uses item ID 10 with HP 1 or 2. Any other non-"0" value still
                            // creates the ice but leaves HP at its default.
                            GenItemInfo iceData = new GenItemInfo();
                            iceData.square = componentSquare;
                            iceData.ID = 10;
                            if (m_MGame.DM.curLevelData.iceLayerArr[row, col] == "1")
                            {
                                iceData.HP = 1;
                            }
                            else if (m_MGame.DM.curLevelData.iceLayerArr[row, col] == "2")
                            {
                                iceData.HP = 2;
                            }
                            // 生成物品并赋于父对象
                            GenNewItemAtTargetSquare(iceData, true);
                        }
                        // 特殊可消除物生成层
                        GenItemInfo specialItemData = null;
                        // A tool on this cell replaces any symbol item, so the symbol layer is
                        // read only when GetGenerateToolInfo gives null.
                        if (m_MGame.DM.curLevelData.toolLayerArr != null)
                        {
                            specialItemData = GetGenerateToolInfo(m_MGame.DM.curLevelData.toolLayerArr[row, col]);
                        }
                        if (specialItemData != null)
                            specialItemData.square = componentSquare;
                        if (specialItemData != null)
                        {
                            // 生成物品并赋于父对象
                            GenNewItemAtTargetSquare(specialItemData, true);
                        }
                        else
                        {
                            // 消除物生成层
                            string symbol = "-1";
                            // Without a symbol layer the symbol defaults to "-1" before the
                            // random-item check.
                            if (m_MGame.DM.curLevelData.symbolLayerArr != null)
                            {
                                symbol = m_MGame.DM.curLevelData.symbolLayerArr[row, col];
                            }
                            // Random-colour cells are only collected here and filled after the
                            // loop, so every square exists when their colours are picked.
                            if (this.IsRanGenItem(symbol))
                            {
                                needGenSquareArr.Add(componentSquare);
                            }
                            else
                            {
                                GenItemInfo itemData = this.GetGenerateItemInfo(symbol);
                                if (itemData != null)
                                {
                                    itemData.square = componentSquare;
                                    // 生成物品并赋于父对象
                                    GenNewItemAtTargetSquare(itemData, true);
                                }
                            }
                        }
                        // 锁
                        if (m_MGame.DM.curLevelData.lockLayerArr != null && "0" != m_MGame.DM.curLevelData.lockLayerArr[row, col])
                        {
                            // Locks follow the ice pattern: "1" gives HP 1, "2" gives HP 2,
                            // anything else leaves HP at its default.
                            GenItemInfo lockInfo = new GenItemInfo();
                            lockInfo.square = componentSquare;
                            lockInfo.ID = ItemID.Lock;
                            if (m_MGame.DM.curLevelData.lockLayerArr[row, col] == "1")
                            {
                                lockInfo.HP = 1;
                            }
                            else if (m_MGame.DM.curLevelData.lockLayerArr[row, col] == "2")
                            {
                                lockInfo.HP = 2;
                            }
                            GenNewItemAtTargetSquare(lockInfo, true);
                        }
                        // 油漆层
                        if (m_MGame.DM.curLevelData.oilLayerArr != null && "0" != m_MGame.DM.curLevelData.oilLayerArr[row, col])
                        {
                            // Oil uses item ID 20 with the same HP rule as ice and lock.
                            GenItemInfo oilInfo = new GenItemInfo();
                            oilInfo.square = componentSquare;
                            oilInfo.ID = 20;
                            if (m_MGame.DM.curLevelData.oilLayerArr[row, col] == "1")
                            {
                                oilInfo.HP = 1;
                            }
                            else if (m_MGame.DM.curLevelData.oilLayerArr[row, col] == "2")
                            {
                                oilInfo.HP = 2;
                            }
                            GenNewItemAtTargetSquare(oilInfo, true);
                        }
                        // 教程标记层
                        if (m_MGame.DM.curLevelData.guideSquareMap != null)
                        {
                            // Guide marks are parsed with int.Parse, which throws FormatException
                            // for any non-numeric entry other than "0". The list is created on the
                            // first mark.
                            var mark = m_MGame.DM.curLevelData.guideSquareMap[row, col];
                            if (!mark.Equals("0"))
                            {
                                GuideSquare guideSquare = new GuideSquare();
                                guideSquare.mark = int.Parse(mark);
                                guideSquare.square = componentSquare;
                                if(null == guideSquareList){
                                    guideSquareList = new List<GuideSquare>();
                                }
                                guideSquareList.Add(guideSquare);
                            }
                        }
                    }
                }
            }
        }
        // remainNotRandColors is cleared before each random item, so the colour choice for one
        // square starts fresh and does not inherit state from the previous one.
        for (int i = 0; i < needGenSquareArr.Count; i++)
        {
            remainNotRandColors = null;
            var componentSquare = needGenSquareArr[i];
            var symbol = m_MGame.DM.curLevelData.symbolLayerArr[componentSquare.Row, componentSquare.Col];
            // 生成物品并赋于父对象
            GenRandColorItemAtTargetSquare(componentSquare, symbol);
        }
        // The setup steps run after every item is placed, because some of them act on existing
        // items (SetPies removes middle items, SetIceBears checks the Bottom layer) and
        // SetItemMask needs the finished square grid.
        SetIceBears();
        SetPies();
        SetBarriers();
        SetGateWays();
        SetExits();
        SetTrainRoads();
        SetBorders();
        SetItemMask();
        isUpdated = true;
    }
    #endregion

    #region 物品容器位置校准
    /// <summary>
    /// Works out a horizontal nudge for the board from a fixed 9 x 9 scan of the map. The board
    /// moves right by 0.35 when only the right edge column is empty, and left by 0.35 when only the
    /// left edge column is empty.
    /// </summary>
    private Vector3 GetMapOffset(){
        Vector3 result = Vector3.zero;
        int emptyColLeft = 0;
        int emptyColRight = 0;
        for(int i=0;i<9;i++){
            for(int k =0; k<9;k++){
                var info= m_MGame.DM.curLevelData.map[i,k];
                // Null or empty cells are skipped, so they count as neither empty nor filled.
                if(info == null || info.Equals(string.Empty)){
                    continue;
                }
                if(k == 0 && info.Equals("0")){
                    emptyColLeft ++;
                }
                if(k == 8 && info.Equals("0")){
                    emptyColRight ++;
                }
            }
        }
        // Example: if all 9 rows have "0" in column 8 and some row has a square in column 0, the
        // result is (0.35, 0, 0). When both edge columns, or neither, are fully empty, the offset
        // stays zero.
        if(emptyColLeft < 9 && emptyColRight == 9){
            result = new Vector3(0.35f, 0, 0);
        }else if(emptyColLeft == 9 && emptyColRight < 9){
            result = new Vector3(-0.35f, 0, 0);
        }
        return result;
    }
    #endregion

    #region 设置mask
    /// <summary>
    /// Cuts a mask sprite from the square grid and puts it on the level's SpriteMask. The pivot
    /// Vector2.zero anchors the sprite at its bottom-left corner.
    /// </summary>
    private void SetItemMask()
    {
        Texture2D maskTexture = CreateMaskTexture(squareArr, m_MGame.DM.curLevelData.row, m_MGame.DM.curLevelData.col);
        Sprite tempMaskSprite = Sprite.Create(maskTexture, new Rect(0, 0, maskTexture.width, maskTexture.height), Vector2.zero);
        if (ItemMask != null)
        {
            this.ItemMask.sprite = tempMaskSprite;
        }
    }
    #endregion

    #region 创建mask
    /// <summary>
    /// Draws a texture of maxCols * 74 by maxRows * 74 pixels in which each existing square is an
    /// opaque black 74 x 74 block and each null cell is transparent.
    /// </summary>
    public static Texture2D CreateMaskTexture(Square[,] squares, int maxRows, int maxCols)
    {
        int zoom = 74;
        Texture2D maskTexture = new Texture2D(maxCols * zoom, maxRows * zoom);
        // The original pixels are read only for their count; the new array gets a value for every
        // pixel.
        Color32[] originPixels = maskTexture.GetPixels32();
        Color32[] tarPixels = new Color32[originPixels.Length];
        Color32 fillColor = (Color32)Color.black;
        for (int i = 0; i < maxRows; i++)
        {
            for (int k = 0; k < maxCols; k++)
            {
                // 可见区域都设为不透明
                byte alpha = 255;
                if (squares[i, k] == null)
                {
                    // 不可见区域都设为透明
                    alpha = 0;
                }
                // 令第k列i行,放大zoom倍
                var renderRow = (maxRows - i - 1);
                var row = zoom * renderRow;
                var col = zoom * k;
                // 每个区域矩阵放大zoom倍
                for (int mulRow = 0; mulRow < zoom; mulRow++)
                {
                    for (int mulCol = 0; mulCol < zoom; mulCol++)
                    {
                        fillColor.a = alpha;
                        // The pixel index is (y * width + x) with width = zoom * maxCols. For
                        // maxCols 9, cell (i, k=2) starts at x = 148 and each pixel row steps by
                        // 666.
                        tarPixels[(row+mulRow) * zoom * maxCols + (col+mulCol)] = fillColor;
                    }
                }
            }
        }
        maskTexture.SetPixels32(tarPixels);
        maskTexture.Apply();
        return maskTexture;
    }
    #endregion
 
    #region DealWithMapGuide
    /// <summary>
    /// Raises every guide square and its items to render order 20, then starts the 2 s prompt loop.
    /// It does nothing when the level has no guide marks.
    /// </summary>
    public void DealWithMapGuide()
    {
        if (null == guideSquareList || guideSquareList.Count == 0)
        {
            return;
        }
        
        for (int j = 0; j < guideSquareList.Count; j++)
        {
            guideSquareList[j].square.SetSquareAndItemsRenderOrder(20);
        }

        // guideTimer holds the currently pending timer, which EndWithMapGuide removes to stop the
        // loop.
        guideTimer = m_MGame.TimeSystem.CreateTimer(2, SetLoopPrompt, false);
    }
    #endregion

    #region EndWithMapGuide
    /// <summary>
    /// Removing the stored timer stops SetLoopPrompt from scheduling itself again.
    /// </summary>
    public void EndWithMapGuide()
    {
        if (guideTimer != null)
            guideTimer.Remove();
    }
    #endregion

    #region 设置循环引导提示
    /// <summary>
    /// Shakes the middle item of each mark-2 guide square around z by up to 20 degrees for 1 s,
    /// then schedules itself again after 2 s. It repeats until EndWithMapGuide removes the timer.
    /// </summary>
    private void SetLoopPrompt(){
        if(null == guideSquareList){
            return;
        }
        for(int i=0; i<guideSquareList.Count; i++){
            // 气泡
            if(guideSquareList[i].mark == 2){
                var square = guideSquareList[i].square;
                if(square.IsHaveItem((int)LayerCategory.Middle)){
                    square.ItemsDic[(int)LayerCategory.Middle].transform.DOShakeRotation(1, new Vector3(0,0,20), 10, 90).SetEase(Ease.InQuad);
                }
            }
        }
        // The new timer replaces guideTimer each time, so the stored handle always points at the
        // next pending call.
        guideTimer = m_MGame.TimeSystem.CreateTimer(2, SetLoopPrompt, false);
    }
    #endregion

    #region ResetGuideSquareRenderOrder
    /// <summary>
    /// Undoes the render-order raise from DealWithMapGuide for each guide square.
    /// </summary>
    public void ResetGuideSquareRenderOrder()
    {
        for (int j = 0; j < guideSquareList.Count; j++)
        {
            guideSquareList[j].square.ResetSquareAndItemsRenderOrder();
        }
    }
    #endregion

    #region 卡车行驶-Bus
    /// <summary>
    /// Advances every road built by SetTrainRoads by one square; null road entries are skipped.
    /// </summary>
    private void UpdateTrainRoads()
    {
        if (null == this.RoadSquareDic || RoadSquareDic.Count == 0)
        {
            return;
        }
        foreach (var trainCode in this.RoadSquareDic.Keys)
        {
            var trainRoad = this.RoadSquareDic[trainCode];
            if (trainRoad != null)
            {
                UpdateTrainRoad(trainRoad);
            }
        }
    }
    #endregion

    #region 火车行驶-Bus
    /// <summary>
    /// Moves each square's items to the next square on the road, and the last square's items back
    /// to the first. A road of fewer than 2 squares stays still.
    /// </summary>
    private void UpdateTrainRoad(List<Square> roadSquares)
    {
        if (null == roadSquares || roadSquares.Count < 2)
        {
            return;
        }
        // Every square's dictionary is saved in LastItemsDic before any moves happen. Each move
        // overwrites the next square's ItemsDic, so reading ItemsDic instead would pass the same
        // items along twice.
        for (int i = 0; i < roadSquares.Count; i++)
        {
            roadSquares[i].LastItemsDic = roadSquares[i].ItemsDic;
        }
        for (int i = 0; i < roadSquares.Count; i++)
        {
            if (i == roadSquares.Count - 1)
            {
                // The wrap step passes the squares next to both ends, so GetMovingItemPos can find
                // the outer edge of each end.
                DoTweenWithTwoSquares(roadSquares[i], roadSquares[0], true, roadSquares[i - 1], roadSquares[1]);
            }
            else
            {
                DoTweenWithTwoSquares(roadSquares[i], roadSquares[i + 1]);
            }
        }
    }
    #endregion

    #region 检测出口是否有物品
    /// <summary>
    /// Destroys any middle item with ID 18 or 19 that sits on an exit square, and clears isUpdated
    /// when it does.
    /// </summary>
    private void CheckExitSquaresFruits()
    {
        var allSquares = GetAllSquares();
        for (int i = 0; i < allSquares.Count; i++)
        {
            if (allSquares[i].IsExit)
            {
                if (allSquares[i].IsHaveItem((int)LayerCategory.Middle))
                {
                    if (allSquares[i].ItemsDic[(int)LayerCategory.Middle].ID == 18 || allSquares[i].ItemsDic[(int)LayerCategory.Middle].ID == 19)
                    {
                        isUpdated = false;
                        allSquares[i].ItemsDic[(int)LayerCategory.Middle].Destroy();
                    }
                }
            }
        }
    }
    #endregion

    #region 以两个格子为依据进行火车行驶的动作
    /// <summary>
    /// Animates every item of startSquare's saved dictionary towards endSquare over 0.5 s, then
    /// hands that dictionary to endSquare and points each item at its new square.
    /// </summary>
    private void DoTweenWithTwoSquares(Square startSquare, Square endSquare, bool isLast = false, Square startSquareNeighbor = null, Square endSquareNeighbor = null)
    {
        foreach (var item in startSquare.LastItemsDic.Values)
        {
            if (item != null)
            {
                item.IsTweening = true;
                // When the wrap-around step joins two squares that are not adjacent, a temporary
                // copy slides out past the last square's outer edge. At the same time the real
                // item jumps to the first square's outer edge and slides in, so the item seems to
                // leave one end and enter the other.
                if (isLast && !IsNeighbor(startSquare, endSquare))
                {
                    Vector3 lastPos = GetMovingItemPos(startSquare, startSquareNeighbor);
                    Vector3 curPos = GetMovingItemPos(endSquare, endSquareNeighbor);
                    GenItemInfo genItemInfo = new GenItemInfo();
                    genItemInfo.HP = item.HP;
                    genItemInfo.ID = item.ID;
                    genItemInfo.Color = item.Color;
                    genItemInfo.otherValue = item.OtherValue;
                    // The copy takes the item's ID, HP, colour and extra value and goes back to
                    // the pool once its slide ends.
                    var tempItem = MatchGameSubSystemMgr.Instance.LevelSystem.GenNewItemAtTargetSquare(genItemInfo, true);
                    tempItem.transform.position = startSquare.transform.position;
                    tempItem.transform.DOMove(lastPos, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        MatchGameSubSystemMgr.Instance.LevelSystem.RecycleVariableItemToPool(tempItem, null, false);
                    });
                    item.transform.position = curPos;
                    item.transform.DOMove(endSquare.transform.position, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                    {
                        item.IsTweening = false;
                        item.transform.position = endSquare.transform.position;
                        // Exits are checked only after a wrap-around slide finishes.
                        this.CheckExitSquaresFruits();
                    });
                }
                else
                {
                    item.transform.DOMove(endSquare.transform.position, 0.5f).OnComplete(() =>
                    {
                        item.IsTweening = false;
                    });
                }
            }
        }
        // The dictionary itself is handed over, not copied, so endSquare now shares the object
        // stored as startSquare.LastItemsDic.
        endSquare.ItemsDic = startSquare.LastItemsDic;
        foreach (var item in endSquare.ItemsDic.Values)
        {
            if (item == null)
            {
                continue;
            }
            item.Square = endSquare;
        }
    }
    #endregion

    #region GetMovingItemPos
    /// <summary>
    /// Returns the point on refSquare's edge opposite its neighbor, 0.735 from the centre, which is
    /// half the 1.47 step used in the layout. Example: a neighbor above (UP) gives y - 0.735. When
    /// GetNeighborDir returns -1, no offset is added and the square's centre is returned.
    /// </summary>
    private Vector3 GetMovingItemPos(Square refSquare, Square neighbor)
    {
        Vector3 result = Vector3.zero;
        float yOffset = 0;
        float xOffset = 0;
        switch (GetNeighborDir(refSquare, neighbor))
        {
            case (int)Direction.UP:
                yOffset = -0.735f;
                break;
            case (int)Direction.DOWN:
                yOffset = 0.735f;
                break;
            case (int)Direction.LEFT:
                xOffset = 0.735f;
                break;
            case (int)Direction.RIGHT:
                xOffset = -0.735f;
                break;
        }
        // yOffset is applied to y, because the board lies in the XY plane.
        result = new Vector3(refSquare.transform.position.x + xOffset, refSquare.transform.position.y + yOffset, refSquare.transform.position.z);
        return result;
    }
    #endregion

    #region 确定邻居方向
    /// <summary>
    /// Gives the side on which neighbor lies relative to refSquare, by comparing rows and columns;
    /// a smaller row counts as UP. The result is -1 for a null argument or when the squares share
    /// neither row nor column.
    /// </summary>
    private int GetNeighborDir(Square refSquare, Square neighbor)
    {
        int resultIndex = -1;
        if (refSquare != null && neighbor != null)
        {
            // When both squares are the same, the equal-row branch applies and the result is
            // RIGHT.
            if (refSquare.Row == neighbor.Row)
            {
                if (refSquare.Col > neighbor.Col)
                {
                    resultIndex = (int)Direction.LEFT;
                }
                else
                {
                    resultIndex = (int)Direction.RIGHT;
                }
            }
            else if (refSquare.Col == neighbor.Col)
            {
                if (refSquare.Row > neighbor.Row)
                {
                    resultIndex = (int)Direction.UP;
                }
                else
                {
                    resultIndex = (int)Direction.DOWN;
                }
            }
        }
        return resultIndex;
    }
    #endregion

    #region 设置卡车
    /// <summary>
    /// Turns the level's road points into square lists keyed by train code. The list order is the
    /// order in which items move along the road.
    /// </summary>
    private void SetTrainRoads()
    {
        if (null == m_MGame.DM.curLevelData.RoadDic || m_MGame.DM.curLevelData.RoadDic.Count == 0)
        {
            return;
        }
        if (null == this.RoadSquareDic)
        {
            RoadSquareDic = new Dictionary<int, List<Square>>();    
        }
        foreach (var trainCode in m_MGame.DM.curLevelData.RoadDic.Keys)
        {
            var trainRoadNode = m_MGame.DM.curLevelData.RoadDic[trainCode];
            if (null == trainRoadNode)
            {
                continue;
            }
            if (null != trainRoadNode.roadPointList)
            {
                for (int j = 0; j < trainRoadNode.roadPointList.Count; j++)
                {
                    // Road points are 1-based. GetSquare must return a square for each point,
                    // because SetAsRoad is called on it without a null check.
                    Square square = this.GetSquare(trainRoadNode.roadPointList[j].row - 1, trainRoadNode.roadPointList[j].col - 1);
                    square.SetAsRoad(trainRoadNode.roadPointList[j].roadDir);
                    // A road with no points never gets a list entry, so UpdateTrainRoads skips it.
                    if (!this.RoadSquareDic.ContainsKey(trainCode))
                    {
                        this.RoadSquareDic.Add(trainCode, new List<Square>());
                    }
                    this.RoadSquareDic[trainCode].Add(square);
                }
            }
        }
    }
    #endregion

    #region 检测Pie面饼
    /// <summary>
    /// Finds the pie that owns this square. When all four quarter items of that pie are at HP 0, it
    /// hides the pan and destroys those items.
    /// </summary>
    public void CheckPie(Square square)
    {
        Pie pie = null;
        foreach (var p in pieDic.Keys)
        {
            for (int i = 0; i < pieDic[p].Count; i++)
            {
                // The break only leaves the inner loop, so the outer scan goes on; if a square
                // belongs to more than one pie, the last match is kept.
                if (pieDic[p][i] == square)
                {
                    pie = p;
                    break;
                }
                if (pie != null)
                    break;
            }
        }
        if (pie == null)
            return;
        int count = 0;
        for (int j = 0; j < pieDic[pie].Count; j++)
        {
            if (pieDic[pie][j].IsHaveItem((int)LayerCategory.Middle) && pieDic[pie][j].ItemsDic[(int)LayerCategory.Middle].HP == 0)
            {
                count++;
            }
        }
        // Exactly 4 quarters at HP 0 clear the pie, matching the four quarter slots set in
        // SetPies.
        if (count == 4)
        {
            pie.panObj.SetActive(false);
            for (int i = 0; i < pieDic[pie].Count; i++)
            {
                if (pieDic[pie][i].IsHaveItem((int)LayerCategory.Middle))
                {
                    pieDic[pie][i].ItemsDic[(int)LayerCategory.Middle].Destroy();
                }
            }
        }
    }
    #endregion

    #region 设置Pie面饼
    /// <summary>
    /// Places a pan object at each pie's position from CheckPieLayer and fills its squares with
    /// quarter items, ID 23 and HP 2. Any middle item already on those squares is removed first.
    /// </summary>
    private void SetPies()
    {
        if (null == m_MGame.DM.curLevelData.pieLayerArr)
        {
            return;
        }
        this.pieDic = m_MGame.DM.curLevelData.CheckPieLayer();
        if (null == this.pieDic || pieDic.Count == 0)
        {
            return;
        }
        foreach (var pie in pieDic.Keys)
        {
            var panObj = GameObject.Instantiate(PanPrefab);
            panObj.transform.SetParent(ItemsRoot);
            panObj.transform.position = pie.Pos;
            panObj.transform.localScale = Vector3.one * 0.5f;
            pie.panObj = panObj;
            for (int j = 0; j < pieDic[pie].Count; j++)
            {
                if (pieDic[pie][j].IsHaveItem((int)LayerCategory.Middle))
                {
                    pieDic[pie][j].RemoveItem(pieDic[pie][j].ItemsDic[(int)LayerCategory.Middle]);
                }
                var pieData = new GenItemInfo();
                pieData.ID = 23;
                pieData.HP = 2;
                pieData.square = pieDic[pie][j];
                // Each square's position in the pie's list sets its pieStartIndex: 0 gives 2, 1
                // gives 6, 2 gives 0, 3 gives 4. Any other position keeps the default value.
                switch (j)
                {
                    case 0:
                        pieData.pieStartIndex = 2;
                        break;
                    case 1:
                        pieData.pieStartIndex = 6;
                        break;
                    case 2:
                        pieData.pieStartIndex = 0;
                        break;
                    case 3:
                        pieData.pieStartIndex = 4;
                        break;
                }
                GenNewItemAtTargetSquare(pieData, true);
            }
        }
    }
    #endregion

    #region 设置冰熊
    /// <summary>
    /// Only runs when the level has a target with ID 100. Each bear object is placed from its
    /// stored position, rotation and scale.
    /// </summary>
    private void SetIceBears()
    {
        var bearT = this.GetTarget(100);
        if (null != bearT)
        {
            bearT.bearSquareDic = m_MGame.DM.curLevelData.CheckIceBearLayer();
            foreach (var bear in bearT.bearSquareDic.Keys)
            {
                var newBearObj = GameObject.Instantiate(this.BearPrefab);
                bear.bearObj = newBearObj;
                newBearObj.transform.SetParent(ItemsRoot);
                newBearObj.transform.position = bear.Pos;
                newBearObj.transform.localEulerAngles = bear.EulerAngle;
                newBearObj.transform.localScale = bear.Scale;

                for (int j = 0; j < bearT.bearSquareDic[bear].Count; j++)
                {
                    var square = bearT.bearSquareDic[bear][j];
                    // Bear squares with nothing in the Bottom layer get ice with ID 10 and HP 1,
                    // the same item ID that the ice layer uses.
                    if (!square.IsHaveItem((int)LayerCategory.Bottom))
                    {
                        GenItemInfo iceData = new GenItemInfo();
                        iceData.ID = 10;
                        iceData.HP = 1;
                        iceData.square = square;
                        GenNewItemAtTargetSquare(iceData, true);
                    }
                }
            }
        }
    }
    #endregion

    #region 设置包围物
    /// <summary>
    /// AddBorder is called for every grid cell, including cells that have no square.
    /// </summary>
    private void SetBorders()
    {
        for (int i = 0; i < m_MGame.DM.curLevelData.row; i++)
        {
            for (int j = 0; j < m_MGame.DM.curLevelData.col; j++)
            {
                AddBorder(i, j);
            }
        }
    }
    #endregion
}
