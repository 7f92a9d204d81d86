/*
 * Runs a player's turn on a match board. Mouse input picks squares: a quick second press on a tool
 * fires it, and dragging onto a neighbor swaps the two middle-layer items. Swaps run as DOTween
 * moves, and only when the second tween completes are the items exchanged in ItemsDic and handed
 * to DealWithEliminatinng. That method chooses between a tool effect, color matches, removing an
 * item from an exit square, or swapping back. Selection fields, count, isNewRound, CurRemainMoves
 * and GameState are shared across these steps, and a 0.5 second timer clears the selection.
 * DealWithSpeicalItems separately walks the board to tick counters, recolor items, spread a virus
 * and move climbing items upward.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

//游戏总系统：系统入口 
public partial class LevelSystem : IGameSystem
{
    //判断玩家操作 if the player start to try switch, before the new round started 
    private void HandleInput()
    {
        //allow the input check, if null or null. return if false
        if (!isAllowCheckInput)
        {
            // Returning here leaves isAllowOperationCheck untouched. Past this point it starts
            // each call at false, and only the guide or non-guide branches below set it to true.
            return;
        }  
        //operationcheckflag = false
        isAllowOperationCheck = false;
        //first press left mouse click  the target square
        if (Input.GetMouseButtonDown(0)) 
        {
            // On a fresh press, count tracks consecutive presses on the same square. The
            // held-button branch below treats count reaching 2 on a tool square as a double click
            // that fires the tool.
            if (TargetSquare != null)  //if the target Square! = null
            {
                //send ray from the mouse hit on raycasted target square
                Square sq = GetRaycastSquare(Input.mousePosition);
                // sq is null when the press misses every square. Then no sound or animation plays,
                // and because null differs from TargetSquare, the else branch below sets
                // TargetSquare to null and count to 1.
                if (sq != null)
                {
                    m_MGame.AudioSourceSystem.PlayAudio("ItemClick", 1);  //play audio
                    PlayItemClickAni(sq); //play animation
                }
                  
                // Example: a press on square A sets count to 1 and a second press on A makes it 2,
                // which fires a tool below. Pressing B instead moves TargetSquare to B and
                // restarts count at 1.
                if (sq == TargetSquare) //if the raycast one == target one
                    count++;
                else    //if the raycast one != target one
                {
                    TargetSquare = sq;  //current  target one = the raycast one
                    count = 1;
                    // The timer starts only when count restarts at 1. A second press on the same
                    // square therefore counts only if it comes before the timer nulls
                    // TargetSquare; after that, the next press starts again at 1.
                    ResetOperation(); // reset the  target
                }
            }
            else//if the target square == null
            {
                //find the target square with ray cast
                TargetSquare = GetRaycastSquare(Input.mousePosition);
                //if the target is not null
                if (TargetSquare != null)
                {
                    // This is the first press after the selection was cleared, so counting starts
                    // here and the same 0.5 second clearing timer is armed.
                    count = 1;
                    m_MGame.AudioSourceSystem.PlayAudio("ItemClick", 1);
                    PlayItemClickAni(TargetSquare);// animation 
                    ResetOperation();// clear the target square
                }
            }
        }
        // GetMouseButton is also true on the frame of the press, so this block runs in the same
        // frame as the one above and again on every frame the button stays held.
        if (Input.GetMouseButton(0))    //deal with the move events on the mouse
        {
            // SelectingSquare follows the pointer each frame, so dragging across the board keeps
            // replacing it with the square currently under the cursor.
            SelectingSquare = GetRaycastSquare(Input.mousePosition); //find the cur raycast square 
            if (SelectingSquare == null) 
            {
                return;
            }  
            
            // Squares that report they cannot be selected end the frame here, leaving
            // curSelectedSquare unchanged.
            if (!SelectingSquare.CanSelected()) //press but no move //no nodule but disable state, return
            {
                return;
            }
            //the square's directly below the finger is correcting, 
            //dealing with the result of the operation.
            if (curSelectedSquare == null) //if the  previously cursquare is null
            {
                // The first selectable square under the held button becomes the anchor. A later
                // frame over an adjacent square then triggers a swap with it.
                curSelectedSquare = SelectingSquare;//change the current tool square
            }
            else if (curSelectedSquare == SelectingSquare)  //the cur tool square is equal to the raycast square 
            {
                //if the target Square is curSelectedSquare
                if (TargetSquare == curSelectedSquare && count == 2)    
                {
                    //reset the count to avoid quikce repeating
                    count = 0;
                    //clear the previous target 
                    TargetSquare = null;
                    //check if there is the item on the middle layer of tile
                    //and if the item is the tool
                    if (curSelectedSquare.IsHaveItem((int)LayerCategory.Middle) && curSelectedSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.Type
                        == (int)ItemCategory.Tool)
                    {
                        // In guide mode the tool fires only if its square is listed in
                        // guideSquareList with mark 2. Otherwise isAllowOperationCheck stays false
                        // and the return below drops the click, even though count and TargetSquare
                        // were already cleared.
                        if (isGuiding)  //if isGuidning, then need to check the operation whether the guide square tip
                        {
                            
                            if (IsGuideOperableSquare(curSelectedSquare))
                            {
                                isAllowOperationCheck = true;
                                m_MGame.GuideMaskPanelUI.Hide(isGuiding);
                            } 
                        }
                        else
                        {  //if  not guiding, then the effect is effective.
                            isAllowOperationCheck = true;
                        }

                        if (!isAllowOperationCheck)
                            return;
                        // A move is spent only once the tool has passed the guide check.
                        CurRemainMoves--;

                        // Firing a tool marks that a new round has begun; the swap path in
                        // DealWithEliminatinng sets the same flag.
                        if (!isNewRound)
                        {
                            isNewRound = true;
                        }

                        //if operation is allowed
                        ToolEliminateInfo toolEliminateInfo = new ToolEliminateInfo();
                        // A tool fired on its own has no partner, so both the select and switch
                        // squares are the tool's own square.
                        toolEliminateInfo.toolEliminateType =
                            GetToolEliminateType(curSelectedSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.ID);
                        toolEliminateInfo.beSelectSquare = curSelectedSquare;
                        toolEliminateInfo.beSwitchSquare = curSelectedSquare;
                        // A color ball fired alone takes its reference from GetReferenceSquare,
                        // which returns a random plain piece square. Every other tool uses its own
                        // square as the reference.
                        if (curSelectedSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.ID == ItemID.ColorBall)
                            toolEliminateInfo.ReferenceSquare = GetReferenceSquare();
                        else
                            toolEliminateInfo.ReferenceSquare = curSelectedSquare;
                        ProcessToolEliminating(toolEliminateInfo);
                    }
                }
            }
            else if (IsNeighbor(curSelectedSquare, SelectingSquare))
            {
                // In guide mode a swap needs both the anchor and the square under the pointer to
                // be guide-operable squares with mark 2.
                if (isGuiding)
                {
                    if (IsGuideOperableSquare(curSelectedSquare) && IsGuideOperableSquare(SelectingSquare))
                    {
                        isAllowOperationCheck = true;
                        m_MGame.GuideMaskPanelUI.Hide(isGuiding);
                    } 
                }
                else
                {
                    isAllowOperationCheck = true;
                }

                if (isAllowOperationCheck)
                {
                    // isManual is true here, so any tool created by this swap counts toward
                    // ManualGenToolTimes in ProvessColorMatchEliminating.
                    DealWithItemsSwitch(curSelectedSquare, SelectingSquare, true);
                }
            }
            else
            {
                // The pointer moved to a square that is not adjacent, so the anchor is dropped and
                // the next selectable square becomes the new anchor.
                curSelectedSquare = null;
            }
        }

    }
    //reset the target square
    private void ResetOperation()
    {
        //after the time >0.5. then reset the the target, the current square and the selected one to null.
        m_MGame.TimeSystem.CreateTimer(0.5, delegate ()
        {
            // The timer callback clears all three selection fields at once, whatever input has
            // happened during the 0.5 seconds.
            TargetSquare = null;
            curSelectedSquare = null;
            SelectingSquare = null;
        });
    }
    //if the square is determined in the the guiding process
    private bool IsGuideOperableSquare(Square square)
    {
        // Only an entry that matches the square and also has mark 2 makes the square operable; the
        // same square with another mark does not.
        var isOperable = false;
        //遍历导航的square, if the square is in the suggesting process.
        for (int i = 0; i < guideSquareList.Count; i++)
        {
            //if the square is equal to the cur square and is part of the suggestion
            if (guideSquareList[i].square == square &&
                guideSquareList[i].mark == 2)
            {
                isOperable = true;
                break;
            }
        }
        return isOperable;
    }
    //the match square in the block, which is the item block 
    public Square GetReferenceSquare()
    {
        //find all the squares. list
        List<Square> allSquares = GetAllSquares();
        // At most one square is kept per piece color, namely the first one met in row-major order.
        // Example: with pieces colored 0, 0 and 3, the list holds the first color-0 square and the
        // color-3 square, so each color has an equal chance whatever its count.
        List<Square> TargetSquares = new List<Square>();
        foreach (Square Square in allSquares)
        {
            //没有锁或栓，是糖果类
            if (!Square.IsHaveItem((int)LayerCategory.Top) && Square.IsHaveItem((int)LayerCategory.Middle)
                && Square.ItemsDic[(int)LayerCategory.Middle].ItemData.ID == ItemID.Piece)
            {
                // Find returns the first stored square whose middle item has the same color, or
                // null. The condition is true when such a square was found, and the current square
                // is then skipped.
                if (TargetSquares.Find((Square t) =>
               {
                   return t.ItemsDic[(int)LayerCategory.Middle].Color == Square.ItemsDic[(int)LayerCategory.Middle].Color;
               }))//若该target的方块组中包含有该square的颜色
                {
                    continue;//跳过该方块
                }
                   
                TargetSquares.Add(Square);//新增存储方块
            }
        }
        // UnityEngine.Random.Range with int arguments excludes the upper bound, so the index falls
        // in 0 to Count minus 1.
        var index = UnityEngine.Random.Range(0, TargetSquares.Count);
        return TargetSquares[index];//释放该随机到的方块
    }
    //get the cur tool type chosed by the player..
    public ToolEliminateType GetToolEliminateType(int itemID)
    {
        // Any ID other than the four tool IDs leaves the result as ToolEliminateType.None.
        var toolEliminateType = ToolEliminateType.None;
        //根据炸弹id，返回对应的消除类型tool id
        switch (itemID)
        {
            case ItemID.RowTool:
                toolEliminateType = ToolEliminateType.H;
                break;
            case ItemID.ColTool:
                toolEliminateType = ToolEliminateType.V;
                break;
            case ItemID.BombTool:
                toolEliminateType = ToolEliminateType.Bomb;
                break;
            case ItemID.ColorBall:
                toolEliminateType = ToolEliminateType.Ball;
                break;
        } 
        return toolEliminateType;
    }
    //if the action is done
    private bool IsTweeningDone(List<Item> allItems)
    {
        //加锁，控制贴片状态
        lock (this)//lock the thread and status of tweening.
        {
            // The loop returns false at the first item still tweening and true when none is; an
            // empty list yields true.
            for (int i = 0; i < allItems.Count; i++)
            {
                //if the tweening is still in the progress
                if (allItems[i].IsTweening)
                {
                    //return not done.
                    return false;
                }
            }
            //return done
            return true;
        }
    }
    //检测item是否已经交换完成
    private bool IsSwitchingDone(List<Item> allMiddleLayerItems)
    {
        // This uses the same pattern for IsSwitching but takes no lock, unlike the tweening and
        // destroying checks.
        for (int i = 0; i < allMiddleLayerItems.Count; i++)
        {
            if (allMiddleLayerItems[i].IsSwitching)
            {
                return false;
            }
        }
        return true;
    }

  
    //遍历棋盘，查找特殊方块 将特殊方块加入集合
    private void DealWithSpeicalItems()
    {

        // Middle items are sorted by ID into four lists: 2 into colorChangerItems, 3 into
        // timeBombItems, 12 into hardShellItems, and ItemID.Virus into virusItems. Any other ID is
        // ignored.
        List<Square> allSquares = GetAllSquares();
        List<Item> timeBombItems = new List<Item>();
        List<Item> colorChangerItems = new List<Item>();
        List<Item> virusItems = new List<Item>();
        List<Item> hardShellItems = new List<Item>();
        for (int i = 0; i < allSquares.Count; i++) //for every cuurent square inside all squares
        {
            if (allSquares[i].IsHaveItem((int)LayerCategory.Middle))
            {
                if (allSquares[i].ItemsDic[(int)LayerCategory.Middle].ID == 2)//the colour changer
                { //如果核心层方块为决堡
                    colorChangerItems.Add(allSquares[i].ItemsDic[(int)LayerCategory.Middle]);//存储该决堡蚂蚁
                }
                else if (allSquares[i].ItemsDic[(int)LayerCategory.Middle].ID == 3)
                { //UFO蚁 加入UFO蚁 计数集合
                    timeBombItems.Add(allSquares[i].ItemsDic[(int)LayerCategory.Middle]);
                }
                else if (allSquares[i].ItemsDic[(int)LayerCategory.Middle].ID == 12)//加入爬行集合
                {
                    hardShellItems.Add(allSquares[i].ItemsDic[(int)LayerCategory.Middle]);
                }
                else if (allSquares[i].ItemsDic[(int)LayerCategory.Middle].ID == ItemID.Virus)//the virus
                {
                    //添加病毒到集合
                    virusItems.Add(allSquares[i].ItemsDic[(int)LayerCategory.Middle]);
                }
            }
        }//层层遍历
    
        // OtherValue drops by one for each ID 3 item on every call of this method; nothing here
        // acts when it reaches zero.
        for (int i = 0; i < timeBombItems.Count; i++) 
        {
            //ufo蜱技能执行
            timeBombItems[i].OtherValue--;//其他数值--
        }
        // Each item gets a new color from GetTargetColor, which only offers colors that would not
        // form a match at that square. SetRender then redraws the item in the chosen color.
        for (int i = 0; i < colorChangerItems.Count; i++)
        {
            //决堡蚂蚁技能
            colorChangerItems[i].Color = GetTargetColor(colorChangerItems[i]);//决堡蚂蚁技能
            colorChangerItems[i].SetRender(colorChangerItems[i].Color);
        }
        // A virus spreads only while DestroyedVirusCount is zero or less. It takes over one piece
        // square next to an existing virus.
        if (DestroyedVirusCount <= 0)    //如果消灭病毒总数 为0
        {
            Square square = GetTargetVirusGenSquare(virusItems);
            if (square != null)
            {
                // The piece on the chosen square is removed, then a virus with HP 1 is generated
                // there and the contagion sound plays.
                square.RemoveItem(square.ItemsDic[(int)LayerCategory.Middle]);
                GenItemInfo genItemInfo = new GenItemInfo();
                genItemInfo.ID = ItemID.Virus;
                genItemInfo.HP = 1;
                genItemInfo.square = square;
                GenNewItemAtTargetSquare(genItemInfo, true);
                m_MGame.AudioSourceSystem.PlayAudio("VirusContagion", 1);
            }
        }
        // With no ID 12 items the game returns straight to Playing. Otherwise the climb step
        // decides the next state.
        if (hardShellItems.Count == 0)
            GameState = GameState.Playing;
        else
            ComputeAllAniItemClimbPath(hardShellItems);

    }
    //get the target virusGenSquare
    private Square GetTargetVirusGenSquare(List<Item> virusItemList)
    {
        // With no viruses on the board there is nowhere to spread from, so null is returned.
        if (virusItemList.Count == 0)
            return null;
        Square virusGenSquare = null;
        // Each virus square maps to its neighbors that are not virus squares, carry no top item
        // and hold a plain piece. Virus squares without such neighbors are left out of the map.
        Dictionary<Square, List<Square>> targetsByVirus = new Dictionary<Square, List<Square>>();
        List<Square> virusSquares = new List<Square>();
        for (int i = 0; i < virusItemList.Count; i++)
        {
            virusSquares.Add(virusItemList[i].Square);
        }
        for (int i = 0; i < virusSquares.Count; i++)
        {
            List<Square> NeighborSquares = GetNeighbors(virusSquares[i]);
            List<Square> crushSquares = new List<Square>();
            for (int j = 0; j < NeighborSquares.Count; j++)
            {
                if (!virusSquares.Contains(NeighborSquares[j]) && !NeighborSquares[j].IsHaveItem((int)LayerCategory.Top)
                        && NeighborSquares[j].IsHaveItem((int)LayerCategory.Middle)
                        && NeighborSquares[j].ItemsDic[(int)LayerCategory.Middle].ID == ItemID.Piece)
                {
                    crushSquares.Add(NeighborSquares[j]);
                }
            }
            if (crushSquares.Count != 0)
                targetsByVirus.Add(virusSquares[i], crushSquares);
        }
        if (targetsByVirus.Count == 0)
            return null;
        List<Square> keyList = new List<Square>();
        foreach (Square square in targetsByVirus.Keys)
        {
            keyList.Add(square);
        }
        // The pick is two-stage: first a random virus that has targets, then a random target of
        // that virus. Example: virus A with 1 target and virus B with 3 targets gives A's target a
        // 1/2 chance and each of B's targets 1/6.
        int randomValue = UnityEngine.Random.Range(0, keyList.Count);
        Square virusSquare = keyList[randomValue];
        List<Square> targets = targetsByVirus[virusSquare];
        int randomValue2 = UnityEngine.Random.Range(0, targets.Count);
        virusGenSquare = targets[randomValue2];
        return virusGenSquare;
    }
    private void ComputeAllAniItemClimbPath(List<Item> animalItemList)
    {
        // Counts how many climbers actually moved; each ComputeAniItemClimbPath call may also set
        // GameState to Over.
        int findClimbCount = 0;
        for (int i = 0; i < animalItemList.Count; i++)
        {
            if (ComputeAniItemClimbPath(animalItemList[i]))
                findClimbCount++;
        }
        // A climber that got out has ended the game: Over showed the fail screen and left the
        // state at None, and no step may follow it.
        if (GameState == GameState.None)
            return;
        // If nobody climbed, play resumes. Otherwise ProcessAllAniItemsClimb runs the climbs whose
        // paths were recorded above.
        if (findClimbCount == 0)
            GameState = GameState.Playing;
        else
            ProcessAllAniItemsClimb();
    }
    private bool ComputeAniItemClimbPath(Item animalItem)
    {
        bool canClimb = false;
        // Gateways and enters use 1-based coordinates, so the 0-based square position is shifted
        // by +1 and the gateway target is shifted back by −1. Example: an item at Row 2, Col 4
        // looks up a gateway at (3,5); a gateway with row1 7 and col1 1 leads to GetSquare(6,0).
        GateWay gateWay = GetGateWayTo(animalItem.Square.Row + 1, animalItem.Square.Col + 1);
        Square targetUpNeighbor = null;
        bool isCanClimbOut = false;
        if (gateWay != null)
        {
            // isCanClimbOut becomes true only when a gateway exists and its target square exists;
            // a plain upward move keeps it false.
            targetUpNeighbor = GetSquare(gateWay.row1 - 1, gateWay.col1 - 1);
            if (targetUpNeighbor != null)
                isCanClimbOut = true;
        }
        else
            targetUpNeighbor = GetUpNeighbor(animalItem.Square);
        if (targetUpNeighbor != null)
        {

            if (CheckAllowAnimalMoveUp(targetUpNeighbor))
            {
                // Each square records where its item is heading, then the middle items are
                // exchanged at once by SwitchWithSquare without any tween. The board data is
                // therefore already final before ProcessAllAniItemsClimb runs.
                ProcessAniItemOnClimb(animalItem.Square, new ClimbPathInfo(targetUpNeighbor, isCanClimbOut));
                ProcessAniItemOnClimb(targetUpNeighbor, new ClimbPathInfo(animalItem.Square, isCanClimbOut));
                SwitchWithSquare(animalItem.Square, targetUpNeighbor);
                canClimb = true;
            }
        }
        else
        {
            // There is no square above and no gateway. If the climber stands on an enter square
            // listed in the level data, the game is over; otherwise nothing changes and the climb
            // counts as failed.
            if (IsEnterSquare(animalItem.Square))
            {
                GameState = GameState.Over;
            }
        }
        return canClimb;
    }
    //判断方块是否处于顶层
    private bool IsEnterSquare(Square animalSquare)
    {
        bool isCanEscape = false;
        // enterList coordinates are 1-based, hence the +1 on Row and Col.
        Enter enter = m_MGame.DM.curLevelData.enterList.Find((t) =>
        {
            return t.row == animalSquare.Row + 1 && t.col == animalSquare.Col + 1;
        }
        );
        if (enter != null)
        {
            isCanEscape = true;
        }
        return isCanEscape;
    }
    private void MakeAnimalMoveUp(Item animalItem)
    {
        // This is a tweened climb of one step. With no square above, it ends the game if the
        // square is the topmost one in its column and otherwise returns to Playing.
        Square targetUpNeighbor = GetUpNeighbor(animalItem.Square);
        if (targetUpNeighbor == null)
        {
            if (IsTopSquare(animalItem.Square))
            {
                GameState = GameState.Over;
            }
            else
            {
                GameState = GameState.Playing;
            }
            return;
        }
        if (CheckAllowAnimalMoveUp(targetUpNeighbor))
        {
            // NeedCallBack true sends the swap through DealWithEliminatinng, and NeedResetSwtich
            // false stops a swap back when nothing matches. In that case
            // AnimalMoveUpFinishCallBack runs unless the state is Falling or Destroying.
            DealWithItemSwitching(animalItem.Square, targetUpNeighbor, true, false, AnimalMoveUpFinishCallBack);
        }
        else
        {
            GameState = GameState.Playing;
        }
    }
    private bool IsTopSquare(Square animalSquare)
    {
        bool isCanEscape = false;
        // The topmost square is the one with the smallest Row among the squares of that column.
        List<Square> squares = GetColSquares(animalSquare.Col);
        Square topest = GetTopestSquare(squares);
        if (animalSquare.Row == topest.Row)
        {
            isCanEscape = true;
        }
        return isCanEscape;
    }
    private Square GetTopestSquare(List<Square> squares)
    {
        if (squares == null || squares.Count == 0)
            return null;
        // The scan keeps the first square with the smallest Row; null or empty input returns null.
        Square topest = squares[0];
        for (int i = 1; i < squares.Count; i++)
        {
            if (squares[i].Row < topest.Row)
            {
                topest = squares[i];
            }
        }
        return topest;
    }
    private void AnimalMoveUpFinishCallBack(Square square)
    {
        GameState = GameState.Playing;
    }
    private bool CheckAllowAnimalMoveUp(Square upSquare)
    {
        // A climber cannot move into a square with a fixed top or middle item, an empty square, or
        // one with a DOWN barrier.
        if ((upSquare.IsHaveItem((int)LayerCategory.Top) && !upSquare.ItemsDic[(int)LayerCategory.Top].ItemData.canFall)
            || (upSquare.IsHaveItem((int)LayerCategory.Middle) && !upSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.canFall)
            || (!upSquare.IsHaveItem((int)LayerCategory.Top) && !upSquare.IsHaveItem((int)LayerCategory.Middle))
            || upSquare.GetBarrier((int)Direction.DOWN) != null)
            return false;
        return true;
    }

    //获取目标颜色 throw the paramater:renewed squares tool info.
    private int GetTargetColor(Item curItem)
    {
        // Candidates are colors 0 to 5 except the current one. Example: current color 2 tries 0,
        // 1, 3, 4 and 5, keeping only those that would not create a match.
        var curColor = curItem.Color;
        //未渲染的颜色集合
        var otherColors = new List<int>();
        //将包含不同颜色的方块加入到未渲染方块队列.i from 0 to the largest color count
        for (int i = 0; i < 6; i++)
        {
            //if the color is not the curColor
            if (i != curColor)
            {
                //add the colour to otherColors
                otherColors.Add(i);
            }
        }
        //possible color list/ to be render list
        List<int> possibleColors = new List<int>();
                                                                       
        for (int i = 0; i < otherColors.Count; i++)//遍历各颜色
        {
            // CheckColorVariable assigns each tested color to curItem.Color, so after the loop the
            // item holds the last color tried. The caller then overwrites it with the returned
            // value.
            if (CheckColorVariable(otherColors[i], curItem))
            {

                possibleColors.Add(otherColors[i]);//输出可渲染队列
            }
        }
        int renderSquareColor = -1;
        int index = UnityEngine.Random.Range(0, possibleColors.Count);
        renderSquareColor = possibleColors[index];//输出随机渲染颜色
        return renderSquareColor;
    }
    //assume the situation being rendered
    private bool CheckColorVariable(int color, Item curItem)
    {
        //不同决堡蚂蚁出现消除视为有效
        var canRender = false;
        List<Square> matchSquares = null;//匹配方块队列
        // The item is recolored in place so that GetSquareColorMatchEliminateType2 judges the
        // board as if the new color were already set; the old color is not restored here.
        curItem.Color = color;//相应item值改变
        ColorMatchEliminateType colorType = GetSquareColorMatchEliminateType2(curItem.Square, out matchSquares);//获取匹配队列类型
        if (colorType == ColorMatchEliminateType.None)//none无消除为有效
            canRender = true;
        return canRender;

    }

    //judge Destroying of FIXED squares
    private bool IsDestroyingDone(List<Item> allItems)
    {
        // This locks on this and on each item in turn, and returns false at the first item still
        // being destroyed; an empty list yields true.
        lock (this)
        {
            for (int i = 0; i < allItems.Count; i++)
            {
                lock (allItems[i])
                {
                    if (allItems[i].IsDestroying)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
    //取出所有items集合
    private List<Item> GetAllItems()
    {
        // Items are collected square by square in row-major order and, within a square, as bottom,
        // middle, then top.
        List<Item> allItems = new List<Item>();
        //取出所有方块集合
        List<Square> allSquares = GetAllSquares();
        for (int i = 0; i < allSquares.Count; i++)
        {
            Square square = allSquares[i];
            if (square.IsHaveItem((int)LayerCategory.Bottom))
            {
                allItems.Add(square.ItemsDic[(int)LayerCategory.Bottom]);
            }
            if (square.IsHaveItem((int)LayerCategory.Middle))
            {
                allItems.Add(square.ItemsDic[(int)LayerCategory.Middle]);
            }
            if (square.IsHaveItem((int)LayerCategory.Top))
            {
                allItems.Add(square.ItemsDic[(int)LayerCategory.Top]);
            }
        }
        return allItems;
    }
    //取出所有方块集合 获取方块集合，从第0行-行数；第一列开始到列数；获取所有方块到结果集。
    private List<Square> GetAllSquares()
    {
        List<Square> allSquares = new List<Square>();
        // Rows and columns are 0-based up to the level's size. Null squares are skipped, so holes
        // in the layout do not appear in the list.
        for (int row = 0; row < m_MGame.DM.curLevelData.row; row++)
        {
            for (int col = 0; col < m_MGame.DM.curLevelData.col; col++)
            {
                Square square = GetSquare(row, col);
                if (square == null) continue;
                allSquares.Add(square);
            }
        }
        return allSquares;
    }
    //处理方块物件交换
    private void DealWithItemsSwitch(Square beSelectSquare, Square beSwitchSquare, bool isManual = false)
    {
        //判断两个方块是否可以交换
        if (CanSwitchBetweenNeighbors(beSelectSquare, beSwitchSquare))
        {
            // Both callback and swap back are on, so a swap that matches nothing is animated back
            // by DealWithEliminatinng.
            DealWithItemSwitching(beSelectSquare, beSwitchSquare, true, true, null, isManual);
        }
        else
        {
            // A swap that is not allowed just drops the selection. Outside a guide, AISystem is
            // also asked to look again for possible combines.
            curSelectedSquare = null;
            selectingSquare = null;
            //开启游戏中系统，判断可游戏中合成 if not isGuiding, start the game itemsCombine mechanism.
            if (!isGuiding)
                m_MGame.AISystem.ProcessCheckPossibleCombines();
        }
    }
    //真实的交换两种交换物件位置
    private void DealWithItemSwitching(Square beSelectSquare, Square beSwitchSquare, bool NeedCallBack = true, bool NeedResetSwtich = true, MoveUpFinishCallBack moveUpFinishCallBack = null, bool isManual = false)
    {
        //当前被选择方块的核心层物件
        Item beSelectMidItem = beSelectSquare.ItemsDic[(int)LayerCategory.Middle];
        //被交换方块的核心层物件
        Item beSwitchMidItem = beSwitchSquare.ItemsDic[(int)LayerCategory.Middle];
        //将物件设置为正在交换状态
        beSelectMidItem.IsSwitching = true;
        beSwitchMidItem.IsSwitching = true;
        // NeedCallBack true marks a forward swap (Switching). False marks a swap back
        // (ReSwitching), which returns to Playing when the first tween finishes and never checks
        // for eliminations.
        if (NeedCallBack)   //如果需要回调函数 设置游戏状态为交换
            GameState = GameState.Switching;
        else
        {
            GameState = GameState .ReSwitching; //游戏状态设置为重新交换
        }
        // Both items tween to each other's square position over time. The board data changes only
        // when tweener2 completes, while tweener's completion just clears curSelectedSquare and
        // the first item's IsSwitching.
        Tweener tweener = beSelectMidItem.transform.DOMove(beSwitchSquare.transform.position, time);  // 移动Item1
        Tweener tweener2 = beSwitchMidItem.transform.DOMove(beSelectSquare.transform.position, time);// 移动Item2
        tweener.OnComplete(delegate ()
        {
            if (!NeedCallBack)
                GameState = GameState.Playing;
            curSelectedSquare = null;
            beSelectMidItem.IsSwitching = false;

        });
        //switch the position of the item
        tweener2.OnComplete(delegate ()
        {
            //switch the attributes of two items
            Square tempSquare = beSelectSquare;
            // The select square's middle item is captured before that slot is overwritten, so the
            // two assignments below exchange the items instead of copying one over the other.
            Item tempItem = beSelectSquare.ItemsDic[(int)LayerCategory.Middle];
            beSelectMidItem.Square = beSwitchSquare;
            beSwitchMidItem.Square = tempSquare;
            //对换两个方块的核心层物件信息
            beSelectSquare.ItemsDic[(int)LayerCategory.Middle] = beSwitchSquare.ItemsDic[(int)LayerCategory.Middle];
            beSwitchSquare.ItemsDic[(int)LayerCategory.Middle] = tempItem;
            //如果需要回调函数，表示游戏处于交换中，则需要处理消除
            if (NeedCallBack)
            {
                // Eliminations run before beSwitchMidItem.IsSwitching is cleared, so
                // IsSwitchingDone still reports false during this call.
                DealWithEliminatinng(beSelectSquare, beSwitchSquare, NeedResetSwtich, moveUpFinishCallBack, isManual);
            }
            beSwitchMidItem.IsSwitching = false;

                });
    }
    public void SwitchWithSquare(Square square1, Square square2)
    {
        // This is the instant form of the exchange in DealWithItemSwitching: both items' Square
        // links and both squares' middle slots are swapped with no tween or state change.
        Item item1 = square1.ItemsDic[(int)LayerCategory.Middle];
        Item item2 = square2.ItemsDic[(int)LayerCategory.Middle];
        Square tempSquare = square1;
        Item tempItem = square1.ItemsDic[(int)LayerCategory.Middle];
        item1.Square = square2;
        item2.Square = tempSquare;
        //对换两个方块的物件信息
        square1.ItemsDic[(int)LayerCategory.Middle] = square2.ItemsDic[(int)LayerCategory.Middle];
        square2.ItemsDic[(int)LayerCategory.Middle] = tempItem;
    }
    //处理消除的逻辑
    private void DealWithEliminatinng(Square square1, Square square2, bool NeedResetSwitch, MoveUpFinishCallBack moveUpFinishCallBack, bool isManual = false)
    {
        // These are read after the swap, so item1 is the item that now sits on square1.
        Item item1 = square1.ItemsDic[(int)LayerCategory.Middle];
        Item item2 = square2.ItemsDic[(int)LayerCategory.Middle];
        ColorMatchEliminateType matchType1 = ColorMatchEliminateType.None;
        ColorMatchEliminateType matchType2 = ColorMatchEliminateType.None;
        List<Square> matchSquares1 = null;
        List<Square> matchSquares2 = null;
        //道具消除类型
        ToolEliminateType toolEliminateType = ToolEliminateType.None;
        Square referenceSquare = null;
        // If either item is a tool, a move is spent right away, even if the result below turns out
        // to be nothing.
        if (item1.ItemData.Type == (int)ItemCategory.Tool || item2.ItemData.Type == (int)ItemCategory.Tool)
        {
            CurRemainMoves--;
            //两个方块中双道具
            if (item1.ItemData.Type == (int)ItemCategory.Tool && item2.ItemData.Type == (int)ItemCategory.Tool)
            {
                // Any mix of row and column tools gives H_V. square2 is the reference for H_V,
                // Bomb_Bomb, H_Bomb and V_Bomb, while the ball pairs leave referenceSquare null.
                if ((item1.ItemData.ID == ItemID.RowTool || item1.ItemData.ID == ItemID.ColTool) &&
                      (item2.ItemData.ID == ItemID.RowTool || item2.ItemData.ID == ItemID.ColTool))
                {
                    toolEliminateType = ToolEliminateType.H_V;
                    referenceSquare = square2;
                }
                else if (item1.ItemData.ID == ItemID.BombTool && item2.ItemData.ID == ItemID.BombTool)
                {
                    toolEliminateType = ToolEliminateType.Bomb_Bomb;
                    referenceSquare = square2;
                }
                else if (item1.ItemData.ID == ItemID.ColorBall && item2.ItemData.ID == ItemID.ColorBall)
                {
                    toolEliminateType = ToolEliminateType.Ball_Ball;
                }
                else if ((item1.ItemData.ID == ItemID.RowTool && item2.ItemData.ID == ItemID.BombTool) ||
                    (item1.ItemData.ID == ItemID.BombTool && item2.ItemData.ID == ItemID.RowTool))
                {
                    toolEliminateType = ToolEliminateType.H_Bomb;
                    referenceSquare = square2;
                }
                else if ((item1.ItemData.ID == ItemID.ColTool && item2.ItemData.ID == ItemID.BombTool) ||
                    (item1.ItemData.ID == ItemID.BombTool && item2.ItemData.ID == ItemID.ColTool))
                {
                    toolEliminateType = ToolEliminateType.V_Bomb;
                    referenceSquare = square2;
                }
                else if ((item1.ItemData.ID == ItemID.RowTool && item2.ItemData.ID == ItemID.ColorBall) ||
                    (item1.ItemData.ID == ItemID.ColorBall && item2.ItemData.ID == ItemID.RowTool))
                {
                    toolEliminateType = ToolEliminateType.H_Ball;
                }
                else if ((item1.ItemData.ID == ItemID.ColTool && item2.ItemData.ID == ItemID.ColorBall) ||
                    (item1.ItemData.ID == ItemID.ColorBall && item2.ItemData.ID == ItemID.ColTool))
                {
                    toolEliminateType = ToolEliminateType.V_Ball;
                }
                else if ((item1.ItemData.ID == ItemID.BombTool && item2.ItemData.ID == ItemID.ColorBall) ||
                    (item1.ItemData.ID == ItemID.ColorBall && item2.ItemData.ID == ItemID.BombTool))
                {
                    toolEliminateType = ToolEliminateType.Bomb_Ball;
                }
            }
            else
            {
                // With one tool, the plain item's match is still computed. The tool's own square
                // becomes the reference, except for a color ball, whose reference is the other
                // square so its color can be used.
                if (item1.ItemData.Type != (int)ItemCategory.Tool)
                {
                    matchType1 = GetSquareColorMatchEliminateType2(square1, out matchSquares1);
                    if (item2.ItemData.ID == ItemID.RowTool)
                    {
                        toolEliminateType = ToolEliminateType.H;
                        referenceSquare = square2;
                    }
                    else if (item2.ItemData.ID == ItemID.ColTool)
                    {
                        toolEliminateType = ToolEliminateType.V;
                        referenceSquare = square2;
                    }
                    else if (item2.ItemData.ID == ItemID.BombTool)
                    {
                        toolEliminateType = ToolEliminateType.Bomb;
                        referenceSquare = square2;
                    }
                    else if (item2.ItemData.ID == ItemID.ColorBall)
                    {
                        toolEliminateType = ToolEliminateType.Ball;
                        referenceSquare = square1;
                        if (referenceSquare.IsHaveItem((int)LayerCategory.Middle)
                            &&referenceSquare.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.Lock)
                        {
                            // A color ball swapped with a Lock cancels the effect. With every type
                            // None, the swap falls to the swap-back branch when NeedResetSwitch is
                            // set.
                            toolEliminateType = ToolEliminateType.None;
                            matchType1 = ColorMatchEliminateType.None;
                            matchType2 = ColorMatchEliminateType.None;
                        }
                    }
                }
                if (item2.ItemData.Type != (int)ItemCategory.Tool)
                {
                    matchType2 = GetSquareColorMatchEliminateType2(square2, out matchSquares2);
                    if (item1.ItemData.ID == ItemID.RowTool)
                    {
                        toolEliminateType = ToolEliminateType.H;
                        referenceSquare = square1;
                    }
                    else if (item1.ItemData.ID == ItemID.ColTool)
                    {
                        toolEliminateType = ToolEliminateType.V;
                        referenceSquare = square1;
                    }
                    else if (item1.ItemData.ID == ItemID.BombTool)
                    {
                        toolEliminateType = ToolEliminateType.Bomb;
                        referenceSquare = square1;
                    }
                    else if (item1.ItemData.ID == ItemID.ColorBall)
                    {
                        toolEliminateType = ToolEliminateType.Ball;
                        referenceSquare = square2;
                        if(referenceSquare.IsHaveItem((int)LayerCategory.Middle)
                            &&referenceSquare.ItemsDic[(int)LayerCategory.Middle].ID == ItemID.Lock)
                        {
                            toolEliminateType = ToolEliminateType.None;
                            matchType1 = ColorMatchEliminateType.None;
                            matchType2 = ColorMatchEliminateType.None;
                        }
                    }
                }

            }
        }
        else    //处理正常交换
        {
            // In a normal swap a move is spent only if either side matches or an Unclearable item
            // ends up on an exit square.
            matchType1 = GetSquareColorMatchEliminateType2(square1, out matchSquares1);
            matchType2 = GetSquareColorMatchEliminateType2(square2, out matchSquares2);
            if ((matchType1 != ColorMatchEliminateType.None) || (matchType2 != ColorMatchEliminateType.None)  //正常交换 检测如果可以消除
                || ((square1.IsExit && (square1.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Unclearable)) ||
                (square2.IsExit && (square2.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Unclearable))))
            {
                CurRemainMoves--;
            }
        }

        // Tool effects are started before the exit check and before color matches are processed.
        if (toolEliminateType != ToolEliminateType.None) //如果可以合成道具
        {
            if (!isNewRound)
            {
                isNewRound = true;
            }

            ToolEliminateInfo toolEliminateInfo = new ToolEliminateInfo();
            toolEliminateInfo.toolEliminateType = toolEliminateType;
            toolEliminateInfo.ReferenceSquare = referenceSquare;
            toolEliminateInfo.beSelectSquare = square1;
            toolEliminateInfo.beSwitchSquare = square2;
            ProcessToolEliminating(toolEliminateInfo);
        }

        bool isRevolving = false;
        // An Unclearable middle item on an exit square is destroyed. Only one square is handled,
        // checking square1 first, and isRevolving stops the swap back.
        if (square1.IsExit && square1.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Unclearable)   
        {
            isUpdated = false;
            isRevolving = true;
            square1.ItemsDic[(int)LayerCategory.Middle].Destroy();
        }
        else if (square2.IsExit && square2.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Unclearable)
        {
            isUpdated = false;
            isRevolving = true;
            square2.ItemsDic[(int)LayerCategory.Middle].Destroy();
        }

        // Hit rises once per swap, whether one side matched or both did.
        if (matchType1 != ColorMatchEliminateType.None || matchType2 != ColorMatchEliminateType.None)//四消或五消则合成道具
        {
            if (!isNewRound)
            {
                isNewRound = true;
            }
            isUpdated = false;
            Hit++;
            if (matchType1 != ColorMatchEliminateType.None)
                ProvessColorMatchEliminating(matchType1, matchSquares1, square1, isManual);
            if (matchType2 != ColorMatchEliminateType.None)
                ProvessColorMatchEliminating(matchType2, matchSquares2, square2, isManual);
        }
        else if (matchType1 == ColorMatchEliminateType.None && matchType2 == ColorMatchEliminateType.None //正常交换，否则需要检测方块之间是否已有过合成
            && toolEliminateType == ToolEliminateType.None && !isRevolving)
        {
            // The swap back uses NeedCallBack false, so it ends in Playing without another
            // elimination pass; selection and count are also cleared.
            if (NeedResetSwitch) //如果需要重新交换
            {
                DealWithItemSwitching(square1, square2, false);
                m_MGame.AudioSourceSystem.PlayAudio("NotEliminate", 1);
                curSelectedSquare = null;
                selectingSquare = null;
                count = 0;
            }
            else
            {
                // With no swap back requested, the callback runs only if no fall or destroy pass
                // has taken over the state.
                if (GameState != GameState.Falling && GameState != GameState.Destroying && moveUpFinishCallBack != null)
                {
                    moveUpFinishCallBack(square2);
                }
            }
        }
    }
    //处理颜色匹配消除，批匹配指棋盘上三消、四消和五消的情况
    private void ProvessColorMatchEliminating(ColorMatchEliminateType matchType, List<Square> matchSquares, Square squareOfNewItem, bool isManual = false)
    {
        if (!FirstEliminateHappened)//FirstEliminateHappened = false;处理消除之前,at first round, teach everyone to eliminate item.
        {
            FirstEliminateHappened = true;
        }
        GenItemInfo itemInfo = new GenItemInfo(); //产品信息
        switch (matchType)
        {
            // Three in a row makes no new item, four horizontal makes a ColTool, four vertical a
            // RowTool, five in a line a ColorBall, and a T or L shape a BombTool.
            case ColorMatchEliminateType.ThreeMatch://三消时，不需要生成新方块
                itemInfo = null;
                break;
            case ColorMatchEliminateType.FourMatch_H:
                itemInfo.ID = ItemID.ColTool;
                break;
            case ColorMatchEliminateType.FourMatch_V:
                itemInfo.ID = ItemID.RowTool;
                break;
            case ColorMatchEliminateType.FiveMatch_HOrV:
                itemInfo.ID = ItemID.ColorBall;
                break;
            case ColorMatchEliminateType.FiveMatch_TOrL:
                itemInfo.ID = ItemID.BombTool;
                break;
        }
        if (itemInfo != null)
        {
            itemInfo.square = squareOfNewItem;
        }
        // The state is set to Tweening before any crash, effect or slide starts.
        GameState = GameState.Tweening;
        if (matchType == ColorMatchEliminateType.ThreeMatch)
        {
            // A three-match is sorted by ascending Col when its first two squares share a row, and
            // by ascending Row when they share a column.
            if (matchSquares[0].Row == matchSquares[1].Row)
            {
                //排序
                matchSquares.Sort((Square square1, Square square2) =>
                {
                   return square1.Col.CompareTo(square2.Col);//returns -1 means square1 < square2
                });
            }
            else if (matchSquares[0].Col == matchSquares[1].Col)
            {
                matchSquares.Sort((Square square1, Square square2) =>
                {
                    return square1.Row.CompareTo(square2.Row);
                });
            }
        }
        // 如果是纯三消：直接触发方块自身破碎
        if (itemInfo == null)
        {
            // For a plain three-match each square crashes in place. A top item is hit instead of
            // the middle item, and the bottom effect plays only when the middle item's Type is not
            // 2, its HP is 1 and a bottom item exists.
            foreach (Square Square in matchSquares)
            {
                if (Square.IsHaveItem((int)LayerCategory.Top))  // 如果三消范围内包含顶层物件
                { 
                    Square.ItemsDic[(int)LayerCategory.Top].PlayItemEliminatingSound();  // 播放顶层物件消除声音
                    MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect(Square.ItemsDic[(int)LayerCategory.Top].GetEffectName(), Square.transform.position); // 播放顶层物件消除特效
                    Square.OnInternalCrash(EliminateScoreWieghtType.Match); // 方块自身破碎
                }
                else if (Square.IsHaveItem((int)LayerCategory.Middle))  // 如果三消范围内包含消除块
                {  
                    if (Square.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != 2 && Square.ItemsDic[(int)LayerCategory.Middle].HP == 1
                            && Square.IsHaveItem((int)LayerCategory.Bottom)) // 播放底层物件消除声音
                    {
                        Square.ItemsDic[(int)LayerCategory.Bottom].PlayItemEliminatingSound();
                        MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect(Square.ItemsDic[(int)LayerCategory.Bottom].GetEffectName(), Square.transform.position);
                    }
                    Square.OnInternalCrash(EliminateScoreWieghtType.Match);   // type Match方块自身破碎
                    // The crash may have removed the middle item, so its sound and effect are
                    // guarded.
                    if (Square.ItemsDic[(int)LayerCategory.Middle] != null)  // 播放核心层物件消除声音
                    {
                        Square.ItemsDic[(int)LayerCategory.Middle].PlayItemEliminatingSound();
                        MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect(Square.ItemsDic[(int)LayerCategory.Middle].GetEffectName(), Square.transform.position);
                    }
                    // Neighbors of every middle-layer crash are checked as well, with the match
                    // list passed along.
                    CheckNeighbors(Square, matchSquares);//检测周围方块
                }
            }
        } else  
        { 
            // RowTool gives V and ColTool gives H. A bomb's direction comes from
            // GetGenBombEffectDir2, and a color ball uses H if its first two match squares share a
            // row, otherwise V. H is the default.
            SynthetiseDir synthetiseDir = SynthetiseDir.H;
            if (itemInfo.ID == ItemID.RowTool)
                synthetiseDir = SynthetiseDir.V;
            else if (itemInfo.ID == ItemID.ColTool)
                synthetiseDir = SynthetiseDir.H;
            else if (itemInfo.ID == ItemID.BombTool)
                synthetiseDir = GetGenBombEffectDir2(matchSquares, squareOfNewItem);
            else if (itemInfo.ID == ItemID.ColorBall)
            {
                if (matchSquares[0].Row == matchSquares[1].Row)
                {
                    synthetiseDir = SynthetiseDir.H;
                }
                else
                {
                    synthetiseDir = SynthetiseDir.V;
                }
            }
            if (squareOfNewItem != null)
            {
                m_MGame.EffectSystem.PlaySynthetiseEffect(squareOfNewItem.transform.position, synthetiseDir);
            }
            m_MGame.AudioSourceSystem.PlayAudio("ToolGenerate", 1); 
            foreach (Square Square in matchSquares)
            {
                if (Square.IsHaveItem((int)LayerCategory.Top)) 
                {  
                    Square.ItemsDic[(int)LayerCategory.Top].PlayItemEliminatingSound();
                    MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect(Square.ItemsDic[(int)LayerCategory.Top].GetEffectName(), Square.transform.position);
                    Square.OnInternalCrash(EliminateScoreWieghtType.Match);
                }
                else if (Square.IsHaveItem((int)LayerCategory.Middle))
                {
                    // Without a square for the new item, middle items are skipped, but top items
                    // above still crash.
                    if (squareOfNewItem == null)
                        continue;
                    if (Square.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != 2 && Square.ItemsDic[(int)LayerCategory.Middle].HP == 1
                            && Square.IsHaveItem((int)LayerCategory.Bottom))
                    { 
                        Square.ItemsDic[(int)LayerCategory.Bottom].PlayItemEliminatingSound();
                        MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect(Square.ItemsDic[(int)LayerCategory.Bottom].GetEffectName(), Square.transform.position);
                    }
    
                    // Each middle item slides to the new item's square in 0.05s while fading to
                    // 0.8 alpha. IsTweening stays true until the slide completes and the square
                    // crashes with itemInfo, so IsTweeningDone reports false until then.
                    Square.ItemsDic[(int)LayerCategory.Middle].IsTweening = true;
                    Square.SetSquareHighLight();
                    Sequence squenece = DOTween.Sequence();
                    Tweener tweener = Square.ItemsDic[(int)LayerCategory.Middle].transform.DOMove(squareOfNewItem.transform.position, 0.05f).OnComplete(delegate ()
                    {
                        //修复消除块出现null问题
                        if (Square.ItemsDic[(int)LayerCategory.Middle] != null)
                            Square.ItemsDic[(int)LayerCategory.Middle].IsTweening = false;
                        Square.OnInternalCrash(EliminateScoreWieghtType.Match, itemInfo);
                    }); 
                    Tweener tweener2 = Square.ItemsDic[(int)LayerCategory.Middle].Renderer.DOFade(0.8f, 0.075f);
                    squenece.Append(tweener);
                    squenece.Join(tweener2);
                    squenece.Play();
    
                    CheckNeighbors(Square, matchSquares);
                }
            }

            // ManualGenToolTimes counts tools made by manual swaps. The package tool is triggered
            // only on exactly the second one: the first sets it to 1, the second to 2 and
            // triggers, and a third reaches 3 and does not.
            bool validity = false;
            if (isManual)
            {
                ManualGenToolTimes++;
                validity = true;
            }
            if (ManualGenToolTimes == 2 && validity)
            {
                PackgeGenPos = squareOfNewItem.transform.position;
                m_MGame.MainPanelUI.DealWithPackgeTool();
            }
        }
    }

    /// <summary>
    /// Returns the side of centerSquare on which dirSquare lies. Example: center (4,2) with dir
    /// (3,2) gives Up and dir (5,2) gives Down; center col 2 with dir col 1 in the same row gives
    /// Left. Squares sharing neither row nor column give None.
    /// </summary>
    private SynthetiseDir MakeSureSynDir(Square centerSquare, Square dirSquare)
    {
        SynthetiseDir synthetiseDir = SynthetiseDir.None;
        if (centerSquare.Col == dirSquare.Col)
        {
            if (centerSquare.Row > dirSquare.Row)
            {
                synthetiseDir = SynthetiseDir.Up;
            }
            else
            {
                synthetiseDir = SynthetiseDir.Down;
            }
        }
        else if (centerSquare.Row == dirSquare.Row)
        {
            if (centerSquare.Col > dirSquare.Col)
            {
                synthetiseDir = SynthetiseDir.Left;
            }
            else
            {
                synthetiseDir = SynthetiseDir.Right;
            }
        }
        Debug.Log("T型炸弹合成特效方向===" + synthetiseDir);
        return synthetiseDir;
    }
}
