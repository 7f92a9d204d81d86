/*
 * Plays and recycles the board's visual effects. At construction it loads every effect prefab from
 * a Resources folder into a name-keyed dictionary. Each Play method asks GetEffectObjFromPool for
 * an instance by that name, places, turns and starts it, and often drives its motion or lifetime
 * with DOTween tweens and sequences. Every instance handed out stays in ReleaseEffectList until
 * DestroySelf returns it. Update polls that list each frame and finishes non-special effects whose
 * particle system has stopped, running their callback first. On return only effect_xiaochu_
 * instances go back to the pool; all others are destroyed.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Callback type for PlayTailEffect; it receives the square that was passed in with the tail, at
/// the moment the tail lands.
/// </summary>
public delegate void OnSquareFinishCallBack(Square sq);

public class EffectSystem : IGameSystem
{
    #region 成员变量定义

    //锁的特效预设体
    private GameObject LockEffectPrefab;

    //烟花特效
    private GameObject FireworkEffectPrefab;

    //自选效果
    private GameObject KnapToolSelectedEffectPrefab;

    //道具动画
    private GameObject KnapToolUsingEffectPrefab;

    //炸弹动画
    private GameObject BombEffectPrefab;

    //道具B转换动画
    private GameObject SameLineFlashPrefab;

    //道具B生成Prefab
    private GameObject SameLine2Prefab;

    //道具B交换结束后效果
    private GameObject SameGlowPrefab;

    //定时炸弹效果
    private GameObject timerBomb;

    /// <summary>
    /// Loaded as "effect_hengshuxiao_1"; PlayHVToolEffect takes its instances by that name rather
    /// than through this field.
    /// </summary>
    private GameObject HVEffectPrefab;

    //道具合成动画
    private GameObject SynthetiseEffectPrefab;
    /// <summary>
    /// PlaySynthetiseEffect picks the plain, T-shaped or L-shaped merge prefab by direction, always
    /// by name through the pool.
    /// </summary>
    private GameObject SynthetiseTEffectPrefab;
    private GameObject SynthetiseLEffectPrefab;

    //道具合成尾巴特效
    private GameObject TailEffectPrefab;

    //生成屎壳郎动画
    private GameObject RandGenToolEffectPrefab;

    //收集尾巴动画
    private GameObject CollectTailEffectPrefab;

    //星星特效，输掉游戏收集星星时候的特效
    private GameObject StarEffectPrefab;

    /// <summary>
    /// Loaded under the key "effect_level_up".
    /// </summary>
    private GameObject LevelUpEffectPrefab;

    //小额奖励
    private GameObject GiftBoxEffectPrefab;


    //道具消除特效
    private GameObject[] itemMatchEffectPrefabs = new GameObject[6];

    //石头消除特效
    private GameObject[] StoneEffectPrefabs = new GameObject[5];

    //巧克力动画
    private GameObject[] ChocolateEffectPrefabs = new GameObject[2];

    //果酱动画
    private GameObject[] JellyEffectPrefabs = new GameObject[2];

    //移动石头特效
    private GameObject[] MoveStonePrefabs = new GameObject[2];

    //沥青特效
    private GameObject[] OilEffectPrefabs = new GameObject[2];

    //遮罩层特效（蛋糕）
    private GameObject[] CakeEffectPrefabs = new GameObject[3];

    /// <summary>
    /// Holds effect_same_01 to effect_same_03 by index; effect_same_01 is the ball used by both
    /// ball tool effects and effect_same_03 the one Play2BallEffect plays.
    /// </summary>
    private GameObject[] SameEffectPrefabs = new GameObject[3];

    //Same球额外效果特效
    private GameObject[] Same02Prefabs = new GameObject[6];


    //通用特效路径
    string path = "Effects/Common/";

    //特效对象池（注，类似于屎壳郎，炸弹等生成元素都有对象池，主要是为了避免这种特效在同一时刻播放，在出现频繁生成和取消时，会出现卡顿）
    private Dictionary<string, List<GenEffectInfo>> VariableEffectObjPool = new Dictionary<string, List<GenEffectInfo>>();

    //正在播放的特效
    private List<GenEffectInfo> ReleaseEffectList = new List<GenEffectInfo>();

    //预设体集合
    private Dictionary<string, GameObject> prefabDic = new Dictionary<string, GameObject>();

    #endregion

    #region 特效生成信息

    /// <summary>
    /// Handle to one instantiated effect. The same object is the idle pool item and the entry in
    /// the active list, and its name decides which idle list it returns to.
    /// </summary>
    public class GenEffectInfo
    {
        /// <summary>
        /// Key of the prefab and of the idle list. It stays null when no prefab exists under the
        /// requested name, and it is cleared when the instance is destroyed on return.
        /// </summary>
        public string effectName;

        /// <summary>
        /// Instance cloned from the prefab; null when the name had no prefab.
        /// </summary>
        public GameObject effectObj;

        /// <summary>
        /// The particle system Update watches. For effect_same_01 and effect_same_03 it comes from
        /// the second child, for the four tail names it is left null, and for every other name it
        /// comes from the first child.
        /// </summary>
        public ParticleSystem effectParitcie;

        /// <summary>
        /// Set only for effect_same_03, from its first child.
        /// </summary>
        public Animator effectAnimator;

        /// <summary>
        /// Run by whichever code finishes the effect (Update or a timer), just before the effect is
        /// returned.
        /// </summary>
        public OnFinishCallBack OnEffectFinishCallBack;
        
        /// <summary>
        /// Returns the effect through the manager singleton's EffectSystem, so that instance must
        /// be the one that handed this effect out.
        /// </summary>
        public void DestroySelf()
        {
            MatchGameSubSystemMgr.Instance.EffectSystem.RebackEffectObjToPool(this);
        }
    }

    #endregion

    #region 构造函数和初始函数
    public EffectSystem(MatchGameSubSystemMgr mGame) : base(mGame)
    {
        // Loading happens here, so the system can play effects as soon as it is constructed.
        Initialize();
    }

    /// <summary>
    /// A second call would make the first prefabDic.Add throw, because Dictionary.Add rejects a key
    /// that is already present.
    /// </summary>
    public override void Initialize()
    {
        LoadAllEffects();
    }

    /// <summary>
    /// Each prefab is stored under the same name it is loaded by, relative to path. Resources.Load
    /// gives null for a missing asset and that null is stored, so a missing file only shows up when
    /// its effect is requested.
    /// </summary>
    private void LoadAllEffects()
    {
        GiftBoxEffectPrefab = Resources.Load(path + "effect_lihe") as GameObject;
        prefabDic.Add("effect_lihe", GiftBoxEffectPrefab);

        BombEffectPrefab = Resources.Load(path + "effect_bomb") as GameObject;
        prefabDic.Add("effect_bomb", BombEffectPrefab);

        LevelUpEffectPrefab = Resources.Load(path + "effect_level_up") as GameObject;
        prefabDic.Add("effect_level_up", LevelUpEffectPrefab);

        //蛋糕
        for (int i = 1; i <= 3; i++)
        {
            // i runs from 1 to 3 and fills slot i-1; for example, i = 2 loads "effect_cake2" into
            // CakeEffectPrefabs[1].
            var prefab = Resources.Load(path + "effect_cake" + i) as GameObject;
            CakeEffectPrefabs[i - 1] = prefab;
            prefabDic.Add("effect_cake" + i, prefab);
        }

        for (int i = 1; i <= 2; i++)
        {
            var prefab = Resources.Load(path + "effect_chocolate" + i) as GameObject;
            ChocolateEffectPrefabs[i - 1] = prefab;
            prefabDic.Add("effect_chocolate" + i, prefab);
        }

        HVEffectPrefab = Resources.Load(path + "effect_hengshuxiao_1") as GameObject;
        prefabDic.Add("effect_hengshuxiao_1", HVEffectPrefab);

        SynthetiseEffectPrefab = Resources.Load(path + "effect_synthetise") as GameObject;
        prefabDic.Add("effect_synthetise", SynthetiseEffectPrefab);

        SynthetiseTEffectPrefab = Resources.Load(path + "effect_synthetise_T") as GameObject;
        prefabDic.Add("effect_synthetise_T", SynthetiseTEffectPrefab);

        SynthetiseLEffectPrefab = Resources.Load(path + "effect_synthetise_L") as GameObject;
        prefabDic.Add("effect_synthetise_L", SynthetiseLEffectPrefab);

        for (int i = 1; i <= 2; i++)
        {
            var prefab = Resources.Load(path + "effect_jelly" + i) as GameObject;
            JellyEffectPrefabs[i - 1] = prefab;
            prefabDic.Add("effect_jelly" + i, prefab);
        }

        LockEffectPrefab = Resources.Load(path + "effect_lock1") as GameObject;
        prefabDic.Add("effect_lock1", LockEffectPrefab);

        for (int i = 1; i <= 2; i++)
        {
            var prefab = Resources.Load(path + "effect_move_stone" + i) as GameObject;
            MoveStonePrefabs[i - 1] = prefab;
            prefabDic.Add("effect_move_stone" + i, prefab);
        }

        for (int i = 1; i <= 2; i++)
        {
            var prefab = Resources.Load(path + "effect_oil" + i) as GameObject;
            OilEffectPrefabs[i - 1] = prefab;
            prefabDic.Add("effect_oil" + i, prefab);
        }

        for (int i = 1; i <= 3; i++)
        {
            // Produces the keys effect_same_01, effect_same_02 and effect_same_03.
            var prefab = Resources.Load(path + "effect_same_0" + i) as GameObject;
            SameEffectPrefabs[i - 1] = prefab;
            prefabDic.Add("effect_same_0" + i, prefab);
        }

        SameLineFlashPrefab = Resources.Load(path + "effect_lineflash") as GameObject;
        prefabDic.Add("effect_lineflash", SameLineFlashPrefab);

        SameLine2Prefab = Resources.Load(path + "effect_same_Tail") as GameObject;
        prefabDic.Add("effect_same_Tail", SameLine2Prefab);

        SameGlowPrefab = Resources.Load(path + "effect_same_glow") as GameObject;
        prefabDic.Add("effect_same_glow", SameGlowPrefab);

        for (int i = 0; i < 6; i++)
        {
            // This loop starts at 0, giving effect_same_02_0 to effect_same_02_5: the bursts that
            // the ball tool effects pick by item color.
            var prefab = Resources.Load(path + "effect_same_02_" + i) as GameObject;
            Same02Prefabs[i] = prefab;
            prefabDic.Add("effect_same_02_" + i, prefab);
        }

        for (int i = 1; i <= 5; i++)
        {
            var prefab = Resources.Load(path + "effect_stone" + i) as GameObject;
            StoneEffectPrefabs[i - 1] = prefab;
            prefabDic.Add("effect_stone" + i, prefab);
        }

        timerBomb = Resources.Load(path + "effect_time_bomb") as GameObject;
        prefabDic.Add("effect_time_bomb", timerBomb);

        StarEffectPrefab = Resources.Load(path + "effect_star") as GameObject;
        prefabDic.Add("effect_star", StarEffectPrefab);

        TailEffectPrefab = Resources.Load(path + "effect_tail") as GameObject;
        prefabDic.Add("effect_tail", TailEffectPrefab);

        RandGenToolEffectPrefab = Resources.Load(path + "effect_randgentool") as GameObject;
        prefabDic.Add("effect_randgentool", RandGenToolEffectPrefab);

        FireworkEffectPrefab = Resources.Load(path + "effect_fireworks_bomb") as GameObject;
        prefabDic.Add("effect_fireworks_bomb", FireworkEffectPrefab);

        KnapToolSelectedEffectPrefab = Resources.Load(path + "effect_props_select") as GameObject;
        prefabDic.Add("effect_props_select", KnapToolSelectedEffectPrefab);

        KnapToolUsingEffectPrefab = Resources.Load(path + "effect_props_beat") as GameObject;
        prefabDic.Add("effect_props_beat", KnapToolUsingEffectPrefab);

        CollectTailEffectPrefab = Resources.Load(path + "effect_collect_tail") as GameObject;
        prefabDic.Add("effect_collect_tail", CollectTailEffectPrefab);

        for (int i = 0; i <= 5; i++)
        {
            // Also runs from 0 to 5. Names containing effect_xiaochu_ are the only ones
            // RebackEffectObjToPool keeps for reuse.
            var prefab = Resources.Load(path + "effect_xiaochu_" + i) as GameObject;
            itemMatchEffectPrefabs[i] = prefab;
            prefabDic.Add("effect_xiaochu_" + i, prefab);
        }
    }
    #endregion

    #region 获取特效预设体
    /// <summary>
    /// 根据特效名字得到预设体
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    private GameObject GetPrefab(string effectName)
    {
        // An unknown name yields null, which GetNewEffectInfo turns into an empty GenEffectInfo.
        GameObject prefab = null;
        if (prefabDic.ContainsKey(effectName))
        {
            prefab = prefabDic[effectName];
        }

        return prefab;
    }
    #endregion

    #region 特效播放函数

    #region 特效飞尾巴
    /// <summary>
    /// 播放特效飞尾巴
    /// </summary>
    /// <param name="startPos">起始位置</param>
    /// <param name="endPos">终点位置</param>
    /// <param name="callBack">到达目标点的回调函数</param>
    public void PlayTailEffect(string effectName, Vector3 startPos, Vector3 endPos, OnSquareFinishCallBack callBack, Square square)
    {
        // Update never finishes tail names, so this method returns the instance itself.
        var tailEffectInfo = GetEffectObjFromPool(effectName);
        tailEffectInfo.effectObj.transform.position = startPos;
        tailEffectInfo.effectObj.transform.localScale = Vector3.one;
        // Here the particle system is read from the root object, not from the child that
        // GenEffectInfo holds.
        var particle = tailEffectInfo.effectObj.transform.GetComponent<ParticleSystem>();
        // The renderer stays hidden for the first 0.35 s of the 0.75 s flight, so the tail only
        // appears partway along its path.
        particle.GetComponent<Renderer>().enabled = false;
        
        float clock = 0.0f;
        // Tweening a throwaway float serves only as a timer.
        DOTween.To(() => clock, t => clock = t, 1, 0.35f).OnComplete(() =>
        {
            particle.GetComponent<Renderer>().enabled = true;
        });
        
        float x = 0;
        float y = 0;
        x = startPos.x;
        // x eases in cubically from start to end over 0.75 s, and each update recomputes y and
        // forces z to 0.
        DOTween.To(() => x, t => x = t, endPos.x, 0.75f).SetEase(Ease.InCubic)
            .OnUpdate(() =>
            {
                // y follows a parabola in x: with start (0,0), end (2,4) and x at 1, y = 4 *
                // (1/2)^2 = 1. A start and end with the same x give no parabola: y is the end's.
                float part = endPos.x != startPos.x ? (x - startPos.x) / (endPos.x - startPos.x) : 1;
                y = (endPos.y - startPos.y) * Mathf.Pow(part, 2) +
                          startPos.y;
                tailEffectInfo.effectObj.transform.position = new Vector3(x, y, 0);
            }).OnComplete(() =>
            {
                // Callers must pass a callback, because the instance is returned only on this
                // branch.
                if (callBack != null)
                {
                    callBack(square);
                    // Moving the tail to its own current position is just a 4 s wait after the
                    // callback, before the object is returned.
                    tailEffectInfo.effectObj.transform.DOMove(tailEffectInfo.effectObj.transform.position, 4f)
                        .OnComplete(() =>
                        {
                            tailEffectInfo.DestroySelf();
                        });
                }
            });
    }
    #endregion

    #region 播放Same的特效
    public void Play2BallEffect(Vector3 pos, int type, OnFinishCallBack OnEffectFinishCallBack = null)
    {
        var ballEffect = PlayEffect("effect_same_03", pos);
        // Type 0 keeps the ball level and type 1 turns it 90 degrees. Any other value leaves the
        // prefab's own rotation, since this name is destroyed on return and each call gets a fresh
        // instance.
        if (type == 0)
        {
            ballEffect.effectObj.transform.localEulerAngles = Vector3.zero;
        }
        else if (type == 1)
        {
            ballEffect.effectObj.transform.localEulerAngles = new Vector3(0, 0, 90);
        }

        // 0.57421875 is the same scale the ball tool effects give their ball and tails.
        ballEffect.effectObj.transform.GetChild(0).localScale = Vector3.one * 0.57421875f;
        // Only effect_same_03 gets effectAnimator set, so this line relies on that name.
        ballEffect.effectAnimator.enabled = true;

        // Update skips effect_same_03 as special, so the 8 s timer below invokes this callback
        // and returns the object.
        ballEffect.OnEffectFinishCallBack -= OnEffectFinishCallBack;
        ballEffect.OnEffectFinishCallBack += OnEffectFinishCallBack;

        #region 特效计时销毁

        float clock = 0.0f;
        DOTween.To(() => clock, t => clock = t, 1, 8f).OnComplete(() =>
        {
            if (ballEffect.OnEffectFinishCallBack != null)
            {
                ballEffect.OnEffectFinishCallBack();
            }

            ballEffect.DestroySelf();
        });
        #endregion
    }
    #endregion

    #region 播放道具合成特效
    /// <summary>
    /// 播放道具合成特效
    /// </summary>
    /// <param name="pos">生成位置</param>
    /// <param name="dir">方向</param>
    public void PlaySynthetiseEffect(Vector3 pos, SynthetiseDir dir)
    {
        String effectName = null;
        // Straight merges (H, V) use the plain prefab, the four side directions use the T prefab
        // and the four corners use the L prefab.
        if (dir == SynthetiseDir.H || dir == SynthetiseDir.V)
        {
            effectName = "effect_synthetise";
        }
        else if (dir == SynthetiseDir.Up || dir == SynthetiseDir.Down || dir == SynthetiseDir.Left ||
                 dir == SynthetiseDir.Right)
        {
            effectName = "effect_synthetise_T";
        }
        else if (dir == SynthetiseDir.LeftUp || dir == SynthetiseDir.LeftBot || dir == SynthetiseDir.RightUp ||
                 dir == SynthetiseDir.RightBot)
        {
            effectName = "effect_synthetise_L";
        }

        if (effectName == string.Empty)
        {
            return;
        }

        var effectInfo = PlayEffect(effectName, pos);

        // Up and RightUp keep the prefab's own orientation; the others turn about z. Left and V
        // use +90, Down and LeftBot use 180, Right and RightBot use -90, and LeftUp uses +90.
        switch (dir)
        {
            case SynthetiseDir.H:
                effectInfo.effectObj.transform.localEulerAngles = Vector3.zero;

                break;
            case SynthetiseDir.V:
                effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, 90);
                break;
            case SynthetiseDir.Up:
                effectInfo.effectObj.transform.localEulerAngles = Vector3.zero;
                break;
            case SynthetiseDir.Down:
                effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, 180);
                break;
            case SynthetiseDir.Left:
                effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, 90);
                break;
            case SynthetiseDir.Right:
                effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, -90);
                break;
            case SynthetiseDir.LeftUp:
                effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, 90);
                break;
            case SynthetiseDir.LeftBot:
                effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, 180);
                break;
            case SynthetiseDir.RightUp:
                effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, 0);
                break;
            case SynthetiseDir.RightBot:
                effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, -90);
                break;
        }
    }
    #endregion

    #region 播放加海棉道具效果
    /// <summary>
    /// 播放Plus道具特效
    /// </summary>
    /// <param name="ballPos"></param>
    public void PlayPlusBallToolEffect(Vector3 ballPos, List<Square> squareList, ToolEliminateType toolEliminateType,
        OnFinishCallBack finishCallBack)
    {
        // A null list still runs the callback at once, so a caller waiting on it continues either
        // way.
        if (squareList == null)
        {
            if (finishCallBack != null)
            {
                finishCallBack();
            }

            return;
        }

        // effect_same_01 is special, so Update leaves it alone; the closing callback below returns
        // it.
        var ballEffectInfo = GetEffectObjFromPool("effect_same_01");
        ballEffectInfo.effectObj.transform.position = ballPos;
        ballEffectInfo.effectObj.transform.localScale = Vector3.one * 0.57421875f;
        ballEffectInfo.effectParitcie.Play();
        // The ball's Spine animation loops on track 0 until the instance is returned.
        var spineAni = ballEffectInfo.effectObj.transform.GetChild(0).GetComponent<Spine.Unity.SkeletonAnimation>();
        spineAni.AnimationState.SetAnimation(0, "animation", true);

        // Tails and bursts are special too. They are collected here so the closing callback can
        // return every one of them.
        List<GenEffectInfo> tailList = new List<GenEffectInfo>();

        List<GenEffectInfo> burstList = new List<GenEffectInfo>();

        Sequence seq = DOTween.Sequence();

        float flySpeed = 0.735f;

        for (int i = 0; i < squareList.Count; i++)
        {
            if (squareList[i].IsHaveItem((int)LayerCategory.Middle))
            {
                // The middle item stays flagged as tweening for the whole sequence; the closing
                // callback clears the flag.
                squareList[i].ItemsDic[(int)LayerCategory.Middle].IsTweening = true;
            }


            var tailEffectInfo = GetEffectObjFromPool("effect_same_Tail");
            tailEffectInfo.effectObj.transform.localScale = Vector3.one * 0.57421875f;
            tailEffectInfo.effectObj.transform.position = ballPos;
            tailList.Add(tailEffectInfo);
            var square = squareList[i];
            // Reads the ball item without checking it exists, so every square passed in must hold
            // a middle item.
            var squareColor = squareList[i].ItemsDic[(int)LayerCategory.Middle].Color;
            var pos = squareList[i].transform.position;
            var dis = Vector3.Distance(ballPos, pos);
            // Flight time is distance / 0.735 * 0.05. For example, 1.47 units gives 2 * 0.05 = 0.1
            // s.
            var time = dis / flySpeed;
            var tween = tailEffectInfo.effectObj.transform.DOMove(squareList[i].transform.position, time * 0.05f)
                .OnComplete(() =>
                {
                    // The color index picks one of effect_same_02_0 to effect_same_02_5; no prefab
                    // is loaded for any other value.
                    var effectInfo = GetEffectObjFromPool("effect_same_02_" + squareColor);
                    effectInfo.effectObj.transform.GetChild(0).localScale = 2 * Vector3.one * 0.57421875f;
                    effectInfo.effectObj.transform.position = pos;
                    effectInfo.effectParitcie.Play();
                    burstList.Add(effectInfo);
                    // Each square becomes a tool item when its own tail lands, not when the whole
                    // sequence ends.
                    m_MGame.LevelSystem.GenNewToolItem(toolEliminateType, square);
                });
            // Appending makes the tails fly one after another: each starts only when the previous
            // one has landed.
            seq.Append(tween);
        }

        seq.Play();
        // Runs once the last tail has landed.
        seq.AppendCallback(() =>
        {
            // Here the callback runs before the tweening flags are cleared and the effects
            // returned; PlayBallToolEffect2 runs its callback last.
            if (finishCallBack != null)
            {
                finishCallBack();
            }

            for (int i = 0; i < squareList.Count; i++)
            {
                if (squareList[i].IsHaveItem((int)LayerCategory.Middle))
                {
                    squareList[i].ItemsDic[(int)LayerCategory.Middle].IsTweening = false;
                }
            }

            ballEffectInfo.DestroySelf();
            for (int i = 0; i < tailList.Count; i++)
            {
                tailList[i].DestroySelf();
            }

            for (int i = 0; i < burstList.Count; i++)
            {
                burstList[i].DestroySelf();
            }
        });
    }


    #endregion

    #region 播放球道具解锁效果
    /// <summary>
    /// 播放球道具特效
    /// </summary>
    /// <param name="ballPos"></param>
    public void PlayBallToolEffect2(Vector3 ballPos, List<Square> squareList,
        OnFinishCallBack finishCallBack)
    {
        if (squareList == null)
        {
            if (finishCallBack != null)
            {
                finishCallBack();
            }

            return;
        }

        // The setup matches the plus tool effect, but this variant creates no tool items and its
        // flights are faster.
        var ballEffectInfo = GetEffectObjFromPool("effect_same_01");
        ballEffectInfo.effectObj.transform.position = ballPos;
        ballEffectInfo.effectObj.transform.localScale = Vector3.one * 0.57421875f;
        ballEffectInfo.effectParitcie.Play();
        var spineAni = ballEffectInfo.effectObj.transform.GetChild(0).GetComponent<Spine.Unity.SkeletonAnimation>();
        spineAni.AnimationState.SetAnimation(0, "animation", true);

        List<GenEffectInfo> tailList = new List<GenEffectInfo>();

        List<GenEffectInfo> burstList = new List<GenEffectInfo>();

        Sequence seq = DOTween.Sequence();

        float flySpeed = 0.735f;

        for (int i = 0; i < squareList.Count; i++)
        {
            if (squareList[i].IsHaveItem((int)LayerCategory.Middle))
            {
                squareList[i].ItemsDic[(int)LayerCategory.Middle].IsTweening = true;
            }


            var tailEffectInfo = GetEffectObjFromPool("effect_same_Tail");
            tailEffectInfo.effectObj.transform.localScale = Vector3.one * 0.57421875f;
            tailEffectInfo.effectObj.transform.position = ballPos;
            tailList.Add(tailEffectInfo);
            // As in the plus variant, the color is read with no check that a middle item exists.
            var squareColor = squareList[i].ItemsDic[(int)LayerCategory.Middle].Color;
            var pos = squareList[i].transform.position;
            var dis = Vector3.Distance(ballPos, pos);
            var time = dis / flySpeed;
            // The factor is 0.03 here, so 1.47 units gives 2 * 0.03 = 0.06 s per square.
            var tween = tailEffectInfo.effectObj.transform.DOMove(squareList[i].transform.position, time * 0.03f)
                .OnComplete(() =>
                {
                    var effectInfo = GetEffectObjFromPool("effect_same_02_" + squareColor);
                    effectInfo.effectObj.transform.GetChild(0).localScale = 2 * Vector3.one * 0.57421875f;
                    effectInfo.effectObj.transform.position = pos;
                    effectInfo.effectParitcie.Play();
                    burstList.Add(effectInfo);
                });
            seq.Append(tween);
        }

        seq.Play();
        seq.AppendCallback(() =>
        {
            float clock = 0.0f;
            // A 0.5 s pause follows the last burst before the glow plays and the effects are
            // returned.
            DOTween.To(() => clock, t => clock = t, 1, 0.5f).OnComplete(() =>
            {
                for (int i = 0; i < squareList.Count; i++)
                {
                    if (squareList[i].IsHaveItem((int)LayerCategory.Middle))
                    {
                        squareList[i].ItemsDic[(int)LayerCategory.Middle].IsTweening = false;
                    }

                    // effect_same_glow is not special and has a particle system, so Update returns
                    // it once its particles stop; nothing here holds on to it.
                    PlayEffect("effect_same_glow", squareList[i].transform.position, null);
                }

                ballEffectInfo.DestroySelf();
                for (int i = 0; i < tailList.Count; i++)
                {
                    tailList[i].DestroySelf();
                }

                for (int i = 0; i < burstList.Count; i++)
                {
                    burstList[i].DestroySelf();
                }

                // The callback comes last, after every flag has been cleared and every effect
                // returned.
                if (finishCallBack != null)
                {
                    finishCallBack();
                }
            });
        });
    }


    #endregion
    #region 播放横竖效果
    /// <summary>
    /// 播放横竖消道具效果
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="OnEffectFinishCallBack"></param>
    public void PlayHVToolEffect(bool isH, Vector3 pos, OnFinishCallBack OnEffectFinishCallBack = null)
    {
        // One prefab serves both directions, and isH picks the rotation.
        string effectName = "effect_hengshuxiao_1";
        
        var effectInfo = GetEffectObjFromPool(effectName);
        if (effectInfo != null)
        {
            if (effectInfo.effectObj != null)
            {
                effectInfo.effectObj.transform.localScale = Vector3.one;
                if (isH)
                {
                    effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, 0);
                }
                else
                {
                    // Vertical is the horizontal prefab turned 90 degrees about z.
                    effectInfo.effectObj.transform.localEulerAngles = new Vector3(0, 0, 90);
                }

                effectInfo.effectObj.transform.position = pos;
            }

            if (effectInfo.effectParitcie != null)
            {
                effectInfo.effectParitcie.Play();
            }
            
            // Removing before adding keeps a single copy of this delegate on the effect, even if
            // it was already attached.
            effectInfo.OnEffectFinishCallBack -= OnEffectFinishCallBack;
            effectInfo.OnEffectFinishCallBack += OnEffectFinishCallBack;
        }

        #region 特效计时销毁

        // This line effect is finished after 0.75 s unless Update has already finished it by
        // particles, which clears its name when it returns it.
        float clock = 0.0f;
        DOTween.To(() => clock, t => clock = t, 1, 0.75f).OnComplete(() =>
        {
            if (effectInfo.effectName == null)
            {
                return;
            }

            if (effectInfo.OnEffectFinishCallBack != null)
            {
                effectInfo.OnEffectFinishCallBack();
            }

            effectInfo.DestroySelf();
        });
        #endregion
       
    }
    #endregion

    #region 播放普通消除效果

    /// <summary>
    /// The general play path: it takes an instance, places it and starts its particle system,
    /// leaving the finish to Update or to the caller. It returns null for a null name or for a name
    /// with no prefab.
    /// </summary>
    public GenEffectInfo PlayEffect(string effectName, Vector3 pos,
        OnFinishCallBack OnEffectFinishCallBack = null)
    {
        if (effectName == null)
        {
            return null;
        }

        var effectInfo = GetEffectObjFromPool(effectName);
        if (effectInfo.effectObj == null)
        {
            return null;
        }

        effectInfo.effectObj.transform.position = pos;
        // This requires a particle system, which the four tail names never get.
        effectInfo.effectParitcie.Play();

        effectInfo.OnEffectFinishCallBack -= OnEffectFinishCallBack;
        effectInfo.OnEffectFinishCallBack += OnEffectFinishCallBack;

        return effectInfo;
    }

    #endregion

    #endregion

    #region 特效对象池
    /// <summary>
    /// Builds a name's idle list on first use and instantiates one more instance whenever that list
    /// is empty, so a call always hands out an instance. For an unknown name that instance is
    /// empty, with a null effectObj.
    /// </summary>
    private GenEffectInfo GetEffectObjFromPool(string effectName)
    {
        // Both collections are rebuilt here after Release has set them to null.
        if (VariableEffectObjPool == null)
        {
            VariableEffectObjPool = new Dictionary<string, List<GenEffectInfo>>();
        }

        GenEffectInfo effectInfo = null;

        if (VariableEffectObjPool.ContainsKey(effectName))
        {
            if (VariableEffectObjPool[effectName].Count == 0)
            {
                var newEffectInfo = GetNewEffectInfo(effectName);
                VariableEffectObjPool[effectName].Add(newEffectInfo);
            }
        }
        else
        {
            var list = new List<GenEffectInfo>();
            var newEffectInfo = GetNewEffectInfo(effectName);
            list.Add(newEffectInfo);
            VariableEffectObjPool.Add(effectName, list);
        }

        // Takes the first idle instance and moves it to the active list, so until it is returned
        // it sits in exactly one of the two collections.
        if (VariableEffectObjPool[effectName].Count != 0)
        {
            effectInfo = VariableEffectObjPool[effectName][0];
            VariableEffectObjPool[effectName].RemoveAt(0);
        }

        if (effectInfo != null)
        {
            if (ReleaseEffectList == null)
            {
                ReleaseEffectList = new List<GenEffectInfo>();
            }

            ReleaseEffectList.Add(effectInfo);
        }

        if (effectInfo.effectObj != null)
        {
            // Pooled instances were deactivated on return; this reactivates them.
            effectInfo.effectObj.SetActive(true);
        }

        return effectInfo;
    }

    /// <summary>
    /// 将特效还归到对象池
    /// </summary>
    /// <param name="effectInfo"></param>
    public void RebackEffectObjToPool(GenEffectInfo effectInfo)
    {
        if (effectInfo.effectObj != null)
        {
            effectInfo.effectObj.SetActive(false);
        }

        // The Contains check means returning an instance that is not in the active list still
        // completes.
        if (ReleaseEffectList.Contains(effectInfo))
        {
            ReleaseEffectList.Remove(effectInfo);
        }

        // For example, "effect_xiaochu_3" goes back to its idle list for reuse, while
        // "effect_bomb" is destroyed and its fields cleared. The cleared name is what
        // PlayHVToolEffect's timer tests.
        if (IsImmediatelyDestroyEffect(effectInfo.effectName))
        {
            effectInfo.effectName = null;
            effectInfo.effectParitcie = null;
            effectInfo.effectAnimator = null;
            effectInfo.OnEffectFinishCallBack = null;
            GameObject.Destroy(effectInfo.effectObj);
        }
        else if (VariableEffectObjPool.ContainsKey(effectInfo.effectName))
        {
            // An instance is only added back when its name's list exists; GetEffectObjFromPool
            // created that list when the instance was first handed out.
            VariableEffectObjPool[effectInfo.effectName].Add(effectInfo);
        }
    }

    /// <summary>
    /// Returns true for every name that lacks "effect_xiaochu_".
    /// </summary>
    private bool IsImmediatelyDestroyEffect(string effectName)
    {
        bool res = false;

        if (!effectName.Contains("effect_xiaochu_"))
        {
            res = true;
        }

        return res;
    }

    private void DestroyEffectObj(GenEffectInfo effectInfo)
    {
    }

    #endregion

    #region 生成新的特效对象
    /// <summary>
    /// 获取新的特效
    /// </summary>
    /// <param name="effectName"></param>
    /// <returns></returns>
    private GenEffectInfo GetNewEffectInfo(string effectName)
    {
        // Always returns a new info; with no prefab it stays empty, including its name.
        var effectInfo = new GenEffectInfo();
        GameObject prefab = GetPrefab(effectName);
        if (prefab != null)
        {
            GameObject effectObj = GameObject.Instantiate(prefab);
            effectInfo.effectName = effectName;
            effectInfo.effectObj = effectObj;

            // These GetChild lookups tie the code to each prefab's child order, so reordering a
            // prefab's children changes which component is found.
            if (effectName == "effect_same_01")
            {
                effectInfo.effectParitcie = effectObj.transform.GetChild(1).GetComponent<ParticleSystem>();
            }
            else if (effectName == "effect_same_03")
            {
                effectInfo.effectParitcie = effectObj.transform.GetChild(1).GetComponent<ParticleSystem>();
                effectInfo.effectAnimator = effectObj.transform.GetChild(0).GetComponent<Animator>();
            }
            else if (effectName != "effect_lineflash" &&
                     effectName != "effect_tail" &&
                     effectName != "effect_collect_tail" &&
                     effectName != "effect_same_Tail")
            {
                effectInfo.effectParitcie = effectObj.transform.GetChild(0).GetComponent<ParticleSystem>();
            }
        }

        return effectInfo;
    }
    #endregion

    #region 释放系统
    /// <summary>
    /// 释放系统
    /// </summary>
    public override void Release()
    {
        // Only the collections are dropped; instances already created are not destroyed here, and
        // GetEffectObjFromPool rebuilds the collections on the next request.
        if (VariableEffectObjPool != null)
        {
            VariableEffectObjPool.Clear();
            VariableEffectObjPool = null;
        }

        if (ReleaseEffectList != null)
        {
            ReleaseEffectList.Clear();
            ReleaseEffectList = null;
        }
    }
    #endregion

    #region 更新函数
    /// <summary>
    /// Each frame, checks every active effect and finishes it (callback first, then return) when
    /// its animator has played past one full loop or, if it has no animator, when its particle
    /// system has stopped. Special effects and effects with neither component are left to the code
    /// that played them.
    /// </summary>
    public override void Update()
    {
        // After Release, Update does nothing until an effect is requested again.
        if (ReleaseEffectList == null)
        {
            return;
        }
        for (int i = 0; i < ReleaseEffectList.Count; i++)
        {
            // Special names are skipped whatever their state, because the methods that play them
            // also return them.
            if (IsSpecialEffect(ReleaseEffectList[i]))
            {
            } //过滤掉球新增连线特效等
            else
            if (ReleaseEffectList[i].effectAnimator != null)
            {
                if (CheckAniPlayFinish(ReleaseEffectList[i].effectAnimator))
                {
                    if (ReleaseEffectList[i].OnEffectFinishCallBack != null)
                    {
                        ReleaseEffectList[i].OnEffectFinishCallBack();
                    }

                    ReleaseEffectList[i].DestroySelf();
                }
            }
            else if (ReleaseEffectList[i].effectParitcie != null && ReleaseEffectList[i].effectParitcie.isPlaying ==
                     false)
            {
                if (ReleaseEffectList[i].OnEffectFinishCallBack != null)
                {
                    ReleaseEffectList[i].OnEffectFinishCallBack();
                }

                ReleaseEffectList[i].DestroySelf();
            }
        }
    }
    /// <summary>
    /// 判断当前播放的特效是否是特殊的特效
    /// </summary>
    /// <param name="effectInfo"> effectName == effect_tail </param>
    /// <returns></returns>
    private bool IsSpecialEffect(GenEffectInfo effectInfo) //effectInfo 中一定有effectName 值,否则返false
    {
        // Returns true only for the listed names (the tails, the ball parts, the per-color bursts
        // and the selection glow), so Update may finish every other name.
        bool res = false;
        if (effectInfo != null && effectInfo.effectName != null)
        {
            if (effectInfo.effectName.Equals("effect_tail"))
            {
                res = true;  //横竖消飛尾巴
            }
            else if (effectInfo.effectName.Equals("effect_lineflash"))
            {
                res = true; //道具Same 变化动画
            }
            else if (effectInfo.effectName.Equals("effect_same_01"))
            {
                res = true; //道具同色球底部加特效
            }
            else if (effectInfo.effectName.Equals("effect_same_02"))
            {
                res = true; //道具同色球消除效果
            }
            else if (effectInfo.effectName.Equals("effect_same_03"))
            {
                res = true; //道具同色球内部效果
            }
            else if (effectInfo.effectName.Equals("effect_same_02_0"))
            {
                res = true; //道具同色球消除效果
            }
            else if (effectInfo.effectName.Equals("effect_same_02_1"))
            {
                res = true; //道具同色球消除效果
            }
            else if (effectInfo.effectName.Equals("effect_same_02_2"))
            {
                res = true; //道具同色球消除效果
            }
            else if (effectInfo.effectName.Equals("effect_same_02_3"))
            {
                res = true; //道具同色球消除效果
            }
            else if (effectInfo.effectName.Equals("effect_same_02_4"))
            {
                res = true; //道具同色球消除效果
            }
            else if (effectInfo.effectName.Equals("effect_same_02_5"))
            {
                res = true; //道具同色球消除效果
            }
            else if (effectInfo.effectName.Equals("effect_same_Tail"))
            {
                res = true; //道具同色球飞动效果
            }
            else if (effectInfo.effectName.Equals("effect_collect_tail"))
            {
                res = true; //残局获胜后转换为Same球的效果
            }
            else if (effectInfo.effectName.Equals("effect_props_select"))
            {
                res = true; //道具预制栏左边有光效的自选锤
            }

        }

        return res;
    }

    private bool CheckAniPlayFinish(Animator animator)
    {
        bool res = false;
        // normalizedTime counts loops of the current state on layer 0. For example, 1.2 means one
        // full play plus a fifth, while exactly 1 does not yet count as finished.
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1)
        {
            res = true;
        }

        return res;
    }
    #endregion
}
