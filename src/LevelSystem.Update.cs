/*
 * Runs the level's per-frame loop and the logic around it. Update consumes a one-time
 * initialization flag to build the board, drives a state machine through falling, cascade matches,
 * destroying and tweening, and applies a pending tool once a target square is set. Eliminations
 * flow into RecycleVariableItemToPool, which detaches and pools the item and counts it toward the
 * collection targets in targetNumDic. GetAllMatch builds the list of colour matches, merging
 * overlapping ones, and chooses where a special item spawns. The SelectingSquare setter and the
 * direction helpers play press animations while the player drags across squares.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Newtonsoft.Json;
using Spine;
using UnityEngine.UI;

/// <summary>
/// 关卡系统，负责管理游戏关卡的核心逻辑，包括关卡初始化、方块生成与管理、消除机制、
/// 工具使用、目标收集、游戏状态控制等核心玩法功能，是游戏主循环的核心实现模块。
/// </summary>
public partial class LevelSystem : IGameSystem
{
    /// <summary>
    /// 处理需要收集目标的触发逻辑，当物品被消除时检查是否满足目标收集条件
    /// 物品分类，1：钻石，2：春蕾动物，3：动物形状，4：收集物品。
    /// </summary>
    /// <param name="item">被消除的物品对象</param>
    private void DealCollectTargets(Item item)
    {
        // The keys are copied into a list first so that writing targetNumDic[target] inside the
        // loop does not disturb an enumeration of the dictionary itself.
        var keyArr = new List<Target>(targetNumDic.Keys);

        // One eliminated item may count toward several targets, because every matching target is
        // checked and each one's counter is lowered by one.
        foreach (var target in keyArr)
        {
            // Plain pieces count toward targets of the same colour. All other pieces count
            // toward targets with the same item ID.
            if (item.ItemData.Type == (int)ItemCategory.Piece)
            {
                if (target.color == item.Color)
                {
                    // The counter stops at zero. Extra matching items after a target is complete
                    // change nothing and send no event.
                    if (targetNumDic[target] > 0)
                    {
                        targetNumDic[target]--;
                        NotifyGameEvent(target,item.gameObject);
                    }
                }
            }
            else
            {
                // Targets whose itemID is 100 are not matched by item ID. They go through their
                // bear-square map instead, and only when the eliminated item's ID is 10.
                if (target.itemID != 100)
                {
                    if (target.itemID == item.ID)
                    {
                        if (targetNumDic[target] > 0)
                        {
                            targetNumDic[target]--;
                            NotifyGameEvent(target,item.gameObject);
                        }
                    }
                }
                else
                {
                    //熊
                    if(item.ID == 10)
                    {
                        // GetFindedBears marks each newly uncovered bear, so one elimination can
                        // complete several bears at once. Each of them lowers the counter and
                        // sends its own event with its own bear object.
                        var findedBears = GetFindedBears(target);
                        for (int i = 0; i < findedBears.Count; i++)
                        {
                            if (targetNumDic[target] > 0)
                            {
                                targetNumDic[target]--;
                                NotifyGameEvent(target,findedBears[i].bearObj);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// 获取已找到的熊列表，检查所有未找到的熊是否满足收集条件
    /// </summary>
    /// <param name="bearTarget">熊目标对象</param>
    /// <returns>已找到的熊列表</returns>
    private List<Bear> GetFindedBears(Target bearTarget)
    {
        // A bear counts as found once none of its squares holds a bottom-layer item. The isFinded
        // flag makes each bear count only once across all later calls.
        var findedBears = new List<Bear>();
        var bearArr = new List<Bear>(bearTarget.bearSquareDic.Keys);
        foreach (var bear in bearArr)
        {
            // Bears already found are skipped, so repeated eliminations never count the same bear
            // twice.
            if (bear.isFinded)
            {
                continue;
            }
            else
            {
                var squareArr = bearTarget.bearSquareDic[bear];
                var clearCount = 0;

                for (int k = 0; k < squareArr.Count; k++)
                {
                    // Only the bottom layer is tested. Items in the middle or top layers over a
                    // bear's square do not block it from being found.
                    var isHave = squareArr[k].IsHaveItem((int)LayerCategory.Bottom);
                    if (!isHave)
                    {
                        clearCount++;
                    }
                }

                // Example: a bear on 4 squares with 3 clear gives clearCount 3, which is not 4, so
                // it stays hidden until the last square is cleared.
                if (clearCount == squareArr.Count)
                {
                    bear.isFinded = true;
                    findedBears.Add(bear);
                }
            }
        }

        return findedBears;
    }

    /// <summary>
    /// 通知游戏事件系统，触发目标变化事件
    /// </summary>
    /// <param name="target">变化的目标对象</param>
    /// <param name="targetObj">目标对象节点，用于定位特效掉落位置</param>
    private void NotifyGameEvent(Target target, GameObject targetObj)
    {
        // remainNum is read after the caller has lowered the counter, so listeners receive the
        // count still needed after this item.
        var gameEvent = new GameEvent();
        gameEvent.eventType = GameEventType.TargetChange;

        var targetEventData = new CollectTargetEventData();
        targetEventData.target = target;
        // For the target with itemID 100 the whole bear object is passed along. For other targets
        // only the world position of the eliminated item is sent, as the reference point for the
        // effect.
        targetEventData.remainNum = targetNumDic[target];
        //熊的目标
        if (target.itemID == 100)
        {
            //如果是熊目标，则传入熊节点用于定位
            targetEventData.bearObj = targetObj;
        }
        else
        {
            // targetObj is dereferenced here, so callers must pass a live object for any target
            // that is not the bear target.
            targetEventData.refPos = targetObj.transform.position;

        }
        gameEvent.eventData = targetEventData;
        MatchGameSubSystemMgr.Instance.NotifyGameEvent(gameEvent);
    }

    /// <summary>
    /// 将物品回收到对象池中复用，同时处理物品的状态重置和相关联的方块更新
    /// </summary>
    /// <param name="item">要回收的物品对象</param>
    /// <param name="newItemGenInfo">新物品生成信息，用于回收后在相同位置生成新物品</param>
    /// <param name="needCheck">是否需要处理目标收集检查</param>
    public void RecycleVariableItemToPool(Item item , GenItemInfo newItemGenInfo = null , bool needCheck = true)
    {
        // The item is unlinked from its square before anything else. The square's slot for the
        // item's layer is cleared, so the square reports that layer as empty from now on.
        var fromSquare = item.Square;
        item.Square = null;
        if (fromSquare != null)
        {
            fromSquare.ItemsDic[item.ItemData.Layer] = null;
        }

        // Target counting runs before the item is reset and deactivated, while its ID and colour
        // still hold the values it had when it was eliminated. Pass needCheck as false to recycle
        // without any target progress.
        if (needCheck)
        {
            DealCollectTargets(item);
        }

        // The item is reset to a hidden, non-destroying state at scale 0.4 before it is pooled.
        // Whoever takes it out of the pool gets it in that state.
        item.IsDestroying = false;
        item.transform.localScale = new Vector3(0.4f , 0.4f , 0.4f);
        item.gameObject.SetActive(false);

     
        // The pool is keyed by item ID, and the list for an ID is created the first time an item
        // with that ID is recycled.
        if (itemPoolDic.ContainsKey(item.ID))
        {
            itemPoolDic[item.ID].Add(item);
        }
        else
        {
            var addItemList = new List<Item>();
            addItemList.Add(item);
            itemPoolDic.Add(item.ID , addItemList);
        }

        // A replacement item is generated only when the gen info names the square the recycled
        // item came from. Generation starts with the state set to Tweening, so the loop waits for
        // its animation.
        if (newItemGenInfo != null)
        {
            if (fromSquare == newItemGenInfo.square)
            {
                GameState = GameState.Tweening;
                GenNewItemAtTargetSquare(newItemGenInfo,true);
            }
        }

    }

    /// <summary>
    /// 释放LevelSystem实例的所有资源，包括引用和集合，防止内存泄漏
    /// </summary>
    public override void Release()
    {
        // Release drops every board reference and collection, destroys the level's root object and
        // removes the timer. Collections are cleared before being nulled, and null checks let
        // Release run even if some were never created.
        startPos = null;
        SquaresRoot = null;
        ItemsRoot = null;
        LevelMaskTran = null;
        ItemMask = null;
        BarsRoot = null;
        GateWaysRoot = null;
        ExitsRoot = null;
        BordersRoot = null;
        SelectPrompt = null;

        // Destroying LevelObj removes the whole board hierarchy from the scene. The root
        // references above are only nulled, not destroyed one by one.
        Object.Destroy(LevelObj);
        squareArr = null;

        if (createrList != null)
        {
            createrList.Clear();
            createrList = null;
        }
      

        if (itemPoolDic != null)
        {
            itemPoolDic.Clear();
            itemPoolDic = null;
        }

        if(itemDataDic != null)
        {
            itemDataDic.Clear();
            itemDataDic = null;
        }

        if(GlobalMatchMap != null)
        {
            GlobalMatchMap.Clear();
            GlobalMatchMap = null;
        }

        randToolGenerator = null;

        curSelectedSquare = null;
        targetSquare = null;

        if(RoadSquareDic != null)
        {
            RoadSquareDic.Clear();
            RoadSquareDic = null;
        }
       
        if(pieDic != null)
        {
            pieDic.Clear();
            pieDic = null;
        }

        if(targetNumDic != null)
        {
            targetNumDic.Clear();
            targetNumDic = null;
        }

        if(guideSquareList != null)
        {
            guideSquareList.Clear();
            guideSquareList = null;
        }

        if(timer != null)
        {
            timer.Remove();
        }
    }

    /// <summary>
    /// 游戏循环处理
    /// </summary>
    public override void Update()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            GameState = GameState.Playing;
        }

        // IsInitialized works as a one-shot signal. It is reset at once, so the probability
        // generator, guide mode and board are built only once per time the flag is raised.
        if (m_MGame.IsInitialized)
        {
            m_MGame.IsInitialized = false;
            //初始化物品概率生成器
            itemProbGenerator = new ItemProbGenerator(m_MGame.DM.curLevelData);
            // Guide mode is switched on only when the level data sets guideEnable to 1. Here it is
            // never switched off.
            if (m_MGame.DM.curLevelData.guideEnable == 1)
            {
                isGuiding = true;
            }
            GenerateSquareAndItems();
        }

        // The state machine runs every frame before any tool handling. A tool applied later in
        // this frame changes state that is only seen on the next frame.
        HandleGameState(GameState);

        // A tool runs only when all three hold: a tool was chosen through ProcessUseTool, a target
        // square has been set, and no earlier tool is still running (isUsing).
        if (curUsingTool > 0 && TargetSquare != null && !isUsing)
        {
            m_MGame.GuideMaskPanelUI.Hide(isGuiding);
            //妖精施法开启
            BattleFairyController.Instance.PlayGameFairyAni(FairyGameState.Conjure , OnFairyConjureAniCallBack);
            if (curUsingTool == (int)ToolId.Hamer)
            {
                ProcessHamerToolEliminating();
            }
            else if (curUsingTool == (int)ToolId.Boom)
            {
                ProcessBombToolEliminating();
            }
            else if (curUsingTool == (int)ToolId.Ball)
            {
                ProcessBallToolEliminating();
            }

            // curUsingTool is reset after dispatch, so each selection is applied once. An ID that
            // matches none of the three tools is cleared without any effect.
            curUsingTool = -1;
        }

    }

    /// <summary>
    /// Runs when the fairy's conjure animation ends and returns the fairy to its idle loop, ready
    /// for the next cast.
    /// </summary>
    private void OnFairyConjureAniCallBack(Spine.TrackEntry trackEntry)
    {
        //妖精施法继续呼吸，开启下一轮施法
        BattleFairyController.Instance.PlayGameFairyAni(FairyGameState.Idle);
    }

    /// <summary>
    /// 处理当前游戏状态，根据状态执行相应的游戏逻辑
    /// </summary>
    /// <param name="curGameState">当前游戏状态</param>
    private void HandleGameState(GameState curGameState)
    {
        // After a move the states run in a cycle: Destroying waits for destroy animations,
        // Tweening waits for tweens, Falling waits for drops and then checks for cascades. When
        // none remain the outcome decides whether play resumes. Switching, Over and Win do nothing
        // here, so some other code has to leave those states.
        switch (curGameState)
        {
            // Only in the Playing state is player input read. Every other state ignores input
            // until the cycle returns here.
            case GameState.Playing:
                HandleInput();
                break;
            case GameState.Switching:
                break;
            case GameState.Tweening:
                // While a tool animation is playing, the board stays in Tweening even when every
                // item has finished, so falling cannot begin under the tool effect.
                var allItemArrForTweening = GetAllItems();
                if (!ToolAniIsPlaying)
                {
                    if (IsTweeningDone(allItemArrForTweening) && IsDestroyingDone(allItemArrForTweening))
                    {
                        GameState = GameState.Falling;
                    }
                }
                break;
            // Destroying moves on to Tweening, not straight to Falling. Tweening then checks again
            // that the destroys are done and that no tool animation is playing.
            case GameState.Destroying:
                var allItems = GetAllItems();
                if (IsDestroyingDone(allItems))
                {
                    GameState = GameState.Tweening;
                }
                break;
            case GameState.Falling:
                // Only middle-layer items take part in falling, so this check ignores items in
                // other layers.
                var allItemArr = GetAllMiddleLayerItems();
                if (IsFallingDone(allItemArr))
                {
                    // A cascade match found after the board has settled starts another Destroying,
                    // Tweening, Falling round. The loop repeats until the board has no matches.
                    if (ProcessGlobalColorMatchEliminating())
                    {
                        GameState = GameState.Destroying;
                    }
                    else
                    {
                        // When there are no matches, the first time this is reached it passes once
                        // through Update, which returns at once to Tweening. The outcome checks
                        // below run only while isUpdated is true.
                        if (!isUpdated)
                        {
                            isUpdated = true;
                            GameState = GameState.Update;
                        }
                        else
                        {
                            // On a win with isContinuousTrigger still false, the flag is set, the
                            // random H/V tool count is computed and the state moves to Matching.
                            // If the flag is already true, play resumes instead.
                            if (CheckIsWin())
                            {
                                if (!isContinuousTrigger)
                                {
                                    isContinuousTrigger = true;
                                    randGenHVCount = GetRandGenHVToolCount();
                                    GameState = GameState.Matching;
                                }
                                else
                                {
                                    GameState = GameState.Playing;
                                }
                            }
                            else
                            {
                                // Special items are handled once per round. isNewRound is set by
                                // tool use, and this branch clears it. The state is left as
                                // Falling, so the next frame runs this check again unless
                                // DealWithSpeicalItems changes the state.
                                if (FirstEliminateHappened)
                                {
                                    if (isNewRound)
                                    {
                                        isNewRound = false;
                                        DealWithSpeicalItems();
                                    }
                                    else
                                    {
                                        GameState = GameState.Playing;
                                    }
                                }
                                else
                                {
                                    GameState = GameState.Playing;
                                }
                            }
                        }
                    }
                }
                break;
            case GameState.ReSwitching:
                // ReSwitching waits until the middle-layer items have finished moving back from a
                // swap, then returns to Playing.
                var allItemsMid = GetAllMiddleLayerItems();
                if(IsSwitchingDone(allItemsMid))
                {
                    GameState = GameState.Playing;
                }
                break;
            // Update is a pass-through state. It only sends the board back to Tweening for one
            // more wait before the outcome is checked.
            case GameState.Update:
                GameState = GameState.Tweening;

                break;
            case GameState.Over:
                break;
            case GameState.Win:
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// 检查关卡限制条件是否仍然有效，包括剩余移动次数和时间是否充足
    /// </summary>
    /// <returns>如果限制条件仍有效返回true，否则返回false</returns>
    private bool CheckLimitConditionVariable()
    {
        // A nonzero moves value makes the level move-limited, and the limit then ends only when
        // CurRemainMoves reaches 0. Otherwise the level is treated as timed and ends when TimeOver
        // is set. Example: moves 20 with 0 remaining gives false, and moves 0 with TimeOver false
        // gives true.
        var isLimitValid = true;
        if (m_MGame.DM.curLevelData.moves != 0)
        {
            if (CurRemainMoves == 0)
            {
                isLimitValid = false;
            }
        }
        else
        {
            if (TimeOver)
            {
                isLimitValid = false;
            }
        }
        return isLimitValid;
    }

    /// <summary>
    /// 处理时间耗尽的情况，检查是否满足胜利条件或继续游戏
    /// </summary>
    public void DealWithTimeOver()
    {
        // TimeOver is set before the win check so later limit checks see the time as spent.
        // Without a win the state becomes Continue, not Over.
        TimeOver = true;
        if (CheckIsWin())
        {
            GameState = GameState.Win;
        }
        else
        {
            GameState = GameState.Continue;
        }
    }

    /// <summary>
    /// 蝴蝶的目标选择，按权重层级优先挑选两个方块并标记为蝴蝶目标
    /// </summary>
    /// <returns>被选中的方块列表</returns>
    public List<Square> GetButterflyGoToSquares()
    {
        // Returns zero, one or two squares and marks them IsButterFlyTarget, so a later call
        // leaves them out. Candidates are sorted into three priority pools by the level's
        // butterflyWeightDic and one fallback pool of plain pieces. The second pick is drawn from
        // the same pool or from a lower one.
        var targetSquareList = new List<Square>();
        var squaresAll = GetAllSquares();
        
        // 创建新的列表来按需求排序
        var squaresLayer1 = new List<Square>();  // 1层类型(weight=1)
        var squaresLayer2 = new List<Square>();  // 2层类型(weight=2)
        var squaresLayer3 = new List<Square>();  // 3层类型(weight=3)
        var squaresLayer4 = new List<Square>();  // 其他1层物品

        // 按权重层级对方块分类
        for (int i = 0; i < squaresAll.Count; i++)
        {
            // Any square with a live plain piece that is not already a butterfly target goes into
            // the fallback pool, whatever its other layers hold.
            int itemLayer = 0;
            // The fallback pool only needs a plain piece that is not being destroyed. Unlike the
            // priority pools it does not check HP. A square can be in a priority pool and the
            // fallback pool at the same time.
            itemLayer = squaresAll[i].GetItem(ItemID.Piece);
            if (itemLayer > 0)
            {
                if (!squaresAll[i].ItemsDic[itemLayer].IsDestroying && !squaresAll[i].IsButterFlyTarget)
                {
                    squaresLayer4.Add(squaresAll[i]);
                }
            }
            
            // The weight table maps priority 1 to 3 to an item ID. A square goes into the first
            // priority it qualifies for. The continue keeps it out of lower priorities, but it may
            // also be in the fallback pool.
            if (m_MGame.DM.curLevelData.butterflyWeightDic != null)
            {
                // Each priority key 1 to 3 maps to an item ID. A square qualifies when it has that
                // item with HP above 0, not being destroyed. When butterflyWeightDic is null, only
                // the fallback pool is filled.
                if (m_MGame.DM.curLevelData.butterflyWeightDic.ContainsKey(1))
                {
                    itemLayer = squaresAll[i].GetItem(m_MGame.DM.curLevelData.butterflyWeightDic[1]);
                    if (itemLayer > 0)
                    {
                        if (!squaresAll[i].ItemsDic[itemLayer].IsDestroying &&
                            squaresAll[i].ItemsDic[itemLayer].HP > 0 &&
                            !squaresAll[i].IsButterFlyTarget)
                        {
                            squaresLayer1.Add(squaresAll[i]);
                            // This continue keeps the square out of the lower priority pools. The
                            // fallback pool was already filled above, so the square stays there.
                            continue;
                        }
                    }
                }
                if (m_MGame.DM.curLevelData.butterflyWeightDic.ContainsKey(2))
                {
                    itemLayer = squaresAll[i].GetItem(m_MGame.DM.curLevelData.butterflyWeightDic[2]);
                    if (itemLayer > 0)
                    {
                        if (!squaresAll[i].ItemsDic[itemLayer].IsDestroying &&
                            squaresAll[i].ItemsDic[itemLayer].HP > 0 &&
                            !squaresAll[i].IsButterFlyTarget)
                        {
                            squaresLayer2.Add(squaresAll[i]);
                            continue;
                        }
                    }
                }
                if (m_MGame.DM.curLevelData.butterflyWeightDic.ContainsKey(3))
                {
                    itemLayer = squaresAll[i].GetItem(m_MGame.DM.curLevelData.butterflyWeightDic[3]);
                    if (itemLayer > 0)
                    {
                        if (!squaresAll[i].ItemsDic[itemLayer].IsDestroying &&
                            squaresAll[i].ItemsDic[itemLayer].HP > 0 &&
                            !squaresAll[i].IsButterFlyTarget)
                        {
                            squaresLayer3.Add(squaresAll[i]);
                        }
                    }
                }
            }
            
        }
        
        // Selection order: two random picks from the first pool with at least two squares.
        // Otherwise the single square of the highest non-empty pool is taken first, with no random
        // pick, and a random square from the next non-empty pool follows.
        int randomIndex = 0;
        Square targetSquare = null;
        
        // 按照需求排序选择目标方块
        // 第1目标选择优先级
        if (squaresLayer1.Count >= 2)
        {
            // Random.Range with integers excludes the upper bound, so the index always falls
            // within the list.
            randomIndex = Random.Range(0, squaresLayer1.Count);
            targetSquare = squaresLayer1[randomIndex];
            targetSquareList.Add(targetSquare);
            
            // The first pick is removed before the second draw, so two picks from the same pool
            // are always different squares.
            squaresLayer1.Remove(targetSquare);
            randomIndex = Random.Range(0, squaresLayer1.Count);
            targetSquare = squaresLayer1[randomIndex];
            targetSquareList.Add(targetSquare);
        }
        else if (squaresLayer1.Count > 0)
        {
            // Example: pool 1 holds one square and pool 2 holds three. Pool 1's square is taken,
            // then a random square from pool 2. Pool 3 and the fallback pool are tried only when
            // pool 2 is empty.
            targetSquareList.Add(squaresLayer1[0]);
            if (squaresLayer2.Count >= 1)
            {
                randomIndex = Random.Range(0, squaresLayer2.Count);
                targetSquare = squaresLayer2[randomIndex];
                targetSquareList.Add(targetSquare);
            }
            else if (squaresLayer3.Count >= 1)
            {
                randomIndex = Random.Range(0, squaresLayer3.Count);
                targetSquare = squaresLayer3[randomIndex];
                targetSquareList.Add(targetSquare);
            }
            else if (squaresLayer4.Count > 0)
            {
                randomIndex = Random.Range(0, squaresLayer4.Count);
                targetSquare = squaresLayer4[randomIndex];
                targetSquareList.Add(targetSquare);
            }
        }
        else if (squaresLayer2.Count >= 2)
        {
            randomIndex = Random.Range(0, squaresLayer2.Count);
            targetSquare = squaresLayer2[randomIndex];
            targetSquareList.Add(targetSquare);
            
            squaresLayer2.Remove(targetSquare);
            randomIndex = Random.Range(0, squaresLayer2.Count);
            targetSquare = squaresLayer2[randomIndex];
            targetSquareList.Add(targetSquare);
        }
        else if (squaresLayer2.Count > 0)
        {
            targetSquareList.Add(squaresLayer2[0]);
            if (squaresLayer3.Count >= 1)
            {
                randomIndex = Random.Range(0, squaresLayer3.Count);
                targetSquare = squaresLayer3[randomIndex];
                targetSquareList.Add(targetSquare); 
            }
            else if (squaresLayer4.Count > 0)
            {
                randomIndex = Random.Range(0, squaresLayer4.Count);
                targetSquare = squaresLayer4[randomIndex];
                targetSquareList.Add(targetSquare);
            }
        }
        else if (squaresLayer3.Count >= 2)
        {
            randomIndex = Random.Range(0, squaresLayer3.Count);
            targetSquare = squaresLayer3[randomIndex];
            targetSquareList.Add(targetSquare);
            
            squaresLayer3.Remove(targetSquare); 
            randomIndex = Random.Range(0, squaresLayer3.Count);
            targetSquare = squaresLayer3[randomIndex];
            targetSquareList.Add(targetSquare);
        }
        else if (squaresLayer3.Count > 0)
        {
            targetSquareList.Add(squaresLayer3[0]);
            if (squaresLayer4.Count > 0)
            {
                randomIndex = Random.Range(0, squaresLayer4.Count);
                targetSquare = squaresLayer4[randomIndex];
                targetSquareList.Add(targetSquare);
            }
        }
        else if (squaresLayer4.Count > 0)
        {
            // When no priority pool has a candidate, up to two different fallback squares are
            // picked. With one plain piece on the board only one square is returned.
            randomIndex = Random.Range(0, squaresLayer4.Count);
            targetSquare = squaresLayer4[randomIndex];
            targetSquareList.Add(targetSquare);
            
            squaresLayer4.Remove(targetSquare); 
            if (squaresLayer4.Count > 0)
            {
                randomIndex = Random.Range(0, squaresLayer4.Count);
                targetSquare = squaresLayer4[randomIndex];
                targetSquareList.Add(targetSquare);
            }
        }

        // Marking the chosen squares here is what lets a second call in the same round pick
        // different squares.
        for (int i = 0 ; i < targetSquareList.Count ; i++)
        {
            targetSquareList[i].IsButterFlyTarget = true;
        }
        
        return targetSquareList;
    }

    /// <summary>
    /// 检查关卡是否通过，判断是否满足胜利条件（分数达标或目标全部收集完成）
    /// </summary>
    /// <returns>如果通过关卡返回true，否则返回false</returns>
    public bool CheckIsWin()
    {
        // Levels with a nonzero scoreTarget are won on score alone, and their collection targets
        // are ignored. Example: a target of 5000 is met once CurTotalScore reaches 5000.
        var isWin = false;
        if (m_MGame.DM.curLevelData.scoreTarget != 0)
        {
            if (CurTotalScore >= m_MGame.DM.curLevelData.scoreTarget)
            {
                isWin = true;
            }
        }
        else
        {
            // With no score target and an empty targetList the level is never won by this check.
            if (m_MGame.DM.curLevelData.targetList.Count != 0)
            {
                var finishCount = 0;
                // The level is won once every counter in targetNumDic has reached 0. Example:
                // remaining counts 0, 0 and 2 give finishCount 2 against 3 entries, so no win yet.
                var remainNums = new List<int>(targetNumDic.Values);
                foreach (var remainNum in remainNums)
                {
                    if (remainNum == 0)
                    {
                        finishCount++;
                    }
                }

                if (targetNumDic.Count == finishCount)
                {
                    isWin = true;
                }
            }
        }
        return isWin;
    }

    /// <summary>
    /// 处理全局颜色匹配消除，检测并执行所有颜色匹配的消除操作
    /// </summary>
    /// <returns>如果发生了消除返回true，否则返回false</returns>
    private bool ProcessGlobalColorMatchEliminating()
    {
        // Every match found on the settled board is processed in this one pass, and each adds one
        // to Hit. Matching is not repeated inside the loop. New matches that appear after the
        // removals are found on the next Falling check.
        var colorMatchInfoArr = GetAllMatch();

        for (int i = 0; i < colorMatchInfoArr.Count; i++)
        {
            Hit++;
            ProvessColorMatchEliminating(colorMatchInfoArr[i].colorMatchType, colorMatchInfoArr[i].matchSquares, colorMatchInfoArr[i].targetGenSquare, false);
        }

        return (colorMatchInfoArr.Count > 0);

    }

    /// <summary>
    /// 获取所有颜色匹配信息，在指定查找方向和匹配数量下检测所有可消除的方块组合，
    /// 处理T/L/H/V形状匹配和重叠匹配的冲突，返回最优的匹配列表
    /// </summary>
    /// <param name="findDir">查找方向，默认为全方向查找</param>
    /// <param name="matchCount">最小匹配数量，默认为3</param>
    /// <returns>颜色匹配信息列表</returns>
    public List<ColorMatchInfo> GetAllMatch(FindDir findDir = FindDir.All , int matchCount = 3)
    {
        // GlobalMatchMap is shared with FindSquareAroundMatch, which writes the squares it visits
        // into it. It is cleared at the start so every scan starts fresh.
        GlobalMatchMap.Clear();
        var allMatchList = new List<ColorMatchInfo>();

        var allSquareList = GetAllSquares();
        foreach (var square in allSquareList)
        {
            // A square already recorded in GlobalMatchMap may belong to matches found earlier.
            // Those matches are compared with the match around this square so that overlapping
            // lines end up as one entry, the largest.
            if (GlobalMatchMap.ContainsValue(square))
            {
                // The overlapping matches are collected before the new search, from the list as it
                // stands so far.
                var allMatchInfoListContainedSquare = GetAllMatchInfoContainedSquare(allMatchList, square);
                var squareListAroundMatch = FindSquareAroundMatch(square , findDir , matchCount , GlobalMatchMap);
                //新找到的方块连线消除信息
                ColorMatchInfo curMatchInfo = null;
                // A match needs at least matchCount squares in the line search, 3 by default. The
                // match type and final square set come from GetSquareColorMatchEliminateType2, so
                // matchSquares can differ from the search result.
                if (squareListAroundMatch.Count >= matchCount)
                {
                    curMatchInfo = new ColorMatchInfo();

                    List<Square> matchSquareList = null;
                    curMatchInfo.colorMatchType = GetSquareColorMatchEliminateType2(square , out matchSquareList);
                    curMatchInfo.matchSquares = matchSquareList;

                    // The spawn square is stored on the match now. Later merges keep or drop the
                    // match as a whole, spawn square included.
                    GetItemGenSquare(curMatchInfo , square);
                }
                //List<Square>里面是之前的匹配表中，包含这个格子的匹配项
                if (allMatchInfoListContainedSquare == null || allMatchInfoListContainedSquare.Count == 0)
                {
                    if (curMatchInfo != null)
                    {
                        allMatchList.Add(curMatchInfo);
                    }
                }
                else 
                {
                    if (curMatchInfo != null)
                    {
                        // With one overlap, the new match replaces it only when it covers more
                        // squares and the old one is still in the list. When sizes are equal, the
                        // earlier match wins.
                        if (allMatchInfoListContainedSquare.Count == 1)
                        {

                            //当前匹配个数大于之前的匹配个数，且之前的匹配项仍包含在当前类型匹配列表里面
                            if (curMatchInfo.matchSquares.Count > allMatchInfoListContainedSquare[0].matchSquares.Count && allMatchList.Contains(allMatchInfoListContainedSquare[0]))
                            {
                                allMatchList.Remove(allMatchInfoListContainedSquare[0]);
                                allMatchList.Add(curMatchInfo);
                            }
                        }
                        else if(allMatchInfoListContainedSquare.Count > 1)
                        {
                            //找出重合项中的最大值
                            var maxInfo = allMatchInfoListContainedSquare[0];
                            // When the square is in several earlier matches, only the largest is
                            // kept and the rest are dropped from the result. The new match then
                            // replaces the largest only if it is bigger still.
                            for (int i = 1; i < allMatchInfoListContainedSquare.Count; i++)
                            {
                                if (allMatchInfoListContainedSquare[i].matchSquares.Count > maxInfo.matchSquares.Count)
                                {
                                    maxInfo = allMatchInfoListContainedSquare[i];
                                }
                            }
                            if (maxInfo != null)
                            {
                                allMatchInfoListContainedSquare.Remove(maxInfo);
                            }

                            //除最大项外的重合匹配项，从匹配列表中去除
                            if (allMatchInfoListContainedSquare != null && allMatchInfoListContainedSquare.Count != 0)
                            {
                                for (int i = 0; i < allMatchInfoListContainedSquare.Count; i++)
                                {
                                    if (allMatchList.Contains(allMatchInfoListContainedSquare[i]))
                                    {
                                        allMatchList.Remove(allMatchInfoListContainedSquare[i]);
                                    }
                                }
                            }

                            //新的匹配项大于现有可能为最大的匹配项，则替换
                            if (curMatchInfo.matchSquares.Count > maxInfo.matchSquares.Count)
                            {
                                if (allMatchList.Contains(maxInfo))
                                {
                                    allMatchList.Remove(maxInfo);
                                    allMatchList.Add(curMatchInfo);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Even when no new match forms here, overlapping earlier matches on this
                        // square are cut down to the largest one.
                        var maxInfo1 = allMatchInfoListContainedSquare[0];
                        for (int i = 1; i < allMatchInfoListContainedSquare.Count; i++)
                        {
                            if (allMatchInfoListContainedSquare[i].matchSquares.Count > maxInfo1.matchSquares.Count)
                            {
                                maxInfo1 = allMatchInfoListContainedSquare[i];
                            }
                        }
                        if (maxInfo1 != null)
                        {
                            allMatchInfoListContainedSquare.Remove(maxInfo1);
                        }
                        if (allMatchInfoListContainedSquare != null && allMatchInfoListContainedSquare.Count != 0)
                        {
                            for (int i = 0; i < allMatchInfoListContainedSquare.Count; i++)
                            {
                                if (allMatchList.Contains(allMatchInfoListContainedSquare[i]))
                                {
                                    allMatchList.Remove(allMatchInfoListContainedSquare[i]);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A square not yet visited is searched fresh. A match found here is added with no
                // merge, because no earlier match contains it.
                var squareListAroundMatch = FindSquareAroundMatch(square , findDir , matchCount , GlobalMatchMap);
                if (squareListAroundMatch.Count >= matchCount)
                {
                    var curMatchInfo = new ColorMatchInfo();

                    List<Square> matchSquareList = null;
                    curMatchInfo.colorMatchType = GetSquareColorMatchEliminateType2(square, out matchSquareList);
                    curMatchInfo.matchSquares = matchSquareList;

                    GetItemGenSquare(curMatchInfo , square);
                    allMatchList.Add(curMatchInfo);
                }
            }
        }

        return allMatchList;
    }

    /// <summary>
    /// 获取包含指定方块的所有匹配信息，用于处理匹配之间的重叠和冲突
    /// </summary>
    /// <param name="allMatchInfoList">所有匹配信息列表</param>
    /// <param name="square">要查找的方块</param>
    /// <returns>包含指定方块的匹配信息列表</returns>
    private List<ColorMatchInfo> GetAllMatchInfoContainedSquare(List<ColorMatchInfo> allMatchInfoList , Square square)
    {
        // Returns null for an empty input list but an empty list when nothing overlaps. Callers
        // must treat both as no overlap.
        if (allMatchInfoList == null || allMatchInfoList.Count == 0)
        {
            return null;
        }

        var allContainedMatchInfoList = new List<ColorMatchInfo>();
        for (int i = 0; i < allMatchInfoList.Count; i++)
        {
            var curMatchInfo = allMatchInfoList[i];
            if (curMatchInfo.matchSquares.Contains(square))
            {
                allContainedMatchInfoList.Add(curMatchInfo);
            }
        }

        return allContainedMatchInfoList;
    }

    /// <summary>
    /// 获取方块生成位置，根据匹配类型和方块列表确定物品生成的方块位置
    /// </summary>
    /// <param name="curMatchInfo">当前匹配信息</param>
    /// <param name="square">参考方块</param>
    private void GetItemGenSquare(ColorMatchInfo curMatchInfo, Square square)
    {
        // Decides where the special item created by a match appears. Types not listed leave
        // targetGenSquare as it was.
        switch (curMatchInfo.colorMatchType)
        {
            // A plain three-match creates no special item, so no spawn square is set.
            case ColorMatchEliminateType.ThreeMatch:
                curMatchInfo.targetGenSquare = null;
                break;
            case ColorMatchEliminateType.FourMatch_H:
                curMatchInfo.targetGenSquare = GetHGenSquare(curMatchInfo.matchSquares);
                break;
            case ColorMatchEliminateType.FourMatch_V:
                curMatchInfo.targetGenSquare = GetVGenSquare(curMatchInfo.matchSquares);
                break;
            // For T or L shapes the spawn square is the corner where the horizontal and vertical
            // lines cross.
            case ColorMatchEliminateType.FiveMatch_TOrL:
                curMatchInfo.targetGenSquare = GetBombGenSquare(curMatchInfo.matchSquares);
                break;
            // For a five-in-a-line match the spawn square is the square the scan started from, not
            // a position computed from the line.
            case ColorMatchEliminateType.FiveMatch_HOrV:
                curMatchInfo.targetGenSquare = square;
                break;
        }

    }

    /// <summary>
    /// 获取小球生成位置，根据匹配的方块列表确定小球生成位置
    /// </summary>
    /// <param name="squareList">匹配的方块列表</param>
    /// <returns>小球生成位置</returns>
    private Square GetBallGenSquare(List<Square> squareList)
    {
        // Squares are sorted along the line, by column when the first two share a row and by row
        // when they share a column, and the third is returned. The list needs at least three
        // squares, and it is sorted in place.
        Square returnSquare = null;
        if (squareList[0].Row == squareList[1].Row)
        {
            //获取存在于H方向上的ball的小球生成位置
            squareList.Sort((Square square1, Square square2) =>
            {
                return square1.Col.CompareTo(square2.Col);
            });
        }
        else if (squareList[0].Col == squareList[1].Col)
        {
            //获取存在于V方向上的ball的小球生成位置
            squareList.Sort((Square square1, Square square2) =>
            {
                return square1.Row.CompareTo(square2.Row);
            });
        }
        // Example: a horizontal line in columns 2 to 6 sorts to columns 2, 3, 4, 5, 6, and index 2
        // is column 4, the middle.
        returnSquare = squareList[2];
        return returnSquare;
    }

    /// <summary>
    /// 获取H型道具生成位置，在横向匹配的方块列表中随机选择一个生成H道具
    /// </summary>
    /// <param name="squareList">匹配的方块列表</param>
    /// <returns>H型道具生成位置</returns>
    private Square GetHGenSquare(List<Square> squareList)
    {
        // The list is sorted by column in place, so the caller's matchSquares comes back sorted
        // too.
        Square returnSquare = null;
        //获取存在于H方向上的H道具生成位置
        squareList.Sort((Square square1, Square square2) =>
        {
            return square1.Col.CompareTo(square2.Col);
        });
        // Random.Range(1, 3) returns 1 or 2, so one of the two inner squares of a four-match is
        // chosen. Example: columns 3, 4, 5, 6 give column 4 or 5.
        var targetIndex = Random.Range(1, 3);
        returnSquare = squareList[targetIndex];
        return returnSquare;
    }

    /// <summary>
    /// 获取V型道具生成位置，在纵向匹配的方块列表中随机选择一个生成V道具
    /// </summary>
    /// <param name="squareList">匹配的方块列表</param>
    /// <returns>V型道具生成位置</returns>
    private Square GetVGenSquare(List<Square> squareList)
    {
        Square returnSquare = null;
        //获取存在于V方向上的V道具生成位置
        squareList.Sort((Square square1, Square square2) =>
        {
            return square1.Row.CompareTo(square2.Row);
        });
        var targetIndex = Random.Range(1, 3);
        returnSquare = squareList[targetIndex];
        return returnSquare;
    }

    /// <summary>
    /// 获取炸弹生成位置，在T/L型匹配的方块列表中找到同时属于水平和垂直方向的方块作为炸弹生成位置
    /// </summary>
    /// <param name="squareList">匹配的方块列表</param>
    /// <returns>炸弹生成位置</returns>
    private Square GetBombGenSquare(List<Square> squareList)
    {
        // A square qualifies when at least three list members share its row and at least three
        // share its column, which is where the two lines cross. The first such square is returned,
        // or null when no square meets both counts.
        Square returnSquare = null;
        for(int i = 0 ; i < squareList.Count ; i++)
        {
            var square = squareList[i];
            var rowCount = 0;
            var colCount = 0;
            for (int j = 0; j < squareList.Count; j++)
            {
                if (squareList[j].Row == square.Row)
                {
                    rowCount++;
                }
                if (squareList[j].Col == square.Col)
                {
                    colCount++;
                }
            }

            // Example: an L with squares at (0,0), (0,1), (0,2), (1,0), (2,0). Square (0,0) has 3
            // in its row and 3 in its column, so it is returned.
            if (rowCount >= 3 && colCount >= 3)
            {
                returnSquare = square;
                break;
            }
        }
        return returnSquare;
    }

    /// <summary>
    /// 检测所有可移动中间层物品是否下降完成，防止物品重叠
    /// </summary>
    /// <returns>如果所有物品下降完成返回true，否则返回false</returns>
    private bool IsFallingDone(List<Item> allMiddleItems)
    {
        //如果有一个可移动物品没下降完，就阻塞下落
        lock (this)
        {
            // Returns false as soon as one item is still falling, and true for an empty list.
            for (int i = 0; i < allMiddleItems.Count; i++)
            {
                if (allMiddleItems[i].IsFalling)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// 获取所有中间层物品，用于批量处理物品状态
    /// </summary>
    /// <returns>中间层物品列表</returns>
    private List<Item> GetAllMiddleLayerItems()
    {
        // Squares with an empty middle layer are skipped, so the list holds only live middle-layer
        // items in board order.
        var retrunArr = new List<Item>();
        var squareArr = GetAllSquares();
        for (int i = 0; i < squareArr.Count; i++)
        {
            if (!squareArr[i].IsHaveItem((int)LayerCategory.Middle))
            {
                continue;
            }
            retrunArr.Add(squareArr[i].ItemsDic[(int)LayerCategory.Middle]);
        }
        return retrunArr;
    }

    /// <summary>
    /// 处理道具使用，设置当前使用的道具ID
    /// </summary>
    /// <param name="toolId">道具ID</param>
    public void ProcessUseTool(int toolId)
    {
        // A new tool choice is ignored while a tool is still running. Otherwise the target and
        // selection are cleared, so Update applies the tool only once a new TargetSquare is set.
        if (isUsing)
        {
            return;
        }
        TargetSquare = null;
        SelectingSquare = null;
        curSelectedSquare = null;
        curUsingTool = toolId;
    }

    /// <summary>
    /// 取消道具使用状态
    /// </summary>
    public void CancelUseTool()
    {
        // Setting curUsingTool to -1 fails the positive check in Update, so no tool is applied
        // even if a target square is set later.
        curUsingTool = -1;
    }

    /// <summary>
    /// 处理锤子道具的使用效果，如果目标方块有H/V道具则触发其效果，否则进行普通消除
    /// </summary>
    /// <param name="TargetSquare">锤子作用的目标方块</param>
    public void LikeHamerUsingOnOneSquare(Square TargetSquare)
    {
        // A tool item in the middle layer with nothing above it is triggered as a tool. Any other
        // content takes an ordinary hit with the hammer score weight.
        if (!TargetSquare.IsHaveItem((int)LayerCategory.Top)
               && TargetSquare.IsHaveItem((int)LayerCategory.Middle)
               && TargetSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Tool)
        {
            var toolEliminateInfo = new ToolEliminateInfo();
            toolEliminateInfo.toolEliminateType = GetToolEliminateType(TargetSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.ID);
            toolEliminateInfo.beSelectSquare = TargetSquare;
            toolEliminateInfo.beSwitchSquare = TargetSquare;
            //非小球道具以自己为中心
            if (TargetSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.ID == ItemID.ColorBall)
            {
                // For a colour ball the reference square comes from GetReferenceSquare, not from
                // the hit square.
                toolEliminateInfo.ReferenceSquare = GetReferenceSquare();
            }
            else
            {
                toolEliminateInfo.ReferenceSquare = TargetSquare;
            }
            ProcessToolEliminating(toolEliminateInfo);
        }
        else
        {
            // In the plain hit path the first-eliminate flag is set, so the special-item round in
            // HandleGameState can run after this hit.
            CreateIsUpdateValueClock(0.001f);
            if (!FirstEliminateHappened)
            {
                FirstEliminateHappened = true;
            }
            // The destroy audio and effect are played before the crash is applied to the square.
            TargetSquare.PlayItemDestroyAudioAndEffect();
            TargetSquare.OnInternalCrash(EliminateScoreWieghtType.Hamer);
        }
    }

    /// <summary>
    /// 处理锤子道具使用的回调，播放音效和特效，执行消除效果，并更新道具数量
    /// </summary>
    private void onHamerToolUsedCallBack()
    {
        // Runs when the hammer animation finishes. All of the hammer's effect happens here, not at
        // the moment the tool was chosen.
        m_MGame.ToolUsingMaskPanelUI.Hide();
        m_MGame.AudioSourceSystem.PlayAudio("HamerUsing");
        m_MGame.EffectSystem.PlayEffect("effect_props_beat" , TargetSquare.transform.position);

        // The new round is flagged before the hit, so the Falling state deals with special items
        // after this hammer hit.
        Explode2(TargetSquare, 5, 15);
        
        if (isNewRound == false)
        {
            isNewRound = true;
        }
        // 通知方块方块消除
        LikeHamerUsingOnOneSquare(TargetSquare);
        // isUsing is cleared right after the hit, and only from then can Update start another
        // tool.
        isUsing = false;
        
        //更新背包中的道具数量
        var curNum = m_MGame.DM.playerData.GetKnapTool((int)ToolId.Hamer);
        // One hammer is taken from the player's stored count, and the new number is sent so the
        // in-game tool slot shows it.
        curNum -= 1;
        m_MGame.DM.playerData.SetKnapTool((int)ToolId.Hamer , curNum);

        //更新游戏内道具框的数量
        var gameEvent = new GameEvent();
        gameEvent.eventType = GameEventType.ToolUseChange;
        var gameEventData = new ToolNumChangeEventData();
        gameEventData.toolId = (int)ToolId.Hamer;
        gameEventData.toolNum = curNum;
        gameEvent.eventData = gameEventData;
        m_MGame.NotifyGameEvent(gameEvent);

        // TargetSquare is cleared and the hammer object destroyed only after the hit and count
        // updates, since both steps above still need them.
        TargetSquare = null;
        Object.Destroy(hamer);
    }

    /// <summary>
    /// 处理锤子道具的消除操作，创建锤子视觉效果并播放使用动画
    /// </summary>
    private void ProcessHamerToolEliminating()
    {
        // isUsing stays true until the animation callback. That blocks ProcessUseTool and the tool
        // dispatch in Update while the hammer swings.
        isUsing = true;
        
        if (TargetSquare == null)
        {
            isUsing = false;
            return;
        }
       
        //在目标方块生成锤子
        hamer = Object.Instantiate(HamerPrefab);
        // The hammer object is placed slightly up and to the right of the target square's
        // position. The hit itself waits for the animation callback.
        hamer.transform.position = new Vector3(TargetSquare.transform.position.x + 0.1f , TargetSquare.transform.position.y + 0.18f, TargetSquare.transform.position.z);
        var ctrl = hamer.transform.Find("hamer_use").GetComponent<HamerUsingCtrl>();
        ctrl.PlayUseHamerAni(onHamerToolUsedCallBack);
    }

    /// <summary>
    /// 处理炸弹道具的消除操作，对目标方块及其周围大范围方块执行H/V方向的消除
    /// </summary>
    private void ProcessBombToolEliminating()
    {
        // The bomb acts at once with no animation wait. It sends the target to
        // ProcessToolEliminating as an H_V tool centred on the target square.
        isUsing = true;
        m_MGame.ToolUsingMaskPanelUI.Hide();
        if (TargetSquare == null)
        {
            isUsing = false;
            return;
        }
        
        if (isNewRound == false)
        {
            isNewRound = true;
        }

        var toolEliminateInfo = new ToolEliminateInfo();
        toolEliminateInfo.toolEliminateType = ToolEliminateType.H_V;
        toolEliminateInfo.ReferenceSquare = TargetSquare;
        toolEliminateInfo.beSelectSquare = TargetSquare;
        toolEliminateInfo.beSwitchSquare = TargetSquare;
        ProcessToolEliminating(toolEliminateInfo);
        
        // isUsing is cleared as soon as ProcessToolEliminating returns, so only the start of the
        // elimination has to finish before another tool can run.
        isUsing = false;
        
        //更新背包中的道具数量
        var curNum = m_MGame.DM.playerData.GetKnapTool((int)ToolId.Boom);
        curNum -= 1;
        m_MGame.DM.playerData.SetKnapTool((int)ToolId.Boom , curNum);

        //更新游戏内道具框的数量
        var gameEvent = new GameEvent();
        gameEvent.eventType = GameEventType.ToolUseChange;
        var gameEventData = new ToolNumChangeEventData();
        gameEventData.toolId = (int)ToolId.Boom;
        gameEventData.toolNum = curNum;
        gameEvent.eventData = gameEventData;
        m_MGame.NotifyGameEvent(gameEvent);

        TargetSquare = null;
    }
    
    /// <summary>
    /// 特效播放完成的回调函数
    /// </summary>
    private void OnEffectPlayFinishCallBack()
    {
       
    }

    /// <summary>
    /// 处理小球道具的消除操作，消除场上所有与目标方块同色的普通物品
    /// </summary>
    private void ProcessBallToolEliminating()
    {
        isUsing = true;
        m_MGame.ToolUsingMaskPanelUI.Hide();
        
        // The ball needs a plain piece in the middle layer with the top layer empty. In any other
        // case the tool is cancelled without using up a ball.
        if (TargetSquare == null || TargetSquare.IsHaveItem((int)LayerCategory.Top) || !TargetSquare.IsHaveItem((int)LayerCategory.Middle) || (TargetSquare.IsHaveItem((int)LayerCategory.Middle) && TargetSquare.ItemsDic[(int)LayerCategory.Middle].ItemData.Type != (int)ItemCategory.Piece))
        {
            isUsing = false;
            return;
        }

        var destroyingSquares = new List<Square>();
        var squareArr = GetAllSquares();

        // All plain pieces of the target's colour are collected, the target's own piece included.
        // Squares with an empty middle slot are skipped.
        for (int i = 0 ; i < squareArr.Count ; i++)
        {
            if (!squareArr[i].IsHaveItem((int)LayerCategory.Middle))
            {
                continue;
            }
            if(squareArr[i].ItemsDic[(int)LayerCategory.Middle] == null)
            {
                continue;
            }
            if (squareArr[i].ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece && squareArr[i].ItemsDic[(int)LayerCategory.Middle].Color == TargetSquare.ItemsDic[(int)LayerCategory.Middle].Color)
            {
                destroyingSquares.Add(squareArr[i]);
            }
        }
        if (isNewRound == false)
        {
            isNewRound = true;
        }

        // The target's piece is hidden at alpha 0 so only the effect is seen there. It is removed
        // when the effect callback crashes its square.
        Explode2(TargetSquare, 8, 10);
        if (TargetSquare.IsHaveItem((int)LayerCategory.Middle))
        {
            TargetSquare.ItemsDic[(int)LayerCategory.Middle].ResetRenderAlpha(0);
        }
        
        m_MGame.AudioSourceSystem.PlayAudio("Ball_Trigger" , 0.8f);
        CreateIsUpdateValueClock(0.05f);
       
        // The crashes happen in the effect's completion callback. The squares were captured in
        // destroyingSquares, so clearing TargetSquare below does not affect them, and isUsing
        // stays true until the callback ends.
        m_MGame.EffectSystem.PlayBallToolEffect2(TargetSquare.transform.position , destroyingSquares , ()=> {
            m_MGame.AudioSourceSystem.PlayAudio("Ball_Trigger_End" , 0.8f);
            for (int i = 0; i < destroyingSquares.Count; i++)
            {
                destroyingSquares[i].PlayItemDestroyAudioAndEffect();
                destroyingSquares[i].OnInternalCrash(EliminateScoreWieghtType.Ball);
                CheckNeighbors(destroyingSquares[i] , destroyingSquares);
            }
            // isUsing is cleared only here, so Update cannot start another tool while the ball
            // effect is playing.
            isUsing = false;
        });

        //更新背包中的道具数量
        var curNum = m_MGame.DM.playerData.GetKnapTool((int)ToolId.Ball);
        // The stored count drops and the tool slot is updated at once, before the ball effect
        // finishes.
        curNum -= 1;
        m_MGame.DM.playerData.SetKnapTool((int)ToolId.Ball , curNum);

        //更新游戏内道具框的数量
        var gameEvent = new GameEvent();
        gameEvent.eventType = GameEventType.ToolUseChange;
        var gameEventData = new ToolNumChangeEventData();
        gameEventData.toolId = (int)ToolId.Ball;
        gameEventData.toolNum = curNum;
        gameEvent.eventData = gameEventData;
        m_MGame.NotifyGameEvent(gameEvent);

        TargetSquare = null;
    }

    /// <summary>
    /// 获取或设置当前正在选中的方块，处理鼠标悬停效果的显示，
    /// 包括按钮按下动画
    /// </summary>
    public Square SelectingSquare
    {
        get
        {
            return selectingSquare;
        }
        // Press animations play only while a square is held down (curSelectedSquare) and a hovered
        // square was already set. The new value is always stored at the end.
        set
        {
            //如果左侧是鼠标按下的方块，右侧是鼠标正在所在的选中方块，则进行按钮按下动画
            if (curSelectedSquare != null && selectingSquare != null)
            {
                // A null value ends the hover. If the mouse is within 73.5 screen pixels of the
                // last hovered square's centre, the held piece plays a press toward the mouse as
                // GetItemPressDir2 reports.
                if (value == null)
                {
                    var selectingSquareScreenPos= Camera.main.WorldToScreenPoint(selectingSquare.transform.position);
                    var squarePos = new Vector2(selectingSquareScreenPos.x , selectingSquareScreenPos.y);

                    var mousePos = new Vector2(Input.mousePosition.x , Input.mousePosition.y);
                        
                    var dis = Vector2.Distance(squarePos , mousePos);

                    if (dis <= 0.5f * 147f)
                    {
                        var dir = GetItemPressDir2(curSelectedSquare);
                        //最后一个选中的方块的按下方向
                        curSelectedSquare.ItemsDic[(int)LayerCategory.Middle].PlayItemPressedAni(dir);
                    }
                }
                else if (selectingSquare != value)
                {
                    // Moving onto a neighbouring square whose piece cannot be swapped with the
                    // held one plays a press in that direction instead of a swap.
                    if (IsNeighbor(selectingSquare, value))
                    {
                        if (!CanSwitchBetweenNeighbors(curSelectedSquare, value))
                        {
                            //不可切换的两个物品
                            var dir = GetItemPressDir(curSelectedSquare, value);
                            if (curSelectedSquare != null && curSelectedSquare.ItemsDic[(int)LayerCategory.Middle] != null)
                            {
                                //最后一个选中的方块的按下方向
                                curSelectedSquare.ItemsDic[(int)LayerCategory.Middle].PlayItemPressedAni(dir);
                            }
                        }
                    }
                }
            }
            // The stored square is updated after the checks, because they compare the old hovered
            // square with the new value.
            selectingSquare = value;
        }
    }

    /// <summary>
    /// 获取被选中的方块的按下方向，通过对比点击位置的方块中心点和鼠标点击点的相对坐标
    /// </summary>
    /// <param name="square">被选中的方块</param>
    /// <returns>按下方向（1：右，2：左，3：下，4：上）</returns>
    private int GetItemPressDir2(Square square)
    {
        // The larger screen axis offset between the square's centre and the mouse decides the
        // result. Example: square at (100, 100) and mouse at (60, 90) gives absX 40 against absY
        // 10, and the mouse is left of the centre, so 1.
        int dir = 0;
        var squareScreenPos = Camera.main.WorldToScreenPoint(square.transform.position);
        var absX = Mathf.Abs(squareScreenPos.x - Input.mousePosition.x);
        var absY = Mathf.Abs(squareScreenPos.y - Input.mousePosition.y);
        if (absX > absY)
        {
            if (squareScreenPos.x > Input.mousePosition.x)
            {
                dir = 1;
            }
            else
            {
                dir = 2;
            }
        }
        else
        {
            // On the vertical axis the result is 4 when the mouse is below the centre and 3 when
            // it is above.
            if (squareScreenPos.y > Input.mousePosition.y)
            {
                dir = 4;
            }
            else
            {
                dir = 3;
            }
        }

        return dir;
    }

    /// <summary>
    /// 获被选中的方块的按下方向，在拖动事件发生后，通过确定第二个方块在第一个方块方向
    /// </summary>
    /// <param name="square1">第一个方块</param>
    /// <param name="square2">第二个方块</param>
    /// <returns>按下方向（1：右，2：左，3：下，4：上）</returns>
    private int GetItemPressDir(Square square1 , Square square2)
    {
        // Example: square1 at column 4 and square2 at column 3 in the same row gives 1. When
        // square2 is in a higher row, the result is 3. Squares that share neither row nor column
        // give 0.
        int dir = 0;
        if (square1.Row == square2.Row)
        {
            if (square1.Col > square2.Col)
            {
                dir = 1;
            }
            else
            {
                dir = 2;
            }
        }
        else if (square1.Col == square2.Col)
        {
            if (square1.Row > square2.Row)
            {
                dir = 3;
            }
            else
            {
                dir = 4;
            }
        }
        return dir;
    }
}
