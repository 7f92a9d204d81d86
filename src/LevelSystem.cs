/*
 * Runs a tile-matching board level. Setting GameState calls InitGameState only when the value
 * changes, and the states it dispatches drive play, the win and fail flow, falling, and an
 * end-of-level bonus phase. Falling is planned before it is played: ComputeItemFall scans the grid
 * step by step and records each item's moves as FallInfo entries, and ProcessItemFall then asks
 * every fallable item to follow its recorded path. Score and move changes are sent to the shared
 * game manager as GameEvents. In the bonus phase, Matching starts a RandHVToolGenrator, and each
 * Playing entry with isContinuousTrigger set fires up to two board tools until none are left or
 * skip is pressed, which leads to Win.
 */
using DG.Tweening;
using System;
using Spine;
using System.Collections.Generic;
using Tool.Database;
using UnityEngine;
using UnityEngine.UI;

public partial class LevelSystem : IGameSystem
{
    public Vector3 starEffectPos = Vector3.zero;
    public BlackAndWhiteEffect BWEffect;
    private WaterWaveEffect WaveEffect;

    public List<GameObject> ButterflyPrefabs = new List<GameObject>();

    /// <summary>
    /// Backing field for CurTotalScore; write through the property so a ScoreChange event is sent.
    /// </summary>
    private int curTotalScore;
    private int curUsingTool = -1;
    private bool FirstEliminateHappened;
    private bool isNewRound;
    private int curRemainMoves;
    private int curRemainTime;
    public int randGenHVCount;
    /// <summary>
    /// Bonus tools still to come. GenRandHVTool copies randGenHVCount into it, and
    /// AutoTriggerOneRandToolItem pays it out as score when skip is pressed.
    /// </summary>
    public int remainCount;
    public bool SkipBtnClicked;
    /// <summary>
    /// Created on first use inside GenRandHVTool and kept for later bonus phases.
    /// </summary>
    public RandHVToolGenrator randToolGenerator;
    /// <summary>
    /// When true, each entry into Playing fires board tools through AutoTriggerOneRandToolItem
    /// instead of checking the limit conditions.
    /// </summary>
    public bool isContinuousTrigger;

    private bool timeOver;

    /// <summary>
    /// Countdown for timed levels. Once it exists, CurRemainTime reads from it, and
    /// UpdateLimitCondition replaces it with a new timer when time is added.
    /// </summary>
    public Timer timer;

    private Dictionary<int, List<Square>> RoadSquareDic = new Dictionary<int, List<Square>>();
    private float time = 0.3f;

    private GameObject LevelObj;
    private Transform startPos;
    private Transform SquaresRoot;
    private Transform LevelMaskTran;
    private Transform ItemsRoot;
    private SpriteMask ItemMask;
    private Transform BarsRoot;
    private GameObject SquarePrefab;
    private GameObject BarPrefab;
    private GameObject GateWayPrefab;
    private Transform GateWaysRoot;
    private GameObject TwoBallAniPrefab;
    private GameObject ExitPrefab;
    private Transform ExitsRoot;
    private GameObject BorderPrefab;
    private GameObject InterBorderPrefab;
    private GameObject BearPrefab;
    private GameObject PanPrefab;
    private GameObject HamerPrefab;
    private Transform BordersRoot;
    private Transform SelectPrompt;

    private Square[,] squareArr;
    private Square curSelectedSquare;
    private Square targetSquare;
    /// <summary>
    /// Count still needed for each level target. CheckNeedGenFruitItem only spawns items with IDs
    /// 18 or 19 while their target's count is above zero.
    /// </summary>
    public Dictionary<Target, int> targetNumDic = new Dictionary<Target, int>();
    public bool isUsing;

    private int count;

    /// <summary>
    /// Squares that spawn new items at the end of each ComputeItemFall step whenever they can
    /// accept one.
    /// </summary>
    private List<Square> createrList;
    private Dictionary<Pie, List<Square>> pieDic;

    private Dictionary<int, List<Item>> itemPoolDic;
    private Dictionary<int, ItemData> itemDataDic;

    private bool isFirst = true;
    public const float SCALE_HEIGHT = 73.5f;
    public const float SCALE_WIDTH = 73.5f;
    public const float SCALE_FACTOR = 0.57421875f;

    private GameState gameState;
    private bool isUpdated;
    public bool isAllowCheckInput;
    private bool toolAniIsPlaying;
    private Dictionary<int, Square> GlobalMatchMap;

    private int curRandColorValue = -1;

    /// <summary>
    /// When set, new items at creator squares come from this generator; when null, they are plain
    /// pieces of random color, and GenFruitItemAtRandomGenSquare spawns nothing. The Matching state
    /// sets it to null.
    /// </summary>
    private ItemProbGenerator itemProbGenerator;
    public int DestroyedVirusCount;

    /// <summary>
    /// Squares highlighted by the guide. GetPackageToolGenSquare skips them when the level has
    /// guideEnable set to 1.
    /// </summary>
    public List<GuideSquare> guideSquareList;
    public bool isGuiding;
    private int m_ManualGenToolTimes;
    public Vector3 PackgeGenPos;

    private GameObject packgeObj;
    private int hit;
    /// <summary>
    /// Static, so the flag is shared by every LevelSystem instance. It is cleared when a win is
    /// handled and set once the evaluate panel is shown or skipped.
    /// </summary>
    public static bool isEvaluateDealt;

    private Timer guideTimer;
    private List<int> remainNotRandColors;

    private GameObject hamer;
    private bool isAllowOperationCheck;
    private Square selectingSquare;

    public LevelSystem(MatchGameSubSystemMgr mGame) : base(mGame)
    {
        Initialize();
    }

    /// <summary>
    /// The setter raises ScoreChange only when the value actually changes, but it always stores the
    /// value.
    /// </summary>
    public int CurTotalScore
    {
        get
        {
            return curTotalScore;
        }
        set
        {
            if (curTotalScore != value)
            {
                // The event carries the new total, not the amount added.
                GameEvent mEvent = new GameEvent();
                mEvent.eventType = GameEventType.ScoreChange;
                IntEventData data = new IntEventData();
                data.numVal = value;
                mEvent.eventData = data;

                m_MGame.NotifyGameEvent(mEvent);
            }
            curTotalScore = value;
        }
    }

    /// <summary>
    /// Unlike the score, every write raises LimitConditionChange, even if the value is unchanged,
    /// so += 0 still sends an event.
    /// </summary>
    public int CurRemainMoves
    {
        get
        {
            return curRemainMoves;
        }
        set
        {
            curRemainMoves = value;

            GameEvent e = new GameEvent();
            e.eventType = GameEventType.LimitConditionChange;
            IntEventData data = new IntEventData();
            data.numVal = curRemainMoves;
            e.eventData = data;

            m_MGame.NotifyGameEvent(e);
        }
    }

    public int CurRemainTime
    {
        get
        {
            // Once the countdown runs, its timer holds the time left.
            return timer != null ? timer.remainTime : curRemainTime;
        }
        set
        {
            curRemainTime = value;
        }
    }

    /// <summary>
    /// Works out how many bonus tools to give. A move-limited level gets one per remaining move. A
    /// timed level gets one per started block of five seconds, and a level with neither limit gets
    /// 0.
    /// </summary>
    private int GetRandGenHVToolCount()
    {
        int count = 0;
        if (m_MGame.DM.curLevelData.moves > 0)
        {
            count = CurRemainMoves;
        }
        else if (m_MGame.DM.curLevelData.timer > 0)
        {
            // Example: 12 seconds left gives quotient 2 and residue 2, so the count is 3; 10
            // seconds gives exactly 2. A negative time gives a negative residue, which matches
            // neither branch, so the count stays 0.
            int quotient = CurRemainTime / 5;
            int residue = CurRemainTime % 5;
            if (residue == 0)
            {
                count = quotient;
            }
            else if (residue > 0)
            {
                count = quotient + 1;
            }
        }
        return count;
    }

    /// <summary>
    /// Shakes the main camera for half a second with the given strength and vibrato.
    /// </summary>
    public void ShakeScreen(float strength = 0.2f, int vibrate = 20)
    {
        Camera.main.DOShakePosition(0.5f, strength, vibrate, 90f, true).OnComplete(() =>
        {
            // Puts the camera back at a fixed local position after the shake, so it does not stay
            // wherever the tween left it.
            Camera.main.transform.localPosition = new Vector3(0, 1, -10);
        });
    }

    /// <summary>
    /// Starts the bonus phase. It plays the prompt and sound at once, then after a one-second timer
    /// it starts tool generation and shows the tap-to-skip panel.
    /// </summary>
    public void GenRandHVTool()
    {
        m_MGame.AudioSourceSystem.PlayAudio("BonusTime", 1f);
        m_MGame.PromptWordPanelUI.PropWord("BonusTime", null);
        m_MGame.TimeSystem.CreateTimer(1f, delegate ()
        {
            if (randToolGenerator == null)
            {
                // The generator is a new GameObject made only on the first bonus phase; later
                // phases reuse it.
                randToolGenerator = new GameObject("randToolGenerator").AddComponent<RandHVToolGenrator>();
            }
            remainCount = randGenHVCount;
            randToolGenerator.ProcessGenAndEliminateTool();

            m_MGame.TapToSkipPanelUI.Show();
        });
    }

    /// <summary>
    /// Fires up to two tools already on the board. It returns false when skip was pressed or no
    /// uncovered tool is left, and true after it fires at least one. The Playing state turns a
    /// false result into Win.
    /// </summary>
    public bool AutoTriggerOneRandToolItem()
    {
        if (SkipBtnClicked)
        {
            // Skipping converts the undelivered bonus into score at 1800 each: with remainCount 3
            // the total rises by 5400.
            CurTotalScore += remainCount * 1800;
            return false;
        }
        // At most two different squares, picked at random from uncovered tool squares.
        List<Square> squares = GetMapRandToolItemSquare();
        if (squares == null || squares.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < squares.Count; i++)
        {
            ToolEliminateInfo info = new ToolEliminateInfo();

            // A tool ID outside these four cases leaves toolEliminateType at its default.
            switch (squares[i].ItemsDic[(int)LayerCategory.Middle].ID)
            {
                case ItemID.RowTool:
                    info.toolEliminateType = ToolEliminateType.H;
                    break;
                case ItemID.ColTool:
                    info.toolEliminateType = ToolEliminateType.V;
                    break;
                case ItemID.BombTool:
                    info.toolEliminateType = ToolEliminateType.Bomb;
                    break;
                case ItemID.ColorBall:
                    info.toolEliminateType = ToolEliminateType.Ball;
                    break;
            }
            // A color ball takes its reference square from GetReferenceSquare. Every other tool
            // uses its own square as reference, selected square and swapped square.
            if (squares[i].ItemsDic[(int)LayerCategory.Middle].ID == ItemID.ColorBall)
            {
                info.ReferenceSquare = GetReferenceSquare();
                info.beSelectSquare = squares[i];
                info.beSwitchSquare = squares[i];
            }
            else
            {
                info.ReferenceSquare = squares[i];
                info.beSelectSquare = squares[i];
                info.beSwitchSquare = squares[i];
            }

            ProcessToolEliminating(info);
        }
        return true;
    }

    /// <summary>
    /// Maps a tool item ID to its package prefab name. Any other ID gives an empty string.
    /// </summary>
    public string GetPackgeToolName(int itemID)
    {
        string prefabName = string.Empty;
        switch (itemID)
        {
            case ItemID.RowTool:
                prefabName = "PackgeRow";
                break;
            case ItemID.ColTool:
                prefabName = "PackgeCol";
                break;
            case ItemID.BombTool:
                prefabName = "PackgeBomb";
                break;
            case ItemID.ColorBall:
                prefabName = "PackgeBall";
                break;
        }
        return prefabName;
    }

    /// <summary>
    /// Returns true only when guiding is enabled for the level (guideEnable == 1) and the square is
    /// in guideSquareList.
    /// </summary>
    private bool IsHighLightSquare(Square square)
    {
        bool isHighLight = false;
        if (guideSquareList != null && m_MGame.DM.curLevelData.guideEnable == 1)
        {
#pragma warning disable
            var guideSquare = guideSquareList.Find(t =>
            {
                return t.square == square;
            });
#pragma warning restore
            if (guideSquare != null) isHighLight = true;
        }
        return isHighLight;
    }

    /// <summary>
    /// Chooses where a package tool appears. Candidates are non-highlighted squares whose middle
    /// item is in the Piece category and is not a color-collect target. It picks at random from the
    /// first non-empty tier, and returns null if there are no candidates.
    /// </summary>
    public Square GetPackageToolGenSquare()
    {
        Square square = null;
        List<Square> allSquares = GetAllSquares();
        List<Square> basicPopSquares = new List<Square>();

        for (int i = 0; i < allSquares.Count; i++)
        {
            if (IsHighLightSquare(allSquares[i]))
            {
                continue;
            }
            // Guide squares and color-collect targets are left out, so the tool does not take over
            // squares the player needs.
            if (allSquares[i].IsHaveItem((int)LayerCategory.Middle)
                && allSquares[i].ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece
                && !IsColorCollectTarget(allSquares[i].ItemsDic[(int)LayerCategory.Middle]))
            {
                basicPopSquares.Add(allSquares[i]);
            }
        }

        if (basicPopSquares.Count == 0)
        {
            return null;
        }

        // Tier order: uncovered squares with the plain Piece ID, then uncovered other pieces, then
        // covered plain pieces, then covered other pieces. Here "covered" means there is an item
        // on the Top layer.
        List<Square> basicProtectPopSquares = new List<Square>();
        List<Square> basicNoProtectPopSquares = new List<Square>();
        List<Square> otherProtectPopSquares = new List<Square>();
        List<Square> otherNoProtectPopSquares = new List<Square>();

        for (int i = 0; i < basicPopSquares.Count; i++)
        {
            if (!basicPopSquares[i].IsHaveItem((int)LayerCategory.Top))
            {
                if (basicPopSquares[i].ItemsDic[(int)LayerCategory.Middle].ID == ItemID.Piece)
                {
                    basicProtectPopSquares.Add(basicPopSquares[i]);
                }
                else
                {
                    basicNoProtectPopSquares.Add(basicPopSquares[i]);
                }
            }
            else
            {
                if (basicPopSquares[i].ItemsDic[(int)LayerCategory.Middle].ID == ItemID.Piece)
                {
                    otherProtectPopSquares.Add(basicPopSquares[i]);
                }
                else
                {
                    otherNoProtectPopSquares.Add(basicPopSquares[i]);
                }
            }
        }

        // Only the first non-empty tier is sampled; later tiers are used only when all earlier
        // ones are empty.
        int index = 0;
        if (basicProtectPopSquares.Count != 0)
        {
            index = UnityEngine.Random.Range(0, basicProtectPopSquares.Count);
            square = basicProtectPopSquares[index];
        }
        else if (basicNoProtectPopSquares.Count != 0)
        {
            index = UnityEngine.Random.Range(0, basicNoProtectPopSquares.Count);
            square = basicNoProtectPopSquares[index];
        }
        else if (otherProtectPopSquares.Count != 0)
        {
            index = UnityEngine.Random.Range(0, otherProtectPopSquares.Count);
            square = otherProtectPopSquares[index];
        }
        else if (otherNoProtectPopSquares.Count != 0)
        {
            index = UnityEngine.Random.Range(0, otherNoProtectPopSquares.Count);
            square = otherNoProtectPopSquares[index];
        }
        return square;
    }

    /// <summary>
    /// Picks a random package tool ID. Only ID is set on the returned info.
    /// </summary>
    public GenItemInfo GetRandGenPackageTool()
    {
        GenItemInfo info = new GenItemInfo();

        // Range(1, 101) gives 1 to 100. Values 1–50 give row or column tools (25% each), 51–80
        // give a bomb (30%), and 81–100 give a color ball (20%).
        int randValue = UnityEngine.Random.Range(1, 101);
        if (randValue <= 50)
        {
            // Range(0, 2) returns 0 or 1, so row and column are equally likely.
            int rand = UnityEngine.Random.Range(0, 2);
            if (rand == 0)
            {
                info.ID = ItemID.RowTool;
            }
            else if (rand == 1)
            {
                info.ID = ItemID.ColTool;
            }
        }
        else if (randValue <= 80)
        {
            info.ID = ItemID.BombTool;
        }
        else if (randValue <= 100)
        {
            info.ID = ItemID.ColorBall;
        }

        return info;
    }

    /// <summary>
    /// Gathers squares whose middle item is in the Tool category and that have nothing on the Top
    /// layer. It returns zero, one or two distinct squares.
    /// </summary>
    private List<Square> GetMapRandToolItemSquare()
    {
        List<Square> squares = new List<Square>();
        List<Square> allSquares = GetAllSquares();
        List<Square> tools = new List<Square>();
        for (int i = 0; i < allSquares.Count; i++)
        {
            if (!allSquares[i].IsHaveItem((int)LayerCategory.Top)
                && allSquares[i].IsHaveItem((int)LayerCategory.Middle)
                && allSquares[i].ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Tool)
            {
                tools.Add(allSquares[i]);
            }
        }

        // The first pick is removed before the second draw, so the same square cannot be returned
        // twice.
        if (tools.Count != 0)
        {
            int index = UnityEngine.Random.Range(0, tools.Count);
            Square square = tools[index];
            squares.Add(square);
            tools.Remove(square);
            if (tools.Count != 0)
            {
                squares.Add(tools[UnityEngine.Random.Range(0, tools.Count)]);
            }
        }

        return squares;
    }

    /// <summary>
    /// Returns a random uncovered square holding a Piece-category item, or null when there is none.
    /// </summary>
    public Square GetGenRanHVToolSquare()
    {
        Square square = null;
        List<Square> allSquares = GetAllSquares();
        List<Square> pieces = new List<Square>();

        for (int i = 0; i < allSquares.Count; i++)
        {
            if (!allSquares[i].IsHaveItem((int)LayerCategory.Top)
                && allSquares[i].IsHaveItem((int)LayerCategory.Middle)
                && allSquares[i].ItemsDic[(int)LayerCategory.Middle].ItemData.Type == (int)ItemCategory.Piece)
            {
                pieces.Add(allSquares[i]);
            }
        }

        if (pieces.Count > 0)
        {
            int index = UnityEngine.Random.Range(0, pieces.Count);
            square = pieces[index];
        }
        return square;
    }

    //处理时间到了发生的事情
    public bool TimeOver
    {
        get
        {
            return timeOver;
        }
        set
        {
            timeOver = value;
        }
    }

    /// <summary>
    /// Type 1 adds to the remaining moves. Type 2 adds time by replacing the countdown with a new
    /// timer. Other types do nothing.
    /// </summary>
    public void UpdateLimitCondition(int type, int addValue)
    {
        if (type == 1)
        {
            CurRemainMoves += addValue;
        }
        else if (type == 2)
        {
            // Clears the time-over flag, because the level gets more time.
            m_MGame.LevelSystem.TimeOver = false;
            int originTime = 0;
            if (timer != null)
            {
                originTime = timer.remainTime;
                timer.Remove();
            }

            GameEvent e = new GameEvent();
            e.eventType = GameEventType.LimitConditionChange;
            IntEventData data = new IntEventData();
            data.numVal = 0;
            e.eventData = data;

            // The new timer starts from the old remaining time plus the bonus: 7 seconds left plus
            // 15 gives a 22-second timer. It calls DealWithTimeOver when it ends and sends the
            // zero-valued LimitConditionChange event through NotifyGameEvent.
            timer = m_MGame.TimeSystem.CreateTimer(originTime + addValue, DealWithTimeOver, false, m_MGame.NotifyGameEvent, e);
        }
    }

    /// <summary>
    /// Writes are ignored while isUsing is set, so the target square cannot change during that
    /// time.
    /// </summary>
    private Square TargetSquare
    {
        get
        {
            return targetSquare;
        }
        set
        {
            if (!isUsing)
            {
                targetSquare = value;
            }
        }
    }

    public bool ToolAniIsPlaying
    {
        get
        {
            return toolAniIsPlaying;
        }
        set
        {
            toolAniIsPlaying = value;
        }
    }

    public GameState GameState
    {
        get
        {
            return gameState;
        }
        set
        {
            if (gameState != value)
            {
                gameState = value;
                InitGameState(gameState);
            }
        }
    }

    public int ManualGenToolTimes
    {
        get
        {
            return m_ManualGenToolTimes;
        }
        set
        {
            m_ManualGenToolTimes = value;
        }
    }

    /// <summary>
    /// The combo counter. Each change to a nonzero value plays a combo sound, capped at the fifth
    /// sound for values above 5. Reaching 5 or 9 also plays the fairy's attack animation.
    /// </summary>
    public int Hit
    {
        get
        {
            return hit;
        }
        set
        {
            if (hit != value)
            {
                switch (value)
                {
                    case 0:
                        break;
                    case 1:
                        m_MGame.AudioSourceSystem.PlayAudio("Batter1", 1.0f);
                        break;
                    case 2:
                        m_MGame.AudioSourceSystem.PlayAudio("Batter2", 1.0f);
                        break;
                    case 3:
                        m_MGame.AudioSourceSystem.PlayAudio("Batter3", 1.0f);
                        break;
                    case 4:
                        m_MGame.AudioSourceSystem.PlayAudio("Batter4", 1.0f);
                        break;
                    case 5:
                        m_MGame.AudioSourceSystem.PlayAudio("Batter5", 1.0f);
                        break;
                    default:
                        m_MGame.AudioSourceSystem.PlayAudio("Batter5", 1.0f);
                        break;
                }

                if (value == 5 || value == 9)
                {
                    BattleFairyController.Instance.PlayGameFairyAni(FairyGameState.Attack);
                }
            }
            // The value is stored even when unchanged. Writing 0 always resets the fairy's state,
            // whether or not it was already 0.
            hit = value;
            if (hit == 0)
            {
                BattleFairyController.Instance.ResetSomeArgs();
            }
        }
    }

    /// <summary>
    /// Shows praise for a combo of at least 4: "Amazing" for 4–5, "Exciting" for 6–7, "Sweet" for
    /// 8–9 and "Incredible" above that. The combo is always reset to 0 afterwards.
    /// </summary>
    private void PropWordText(int hit)
    {
        if (hit >= 4)
        {
            switch (hit)
            {
                case 4:
                case 5:
                    m_MGame.PromptWordPanelUI.PropWord("Amazing");
                    m_MGame.AudioSourceSystem.PlayAudio("Amazing", 1.0f);
                    break;
                case 6:
                case 7:
                    m_MGame.PromptWordPanelUI.PropWord("Exciting");
                    m_MGame.AudioSourceSystem.PlayAudio("Exciting", 1.0f);
                    break;
                case 8:
                case 9:
                    m_MGame.PromptWordPanelUI.PropWord("Sweet");
                    m_MGame.AudioSourceSystem.PlayAudio("Sweet", 1.0f);
                    break;
                default:
                    m_MGame.PromptWordPanelUI.PropWord("Incredible");
                    m_MGame.AudioSourceSystem.PlayAudio("Incredible", 1.0f);
                    break;
            }
        }
        Hit = 0;
    }

    /// <summary>
    /// Runs the entry action for a new state. Several cases (Continue, Win, Over, Matching) first
    /// switch the state to None, so entering the same state again later runs its action again.
    /// </summary>
    private void InitGameState(GameState state)
    {
        switch (state)
        {
            case GameState.None:
                break;
            case GameState.Initialize:
                Init();
                break;
            case GameState.Playing:
                // Bonus phase: each entry to Playing fires tools. When none are left, or skip was
                // pressed, the level is won.
                if (isContinuousTrigger)
                {
                    if (!AutoTriggerOneRandToolItem())
                    {
                        this.GameState = GameState.Win;
                    }
                }
                else
                {
                    // When CheckLimitConditionVariable returns false, input is blocked and the
                    // round is settled after a two-second delay: win, or combo praise and then
                    // Continue, or Continue straight away.
                    if (!CheckLimitConditionVariable())
                    {
                        isAllowCheckInput = false;

                        // The 2-second wait lets effects finish before the win check. With a combo
                        // of 4 or more, the praise gets a further 1.5 seconds before Continue.
                        m_MGame.TimeSystem.CreateTimer(2f, delegate ()
                        {
                            if (CheckIsWin())
                            {
                                this.GameState = GameState.Win;
                            }
                            else if (Hit >= 4)
                            {
                                PropWordText(Hit);
                                m_MGame.TimeSystem.CreateTimer(1.5f, delegate ()
                                {
                                    this.GameState = GameState.Continue;
                                });
                            }
                            else
                            {
                                this.GameState = GameState.Continue;
                            }
                        });
                    }
                    else
                    {
                        // Otherwise play resumes: praise the combo, clear the selection, idle the
                        // fairy and start the hint search, except while the guide runs.
                        PropWordText(Hit);
                        Reset();
                        BattleFairyController.Instance.PlayGameFairyAni(FairyGameState.Idle);

                        if (!isGuiding)
                        {
                            m_MGame.AISystem.ProcessCheckPossibleCombines();
                        }
                    }
                }

                break;
            case GameState.Switching:
                DestroyedVirusCount = 0;
                break;
            case GameState.ReSwitching:
                DestroyedVirusCount = 0;
                break;
            case GameState.Tweening:
                break;
            case GameState.Falling:
                // Falling only proceeds when IsFallingDone reports the current middle-layer items
                // as finished. Otherwise the state goes to Tweening.
                List<Item> allMidItems = GetAllMiddleLayerItems();

                if (IsFallingDone(allMidItems))
                {
                    float goal = 0;
                    // A 0.015-second dummy tween defers planning the fall and starting it until
                    // the tween completes, instead of doing both inside this state change.
                    DG.Tweening.DOTween.To(() => { return goal; }, x => goal = x, 1, 0.015f)
                        .OnComplete(() =>
                        {
                            ComputeItemFall();

                            ProcessItemFall();
                        });
                }
                else
                {
                    this.GameState = GameState.Tweening;
                }
                break;
            case GameState.Pause:
                break;
            case GameState.Continue:
                // Setting None first lets a later entry into Continue run this case again.
                this.GameState = GameState.None;

                // The fairy's fail animation ends in OnFairyFailAniPlayFinishCallBack, which
                // chooses between Over and the revive panel.
                BattleFairyController.Instance.PlayGameFairyAni(FairyGameState.Fail, OnFairyFailAniPlayFinishCallBack);
                // When CheckLimitConditionVariable returns false, the combo is cleared. Levels
                // with a move limit show "NoMoreMove"; all others show "OutOfTime".
                if (!CheckLimitConditionVariable())
                {
                    Hit = 0;
                    if (m_MGame.DM.curLevelData.moves != 0)
                    {
                        m_MGame.PromptWordPanelUI.PropWord("NoMoreMove");
                    }
                    else
                    {
                        m_MGame.PromptWordPanelUI.PropWord("OutOfTime");
                    }
                }
                break;
            case GameState.Win:
                // Win resets to None before starting the fairy win animation and the success flow.
                this.GameState = GameState.None;
                BattleFairyController.Instance.PlayGameFairyAni(FairyGameState.Win, OnFairyWinAniPlayFinishCallBack);
                DealWithAfterSuccess();
                break;
            case GameState.Over:
                this.GameState = GameState.None;

                m_MGame.FailPanelUI.Show();
                break;
            // Update rebuilds the train roads.
            case GameState.Update:
                UpdateTrainRoads();
                break;
            // Starts the bonus phase: clears the combo, blocks package clicks and drops the item
            // generator, so new items become random plain pieces.
            case GameState.Matching:
                this.GameState = GameState.None;
                Hit = 0;
                PackageAniController.Instance.isAllowClick = false;
                itemProbGenerator = null;

                GenRandHVTool();
                break;
        }
        // This check reads the state as it stands after the switch, which the case may already
        // have changed (for example to None or Tweening). The hint search is stopped only if the
        // resulting state is in this list.
        if (this.GameState == GameState.Win || this.GameState == GameState.Over || this.GameState == GameState.Matching ||
            this.GameState == GameState.Continue || this.GameState == GameState.Destroying || this.GameState == GameState.Tweening
                || this.GameState == GameState.Falling)
        {
            m_MGame.AISystem.StopCheckPossibleCombinesCoroutine();
        }
    }

    private void Reset()
    {
        curSelectedSquare = null;
    }

    /// <summary>
    /// Returns a random point on the perpendicular bisector of the two points, for use as a curve
    /// control point. Example: (0,0) and (2,2) have midpoint (1,1) and bisector slope −1; an offset
    /// of +0.3 gives (1.3, 0.7). Z is always 0.
    /// </summary>
    public Vector3 GetPathPoint(Vector3 point1, Vector3 point2)
    {
        float x0 = (point1.x + point2.x) / 2f;
        float y0 = (point1.y + point2.y) / 2f;

        float x = 0;
        float y = 0;

        // The offset is 0.1 to 0.5 in x, and its side of the midpoint is chosen at random.
        float offset = UnityEngine.Random.Range(0.1f, 0.5f);
        int randValue = UnityEngine.Random.Range(0, 2);
        if (randValue == 0)
        {
            x = x0 + offset;
            // Expands y = −(dx/dy)·(x − x0) + y0, where dx and dy are the differences between the
            // points.
            y = -(point2.x - point1.x) / (point2.y - point1.y) * (x0 + offset) + (point2.x - point1.x) / (point2.y - point1.y) * (point1.x + point2.x) / 2f + (point1.y + point2.y) / 2f;
        }
        else
        {
            x = x0 - offset;
            y = -(point2.x - point1.x) / (point2.y - point1.y) * (x0 - offset) + (point2.x - point1.x) / (point2.y - point1.y) * (point1.x + point2.x) / 2f + (point1.y + point2.y) / 2f;
        }

        return new Vector3(x, y, 0);
    }

    /// <summary>
    /// Clears both panel flags before the timers that set them again. Shows the success panel after
    /// 0.5 seconds and records the win before PropTurntablePanel reads the win count.
    /// </summary>
    private void DealWithAfterSuccess()
    {
        isTurntableDealt = false;
        isEvaluateDealt = false;

        m_MGame.TimeSystem.CreateTimer(0.5f, delegate ()
        {
            m_MGame.SuccessPanelUI.Show();
        });

        // This call must come before PropTurntablePanel, which checks whether the win count is
        // exactly 1.
        m_MGame.DM.playerData.SetLevelWinTimes(m_MGame.curPlayingLevel);

        PropTurntablePanel();
        PropEvaluatePanel();
    }

    private void OnFairyWinAniPlayFinishCallBack(TrackEntry trackEntry)
    {

    }

    private void DelayToShowTurnTablePanel()
    {
        m_MGame.TurntablePanelUI.Show();
        isTurntableDealt = true;
    }

    //精灵死亡动画播完时的回调
    private void OnFairyFailAniPlayFinishCallBack(TrackEntry trackEntry)
    {
        // If CheckLimitConditionVariable returns true once the fail animation has played, the game
        // goes to Over; otherwise the revive panel is offered.
        if (CheckLimitConditionVariable())
        {
            this.GameState = GameState.Over;
        }
        else
        {
            m_MGame.RevivePanelUI.Show();
        }
    }

    private void PropTurntablePanel()
    {
        if (m_MGame.DM.curLevelData.hard == 1 && m_MGame.DM.playerData.GetLevelWinTimes(m_MGame.curPlayingLevel) == 1)   //第一次赢这关，且是困难关卡
        {
            m_MGame.TimeSystem.CreateTimer(1.25f, DelayToShowTurnTablePanel);
        }
        else
        {
            isTurntableDealt = true;
        }
    }

    private void PropEvaluatePanel()
    {
        if (m_MGame.DM.curLevelData.evaluateStart == 1)  //有赞美界面
        {
            m_MGame.TimeSystem.CreateTimer(1.25f, DelayToShowEvaluatePanel);
        }
        else
        {
            isEvaluateDealt = true;
        }
    }

    private void DelayToShowEvaluatePanel()
    {
        m_MGame.EvaluatePanelUI.Show();
        isEvaluateDealt = true;
    }

    /// <summary>
    /// Asks every fallable middle-layer item to follow its recorded climb path, then moves to
    /// Tweening while the paths play.
    /// </summary>
    private void ProcessAllAniItemsClimb()
    {
        // Scans from the highest column index to 0, and within each column from the highest row
        // index to 0. GetSquare takes the row first.
        for (int i = m_MGame.DM.curLevelData.col - 1; i >= 0; i--)
        {
            for (int j = m_MGame.DM.curLevelData.row - 1; j >= 0; j--)
            {
                Square square = GetSquare(j, i);
                if (square != null && square.IsHaveItem((int)LayerCategory.Middle) && square.ItemsDic[(int)LayerCategory.Middle].ItemData.canFall)
                {
                    square.ItemsDic[(int)LayerCategory.Middle].ClimbAroundPath();
                }
            }
        }

        this.GameState = GameState.Tweening;
    }

    /// <summary>
    /// Plays the paths planned by ComputeItemFall. Squares are visited in the same order as during
    /// planning.
    /// </summary>
    private void ProcessItemFall()
    {
        for (int i = m_MGame.DM.curLevelData.col - 1; i >= 0; i--)
        {
            for (int j = m_MGame.DM.curLevelData.row - 1; j >= 0; j--)
            {
                Square square = GetSquare(j, i);
                if (square != null && square.IsHaveItem((int)LayerCategory.Middle) && square.ItemsDic[(int)LayerCategory.Middle].ItemData.canFall)
                {
                    square.ItemsDic[(int)LayerCategory.Middle].FallAroundPath();
                }
            }
        }
    }

    /// <summary>
    /// Simulates the fall one step at a time. Each step clears all busy flags, scans the grid three
    /// times to move items down, diagonally right or diagonally left, then spawns items at
    /// generators. Each move is recorded as a FallInfo tagged with the step number. The loop
    /// repeats while the pass ends with isFalled true.
    /// </summary>
    private void ComputeItemFall()
    {
        bool isFalled = true;
        int step = 0;

        while (isFalled)
        {
            isFalled = false;
            // IsBusy is cleared at the start of each step, so an item can move again in the next
            // step.
            List<Item> tempItems = GetAllMiddleLayerItems();
            for (int i = 0; i < tempItems.Count; i++)
            {
                tempItems[i].IsBusy = false;
            }

            // Three sweeps per step let items move into squares that were emptied earlier in the
            // same step.
            for (int t = 0; t < 3; t++)
            {
                for (int i = m_MGame.DM.curLevelData.col - 1; i >= 0; i--)
                {
                    for (int j = m_MGame.DM.curLevelData.row - 1; j >= 0; j--)
                    {
                        Square fromSquare = GetSquare(j, i);
                        // Skips missing squares, squares with nothing that can fall, and middle
                        // items already marked busy.
                        if (fromSquare == null || !fromSquare.IsHaveFallableItem() || fromSquare.IsHaveItem((int)LayerCategory.Middle) && fromSquare.ItemsDic[(int)LayerCategory.Middle].IsBusy)
                        {
                            continue;
                        }

                        bool hasGateWay = false;
                        Square toSquare = null;

                        // Gateway coordinates are 1-based, hence j + 1 and i + 1 here and the
                        // minus 1 when finding the exit square.
                        GateWay gateWay = GetGateWayFrom(j + 1, i + 1);
                        if (gateWay != null)
                        {
                            hasGateWay = true;
                            // With a gateway, the item's destination is the exit square instead of
                            // the square directly below.
                            toSquare = GetSquare(gateWay.row2 - 1, gateWay.col2 - 1);
                        }
                        else
                        {
                            toSquare = GetDownNeighbor(fromSquare);
                        }
                        //正下方
                        if (toSquare != null && CanBeFalled(toSquare) && CanPassThrough(fromSquare, Direction.DOWN))
                        {
                            isFalled = ProcessOnFall(fromSquare, toSquare, new FallInfo(step, toSquare, hasGateWay));
                        }
                        else
                        {
                            //正下方的右方的格子
                            if (hasGateWay)
                            {
                                if (toSquare != null)
                                {
                                    toSquare = GetRightNeighbor(toSquare);
                                }
                            }
                            else
                            {
                                toSquare = GetRightDownNeighbor(fromSquare);
                            }

                            // A diagonal move to the right needs a target that can accept an item,
                            // has no vertical feed (CheckVerticalAccess is false), and an open
                            // passage on both sides. With a gateway, the square to the right of
                            // the exit is used.
                            if (toSquare != null && CanBeFalled(toSquare) && !CheckVerticalAccess(toSquare) && CanPassThrough(toSquare, Direction.LEFT_UP) && CanPassThrough(fromSquare, Direction.RIGHT_DOWN))
                            {
                                isFalled = ProcessOnFall(fromSquare, toSquare, new FallInfo(step, toSquare, hasGateWay));
                                if (isFalled)
                                {
                                    // After a diagonal move, the loop indices are set back to
                                    // their starting values so the grid is scanned again.
                                    j = m_MGame.DM.curLevelData.row - 1;
                                    i = m_MGame.DM.curLevelData.col - 1;
                                }
                            }
                            else
                            {
                                //正下方的左方的格子
                                if (hasGateWay)
                                {
                                    if (toSquare != null)
                                    {
                                        toSquare = GetLeftNeighbor(toSquare);
                                    }
                                }
                                else
                                {
                                    toSquare = GetLeftDownNeighbor(fromSquare);
                                }

                                if (toSquare != null && CanBeFalled(toSquare) && !CheckVerticalAccess(toSquare) && CanPassThrough(toSquare, Direction.RIGHT_UP) && CanPassThrough(fromSquare, Direction.LEFT_DOWN))
                                {
                                    isFalled = ProcessOnFall(fromSquare, toSquare, new FallInfo(step, toSquare, hasGateWay));
                                    if (isFalled)
                                    {
                                        j = m_MGame.DM.curLevelData.row - 1;
                                        i = m_MGame.DM.curLevelData.col - 1;
                                    }
                                }
                                else
                                {
                                    //当前格子停止下落，无处可去
                                }
                            }
                        }
                    }
                }
            }

            // Items with IDs 18 and 19 are only spawned when their target still needs them and
            // none are on the board. A successful spawn counts as movement for this step.
            if (CheckNeedGenFruitItem(18))
            {
                isFalled |= GenFruitItemAtRandomGenSquare(18, step);
            }

            if (CheckNeedGenFruitItem(19))
            {
                isFalled |= GenFruitItemAtRandomGenSquare(19, step);
            }

            //产生新方块属于下落的一种情况
            for (int i = 0; i < createrList.Count; i++)
            {
                // Each creator square that can accept an item gets a new one, so the loop keeps
                // going while any creator square has room.
                if (CanBeFalled(createrList[i]))
                {
                    Item newItem = null;
                    if (itemProbGenerator != null)
                    {
                        GenItemInfo info = itemProbGenerator.GetGenItemInfo();
                        info.square = createrList[i];

                        newItem = GenNewItemAtTargetSquare(info, true);
                    }
                    else
                    {
                        // Without a generator, a new item is a plain piece with color 0 to 5
                        // (Range(0, 6)) and 1 HP.
                        GenItemInfo info = new GenItemInfo();
                        info.ID = ItemID.Piece;
                        info.Color = UnityEngine.Random.Range(0, 6);
                        info.HP = 1;
                        info.square = createrList[i];

                        newItem = GenNewItemAtTargetSquare(info, true);
                    }

                    Vector3 pos = createrList[i].transform.localPosition;
                    // The item starts hidden (alpha 0) above the creator square, and its final
                    // world position comes from GetUpSidePos. Its path starts with the creator
                    // square at this step.
                    pos.y += 0.512f;
                    newItem.transform.localPosition = pos;
                    newItem.transform.position = createrList[i].GetUpSidePos();
                    newItem.ResetRenderAlpha(0);

                    newItem.IsNewGen = true;

                    newItem.FallPath.Add(new FallInfo(step, createrList[i], false));
                    isFalled = true;
                }
            }

            // Step numbers order the FallInfo entries across items, so paths can be played in step
            // order.
            step++;
        }
    }

    /// <summary>
    /// Turns the level's 1-based entry coordinates into squares, skipping missing squares and exit
    /// squares. The result is empty if the level lists no entries.
    /// </summary>
    private List<Square> GetGenSquares()
    {
        List<Square> genSquares = new List<Square>();
        if (m_MGame.DM.curLevelData.enterList.Count != 0)
        {
            for (int i = 0; i < m_MGame.DM.curLevelData.enterList.Count; i++)
            {
                Square square = GetSquare(m_MGame.DM.curLevelData.enterList[i].row - 1, m_MGame.DM.curLevelData.enterList[i].col - 1);
                if (square != null && !square.IsExit)
                {
                    genSquares.Add(square);
                }
            }
        }
        return genSquares;
    }

    /// <summary>
    /// Spawns an item with the given ID at a random entry square that can accept it. Rejected
    /// squares are removed and another is drawn. It returns true only when an item was placed and
    /// the generator is present.
    /// </summary>
    private bool GenFruitItemAtRandomGenSquare(int id, int step)
    {
        List<Square> genSquares = GetGenSquares();
        Square selectSquare = genSquares[UnityEngine.Random.Range(0, genSquares.Count)];
        // The loop ends when a square accepts an item or the list runs out; the final CanBeFalled
        // check decides whether anything spawns.
        while (!CanBeFalled(selectSquare) && genSquares.Count > 0)
        {
            genSquares.Remove(selectSquare);
            if (genSquares.Count > 0)
            {
                selectSquare = genSquares[UnityEngine.Random.Range(0, genSquares.Count)];
            }
        }

        // With no generator (as in the bonus phase), nothing spawns here, even when a square is
        // free.
        if (CanBeFalled(selectSquare) && itemProbGenerator != null)
        {
            Item newItem = null;
            if (itemProbGenerator != null)
            {
                GenItemInfo info = new GenItemInfo();
                info.ID = id;
                info.Color = -1;//水果无颜色区分
                info.HP = 1;
                info.square = selectSquare;

                newItem = GenNewItemAtTargetSquare(info, true);
            }

            Vector3 pos = selectSquare.transform.localPosition;
            pos.y += 0.512f;
            newItem.transform.localPosition = pos;

            newItem.IsNewGen = true;

            newItem.FallPath.Add(new FallInfo(step, selectSquare, false));

            return true;
        }

        return false;
    }

    /// <summary>
    /// Needs a target with this ID, a remaining count above zero, and no live item with this ID on
    /// the board.
    /// </summary>
    private bool CheckNeedGenFruitItem(int id)
    {
        bool needGen = false;
        Target target = GetTarget(id);
        // Items being destroyed are not counted, so a replacement can spawn while the last one is
        // still being removed.
        if (target != null && targetNumDic[target] > 0 && GetAllItemByID(id).Count == 0)
        {
            needGen = true;
        }

        return needGen;
    }

    /// <summary>
    /// Collects items with the given ID from every square. Only layer indices 1 to 3 returned by
    /// GetItem count, and destroying items are included only on request.
    /// </summary>
    private List<Item> GetAllItemByID(int id, bool includeDestroying = false)
    {
        List<Item> items = new List<Item>();
        List<Square> allSquares = GetAllSquares();
        for (int i = 0; i < allSquares.Count; i++)
        {
            Square square = allSquares[i];
            int itemIdx = square.GetItem(id);

            if (itemIdx >= 1 && itemIdx <= 3)
            {
                if (square.ItemsDic[itemIdx].IsDestroying)
                {
                    if (includeDestroying)
                    {
                        items.Add(square.ItemsDic[itemIdx]);
                    }
                }
                else
                {
                    items.Add(square.ItemsDic[itemIdx]);
                }
            }
        }
        return items;
    }

    /// <summary>
    /// Returns the first target key whose itemID matches, or null if there is none.
    /// </summary>
    private Target GetTarget(int id)
    {
        Target target = null;
        foreach (Target key in targetNumDic.Keys)
        {
            if (key.itemID == id)
            {
                target = key;
                break;
            }
        }
        return target;
    }
}
