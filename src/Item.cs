/*
 * Drives one pooled board piece in a match game: it sets up its sprite, draw order, HP, colour and
 * extra value from a GenItemInfo and the level's item data, then reacts to hits, moves and
 * finishes. Crush calls lower HP and add score, and the HP setter routes every change through
 * SetItemState, which redraws the piece or, at zero, starts Destroy, which hands the object back
 * to the level pool. FallAroundPath and ClimbAroundPath turn a path list into one DOTween
 * sequence, and at door squares they spawn a short-lived copy so the piece seems to leave one spot
 * and enter another. Update runs a spring offset driven by Impuls and then eases the piece back
 * onto its square. The public busy flags are only stored here and are read and set by other
 * systems.
 */
using UnityEngine;
using System.Collections.Generic;
using Tool.Database;
using DG.Tweening;

public class Item : MonoBehaviour {
    /// <summary>
    /// Stays -1 until a caller assigns ID; the ItemData lookup and every ID-specific branch below
    /// key off this value.
    /// </summary>
    private int id = -1;
    private int hp = 1;
    /// <summary>
    /// -1 means the piece has no colour: Init sets it for non-Piece types, except that the
    /// ColorStone type copies the colour it is given.
    /// </summary>
    private int color = -1;
    public SpriteRenderer Renderer;
    public List<Sprite> SpriteList = new List<Sprite>();
    public List<Sprite> OtherSpriteList = new List<Sprite>();
    public Animator animator;
    /// <summary>
    /// Offsets into SpriteList for the pie and colour-stone types, so that HP - 1 plus the offset
    /// picks the frame; -1 means no offset has been set yet.
    /// </summary>
    private int pieIndex = -1;
    private int colorStoneIndex = -1;

    /// <summary>
    /// Looked up once, on first use, from a child object named "time".
    /// </summary>
    private SpriteRenderer TimeSprite;

    /// <summary>
    /// False while Init runs and true once it has finished.
    /// </summary>
    private bool isInited = false;

    public bool IsCrush = false; // 是否被消除

    /// <summary>
    /// Filled by callers before FallAroundPath or ClimbAroundPath; the matching finish callback
    /// clears it.
    /// </summary>
    public List<FallInfo> FallPath = new List<FallInfo>();
    public List<ClimbPathInfo> ClimbPath = new List<ClimbPathInfo>();

    private bool isSwitching = false;
    private bool isDestroying = false;
    private bool isClimbing = false;
    private bool isTweening = false;
    private bool isFalling = false;
    private bool isBusy = false;
    private bool isNewGen = false;

    /// <summary>
    /// Stored by OnInternalCrush and passed unchanged to RecycleVariableItemToPool when Destroy
    /// finishes.
    /// </summary>
    private GenItemInfo newItemGenInfo;
    private ToolEliminateInfo toolEliminateInfo;

    private bool isGlobalColorMatch;

    private string promptAniName = string.Empty;

    private Tool.Database.ItemData itemData;

    private string effectName;

    private Square square;

    private int otherValue;

    // 得分权重类型
    private EliminateScoreWieghtType weightType;

    // 提示的动画
    private Tweener tipsTween;

    private Vector3 originalScale;

    /// <summary>
    /// Velocity of the spring effect in Update; zero means the effect is idle.
    /// </summary>
    private Vector3 m_Impuls;

    /// <summary>
    /// How far the spring effect has moved the piece away from where it started.
    /// </summary>
    private Vector3 currentDeltaPos = Vector3.zero;

    public int ID {
        get { return id; }
        set { id = value; }
    }

    /// <summary>
    /// Fetches the row from the level system on every read and also caches it in itemData, which
    /// ResetPromptAni reads without fetching again.
    /// </summary>
    public Tool.Database.ItemData ItemData {
        get {
            itemData = MatchGameSubSystemMgr.Instance.LevelSystem.GetItemData(ID);
            return itemData;
        }
    }

    /// <summary>
    /// Each assignment, including one of the same value, runs SetItemState, so setting 0 here
    /// redraws the piece or destroys it.
    /// </summary>
    public int HP {
        get { return hp; }
        set {
            hp = value;
            SetItemState();
        }
    }

    public int Color {
        get {
            return color;
        }

        set { color = value; }
    }

    /// <summary>
    /// The colour is used as a direct index into SpriteList and must be below its count.
    /// </summary>
    public void SetRender(int color) {
        Renderer.sprite = SpriteList[color];
    }

    /// <summary>
    /// The alpha is set by a DOTween fade of 0.0001 s, so it takes effect on the tween's update and
    /// not within this call.
    /// </summary>
    public void ResetRenderAlpha(float value) {
        Renderer.DOFade(value, 0.0001f);
    } 

    /// <summary>
    /// Same fade, lasting 0.01 s, started after the given delay; FallAroundPath uses it to show a
    /// piece halfway through a hop.
    /// </summary>
    private void ResetRenderAlpha(float value, float delay) {
        Renderer.DOFade(value, 0.01f).SetDelay(delay);
    }

    public void SetRenderOrder(int order) {
        Renderer.sortingOrder = order;
    }

    // 设置所在的格子
    public Square Square {
        get { return square; }
        set { square = value; }
    }

    /// <summary>
    /// For ID 3 the setter also redraws the countdown sprite, so the value must be a valid index
    /// into OtherSpriteList.
    /// </summary>
    public int OtherValue {
        get {
            return otherValue;
        }
        set {
            otherValue = value;
            if (ID == 3){
                SetTimeSpriteUI();
            }
            // When an ID 3 counter reaches 0 and the level is not won, this plays a sound, calls
            // Explode2 on this square, plays an effect whose end sets the game over, and crushes
            // the piece itself.
            if (ID == 3 && otherValue == 0 && !MatchGameSubSystemMgr.Instance.LevelSystem.CheckIsWin()){
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("Bomb_Trigger",1f);
				MatchGameSubSystemMgr.Instance.LevelSystem.Explode2(this.Square,3f,6f);
                MatchGameSubSystemMgr.Instance.EffectSystem.PlayEffect("effect_time_bomb", transform.position, OnTimerBombFinishCallBack);
                OnInternalCrush(EliminateScoreWieghtType.Match);
            }
        }
    }

    /// <summary>
    /// Waits 0.35 s after the explosion effect ends before setting GameState to Over.
    /// </summary>
    private void OnTimerBombFinishCallBack() {
        MatchGameSubSystemMgr.Instance.TimeSystem.CreateTimer(0.35f, () => {
            MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Over;
        }, false, null, null);
    }

    //按钮是否处于正在切换状态
    public bool IsSwitching {
        get { return isSwitching; }
        set { isSwitching = value;}
    }

    //按钮是否处于正在销毁状态
    public bool IsDestroying {
        get { return isDestroying; }
        set { isDestroying = value; }
    }

    //按钮是否处于正在攀爬状态
    public bool IsClimbing {
        get { return isClimbing; }
        set { isClimbing = value; }
    }

    //按钮是否处于坐标正在变化状态
    public bool IsTweening {
        get { return isTweening; }
        set { isTweening = value; }
    }


    //按钮是否处于正在坠落状态（包括掉落、移动）
    public bool IsFalling {
        get { return isFalling; }
        set { isFalling = value; }
    }

    public bool IsBusy {
        get { return isBusy; }
        set { isBusy = value; }
    }

    /// <summary>
    /// Cleared when FallAroundPath starts, so it only holds until the piece's first fall.
    /// </summary>
    public bool IsNewGen {
        get { return isNewGen; }
        set { isNewGen = value; }
    }

    public Vector3 Impuls {
        get { return m_Impuls; }
        set { m_Impuls = value; }
    }

    /// <summary>
    /// Spring motion: the velocity moves the piece, the stored offset is pulled back toward zero,
    /// and the velocity is damped until the piece settles.
    /// </summary>
    void Update(){
        if (m_Impuls != Vector3.zero) {
            // Caps the speed at 4 units per second; for example (6, 0, 0) becomes (4, 0, 0), while
            // (3, 0, 0) has a squared length of 9, below 16, and is left as it is.
            if (m_Impuls.sqrMagnitude > 4f * 4f) {
                //超过上限，限制在上限
                m_Impuls = m_Impuls.normalized * 4f;
            }
            // The piece moves by velocity times delta time, and the same move is added to
            // currentDeltaPos so the offset can be removed later.
            Vector3 move = m_Impuls * UnityEngine.Time.deltaTime;
            transform.position += move;
            currentDeltaPos += move;
            // Takes back a share of the offset each frame in proportion to delta time, so the
            // piece drifts toward its starting point even while it is still moving.
            move = currentDeltaPos * UnityEngine.Time.deltaTime;
            transform.position -= move;
            currentDeltaPos -= move;
            m_Impuls -= m_Impuls * UnityEngine.Time.deltaTime; //不断减去速度成正比的负载
            m_Impuls -= currentDeltaPos * 3f; //受回力A=a*s，动画相当于弹簧在复位
            // At 50 fps (dt 0.02) this multiplies the velocity by 0.88 each frame; at dt of 1/6 s
            // or more the factor becomes 0 and stops the spring at once.
            m_Impuls *= Mathf.Max(0f,1f - UnityEngine.Time.deltaTime * 6f); //本身会自己对速度做阻力处理，配合delta非深蹲制作出弹性效果
            // The settle threshold grows with frame time: 0.04 at dt 0.02. Once the speed drops
            // below it, the offset and velocity are cleared and control passes to the onForce
            // return below.
            if (m_Impuls.magnitude < UnityEngine.Time.deltaTime * 2f) {
                onForce = true;
                currentDeltaPos = Vector3.zero;
                m_Impuls = Vector3.zero;
                return;
            }
        }

        // Needs Square to be set, because the return eases toward square's position.
        if (onForce) {
            if (transform.position != square.transform.position) {               
                // Covers 20% of the remaining gap each frame, then snaps once closer than 0.01;
                // only an exact match ends the return and clears IsTweening.
                transform.position = Vector3.Lerp(transform.position,square.transform.position,0.2f);
                if (Vector3.Distance(transform.position,square.transform.position) < 0.01f) {
                    transform.position = square.transform.position;
                }
            } else {
                onForce = false;
                IsTweening = false;
            }
        }
    }

    /// <summary>
    /// Set true when the spring settles, and cleared once the piece is exactly on its square again.
    /// </summary>
    private bool onForce = false;

    /// <summary>
    /// Expects ID to be set first, because the sorting order and the branch chosen below depend on
    /// ItemData for that ID. Running it again fully resets a pooled piece.
    /// </summary>
    public void Init(GenItemInfo itemInfo) {
        isInited = false;
        onForce = false;
        Impuls = Vector3.zero;

        if (ID == ItemID.Virus && animator != null) {
            animator.enabled = true;
        }

        // Scales the piece to 73.5 / 128 (about 0.574) of its prefab size.
        transform.localScale = Vector3.one * (73.5f / 128.0f);
        ResetRenderAlpha(1);
        // The draw order is a base of 2, 3 or 8 plus the data's layer; for example a layer of 1
        // gives 9 for the 8-based IDs and 3 for the default case.
        if (ID == 23) {
            Renderer.sortingOrder = 3 + ItemData.Layer;
        } else if (ID == ItemID.Lock || ID == 20) { //锁层和油层
            Renderer.sortingOrder = 8 + ItemData.Layer;
        } else {
            Renderer.sortingOrder = 2 + ItemData.Layer;
        }

        if (ItemData.Type == (int)ItemCategory.Piece) {
            HP = 1;

            // Colours are clamped to 0 through ItemData.Color - 1: with ItemData.Color 5, an input
            // of -2 becomes 0, 3 is kept, and 5 logs an error and falls back to 0.
            if (itemInfo.Color < 0) {
                itemInfo.Color = 0;
            }

            if (itemInfo.Color < ItemData.Color) {
                Color = itemInfo.Color;
            } else {
                Debug.LogError("不存在这样值的色彩：" + itemInfo.Color + " 使用默认色彩0");
                Color = 0;
            }

            // 是有值的基础功能块
            if (ID == 4 || ID == 21 || ID == 3) {
                // Goes through the OtherValue setter, so for ID 3 a value of 0 starts the
                // explosion at once.
                OtherValue = itemInfo.otherValue;
                if (ID == 3){//定时炸弹
                    SetTimeSpriteUI();
                }
            }

            if (Color >= 0 && Renderer != null) {
                Renderer.sprite = SpriteList[Color];
            }
		} else if (ItemData.Type == 2) {
            if (itemInfo.ID != ItemID.ColorStone){//color stone 没有颜色
                Color = -1;
            }
            else{
                Color = itemInfo.Color;
            }

            // Takes the requested layer count when it is at most ItemData.Life, using 1 for zero
            // or negative counts, and logs an error and uses 1 when it is too large.
            if (itemInfo.HP <= ItemData.Life) {
                HP = itemInfo.HP > 0 ? itemInfo.HP : 1;
            } else {
                Debug.LogError("障碍物层数没有这么大的：" + hp + " 使用默认的层数1");
                HP = 1;
            }

            if (HP <= 0) {
                HP = 1;
            }
		
            // The HP assignments above ran SetItemState with the previous pieIndex or
            // colorStoneIndex; this block redraws using the new index.
            if (HP >= 1 && Renderer != null) {
                if (ID == 23){
                    pieIndex = itemInfo.pieStartIndex;
                    Renderer.sprite = SpriteList[HP - 1 + pieIndex];
                }
                else if (ID == ItemID.ColorStone){
                    // Each colour owns five frames: Color 2 at HP 3 gives 2 * 5 + 3 - 1 = 12.
                    colorStoneIndex = itemInfo.Color * 5;
                    Renderer.sprite = SpriteList[HP - 1 + colorStoneIndex];
                }
                else{
                    Renderer.sprite = SpriteList[HP - 1];
                }
            }

		} else {
            //关卡道具在棋盘的部分
            HP = 1;
            Color = -1;
		}
		isInited = true;
	}

    /// <summary>
    /// Does nothing when the "time" child has no SpriteRenderer; if no such child exists, Find
    /// returns null and GetComponent fails.
    /// </summary>
    private void SetTimeSpriteUI(){
        if (TimeSprite == null){
            TimeSprite = transform.Find("time").GetComponent<SpriteRenderer>();
        }
        if (TimeSprite != null){
            TimeSprite.sprite = OtherSpriteList[OtherValue];
        }
    }

	//发送者为自身
	private void SetItemState() 
	{
		// Only type 2 redraws here, choosing the frame from HP as Init does; frame indexes below 0
		// are skipped for the pie and colour-stone types.
		switch (ItemData.Type) {
		case (int)ItemCategory.Piece:
				//基础无障碍功能道具
				break;
		case 2:
				if (HP > 0 && Renderer != null) {
                if (ID == 23){//cut pie
                    int index = HP - 1 + pieIndex;
                    if (index >= 0){
                    Renderer.sprite = SpriteList[HP - 1 + pieIndex]; 
                    }
                }
                else if (ID == ItemID.ColorStone) {//color stone
                    int index = HP - 1 + colorStoneIndex;
                    if (index >= 0){
                        Renderer.sprite = SpriteList[index];
                    }
                }
                else{
                    Renderer.sprite = SpriteList[HP - 1];
                }
				}
				break;
		case (int)ItemCategory.Tool:
				//固定道具
				break;
		case (int)ItemCategory.Unclearable:
				//自定义道具
                break;
		default:
                break;
		}
        // At HP 0 the ID 23 piece hides its sprite and leaves the square to CheckPie, while every
        // other ID enters Destroy.
        if (HP == 0) {
            if (ID == 23){//cut pie
                Renderer.sprite = null;
                MatchGameSubSystemMgr.Instance.LevelSystem.CheckPie(this.Square);
            }
            else{
			    Destroy();
            }
		}
	}

	/// <summary>
	/// Builds the effect key from the ID, adding Color or HP as a suffix; for example ID 10 at HP 2
	/// gives "effect_jelly2". IDs without a case here, and those left empty, return an empty
	/// string.
	/// </summary>
	public string GetEffectName() {
		string name = string.Empty;
		switch (ID) {
		case 1: //Gems-A
			name = "effect_xiaochu_" + Color;
			break;
		case 2:
			name = "effect_xiaochu_" + Color;
			break;
		case 3:
			name = "effect_xiaochu_" + Color;
			break;
		case 4:
			name = "effect_xiaochu_" + Color;
			break;
        case 5:
            name = "effect_stone" + HP;
            break;
        case 6:
            name = "effect_move_stone" + HP;
            break;
        case 7://Rock
            name = "effect_stone1";
            break;
        case 8:
            name = "effect_lock1";
            break;
        case 9:
            name = "effect_stone1";
            break;
        case 10:
            name = "effect_jelly" + HP;
            break;
        case 11:
            name = "effect_chocolate" + HP;
            break;
        case 12:
            break;
        case 13:
            break;
        case 14:
            break;
        case 15:
            break;
        case 16:
            break;
        case 18://CatL
            break;
        case 19://CatR
            break;
        case 20://Oil
            name = "effect_oil" + HP;
            break;
        case 21://Butterfly
            name = "effect_xiaochu_" + Color;
            break;
        case 22://Cocoon
            break;
        case 23:
            name = "effect_cake" + HP;
            break;

		}
		return name;
	}

	/// <summary>
	/// 道具进入销毁状态
	/// </summary>
	public void Destroy() {
        #region 加移动步数的逻辑

        // Marks the piece as being destroyed and moves the game into the Destroying state before
        // the per-ID effects run.
        IsTweening = false;
        IsDestroying = true;
        MatchGameSubSystemMgr.Instance.LevelSystem.GameState = GameState.Destroying;

        #region 生成步数添加特效

        // Only for ID 4 when the level has a move limit: an AddMoves sprite fades in, pulses,
        // flies to just below the move counter, fades out, and only then adds OtherValue through
        // UpdateLimitCondition(1, ...).
        if (ID == 4 && MatchGameSubSystemMgr.Instance.DM.curLevelData.moves != 0)
        {
            GameObject addMoveObj = Instantiate(Resources.Load("Prefabs/AddMoves")) as GameObject;
            addMoveObj.transform.position = Square.transform.position;
            MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("SwitchPrmopt",1f);

            addMoveObj.GetComponent<SpriteRenderer>().DOFade(1f, 0.5f);
            addMoveObj.transform.DOPunchScale(Vector3.one * 0.6f, 0.5f).OnComplete(() =>
            {
                addMoveObj.transform.DOMove(MatchGameSubSystemMgr.Instance.MainPanelUI.GetMoveTextPos() + new Vector3(0, -0.5f, 0), 0.5f).OnComplete(() =>
                {
                    addMoveObj.GetComponent<SpriteRenderer>().DOFade(0f, 0.25f).OnComplete(() =>
                    {
                        Destroy(addMoveObj);

                        MatchGameSubSystemMgr.Instance.LevelSystem.UpdateLimitCondition(1, OtherValue);
                    });
                }).SetEase(Ease.InOutQuad);
            });
        }
        else if (ID == 21 && MatchGameSubSystemMgr.Instance.DM.curLevelData.timer != 0)//butterfly + times
        {
            // Only for ID 21 when the level has a timer: OtherValue is added through
            // UpdateLimitCondition(2, ...) at once, with no animation.
            MatchGameSubSystemMgr.Instance.LevelSystem.UpdateLimitCondition(2, OtherValue);
        }

        #endregion

        #endregion

        if (ID == ItemID.Virus){//chocolate
            MatchGameSubSystemMgr.Instance.LevelSystem.DestroyedVirusCount++;
        }
        if (ID == 22) // cocoon
        {
            ResetRenderAlpha(0);

            List<Square> squares = MatchGameSubSystemMgr.Instance.LevelSystem.GetButterflyGoToSquares();

            // One butterfly is spawned per target square, using the prefab at the cocoon's Color,
            // which must be between 0 and 5; if no squares are returned nothing spawns, but the
            // cocoon is still hidden.
            if (squares != null && squares.Count != 0 && Color >= 0 && Color <= 5) {
                GameObject butterfly = MatchGameSubSystemMgr.Instance.LevelSystem.ButterflyPrefabs[Color];

                for (int i = 0; i < squares.Count; i++) {
                    GameObject go = Instantiate(butterfly);
                    ButterflyCtrl ctrl = go.GetComponent<ButterflyCtrl>();
                    ctrl.GenButterfly(this.Square, squares[i]);
                }
            }
        }

        if (ID == 18 || ID == 19){//CatL CatR
            MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("Cat",1f);
        }
        
        // Scaling to the current scale changes nothing and only serves as a timer: 0.1 s for
        // colour-collect targets and 0.17 s otherwise, after which the piece returns to the pool.
        if (MatchGameSubSystemMgr.Instance.LevelSystem.IsColorCollectTarget(this)) {
            transform.DOScale(transform.localScale, 0.1f).OnComplete(() => {
                MatchGameSubSystemMgr.Instance.LevelSystem.RecycleVariableItemToPool(this, newItemGenInfo, true);
            });
        } else {
			transform.DOScale(transform.localScale, 170.0f / 1000.0f).OnComplete(() => {
				MatchGameSubSystemMgr.Instance.LevelSystem.RecycleVariableItemToPool(this, newItemGenInfo, true);
			});
		}
    }

    // 仅仅设置所在的位置　
    public void SetPos(Vector3 pos) {
        transform.position = pos;
    }


    /// <summary>
    /// 按钮被选中，在该类的内部被调用
    /// </summary>
    public void OnInternalCrush(EliminateScoreWieghtType weightType, GenItemInfo newItemGenInfo = null, ToolEliminateInfo toolEliminateInfo = null){
        // toolEliminateInfo is stored before the guards, so it is kept even when the call returns
        // early.
        this.toolEliminateInfo = toolEliminateInfo;
        //除去不可消除的障碍物类型,继续道具连锁内容

        if (ItemData.Type == (int)ItemCategory.Unclearable || (ItemData.Type == 2 && ID == 12)) {
            // 不可消除的
            return;
        }

        // Repeated crushes while Destroy's recycle delay is running are ignored, so the score is
        // added only once.
        if (IsDestroying) {
            return;
        }

        this.newItemGenInfo = newItemGenInfo;

        // Computed before HP changes, so an HP suffix names the layer being removed.
        effectName = GetEffectName();

        ComputeScore(weightType);

        // 空消：是在宝石与障碍物一起消除的时候，障碍物不能链接消除
		if (ItemData.Type == (int)ItemCategory.Tool) {

			// 道具作为自己引爆      
			if (toolEliminateInfo != null && Square != toolEliminateInfo.beSelectSquare &&
				Square != toolEliminateInfo.beSwitchSquare) {
                //被选择和被交换的道具　在调用一次这个之后，已经上道具引爆过自己了

				ToolEliminateInfo tmpToolEliminateInfo = new ToolEliminateInfo();
				// A tool hit by another tool's elimination, on a square other than the selected or
				// switched one, detonates itself as a new elimination centred on its own square;
				// in this case its HP is not lowered.
				tmpToolEliminateInfo.toolEliminateType = MatchGameSubSystemMgr.Instance.LevelSystem.GetToolEliminateType(ItemData.ID);

				tmpToolEliminateInfo.beSelectSquare = Square;
				tmpToolEliminateInfo.beSwitchSquare = Square;

				// The ColorBall type takes its reference square from the level system; other tools
				// use their own square.
				if (ItemData.ID == ItemID.ColorBall) {//横竖引爆道具
					tmpToolEliminateInfo.ReferenceSquare = MatchGameSubSystemMgr.Instance.LevelSystem.GetReferenceSquare();
				} else {
                                                                           //爆炸道具
					tmpToolEliminateInfo.ReferenceSquare = Square;
				}

				MatchGameSubSystemMgr.Instance.LevelSystem.ProcessToolEliminating(tmpToolEliminateInfo);

			} else if (!IsDestroying && HP <= 0) {// 第二次到达达的时候
				// Assigning 0 again still runs the HP setter, so a tool that has already run out
				// is destroyed on its next hit.
				HP = 0;
			} else {
				// For example, a tool at HP 2 drops to 1 and is redrawn, and one at HP 1 drops to
				// 0 and is destroyed by SetItemState.
				HP--;
			}

        }
		else {
			// Same rule for non-tool types, except that HP is never lowered below 0.
			if (!IsDestroying && HP <= 0) {
				HP = 0;
			} else if (HP > 0) {
				HP--;
    		}

		}
    }

    /// <summary>
    /// Adds to the level's running score and moves starEffectPos to this piece's position.
    /// </summary>
    private void ComputeScore(EliminateScoreWieghtType crashType) {
        int score = 0;

        float weight = MatchGameSubSystemMgr.Instance.LevelSystem.GetScoreWeight(crashType);
        // For example, a base score of 60 with a weight of 1.5 adds 90.
        score = Mathf.RoundToInt(ItemData.Score * weight);

        // 　赋值特效坐标　
        MatchGameSubSystemMgr.Instance.LevelSystem.starEffectPos = transform.position;
        MatchGameSubSystemMgr.Instance.LevelSystem.CurTotalScore += score;
    }
   

    /// <summary>
    /// 相邻的消除点击时的动作
    /// </summary>
    public void OnExternalCrush(EliminateScoreWieghtType crashType) {
        // Handles hits from a neighbouring match: the same types are exempt as in OnInternalCrush,
        // but there is no IsDestroying check.
        if (ItemData.Type == (int)ItemCategory.Unclearable || (ItemData.Type == 2 && ID == 12)) {
            // 不可消除的
            return;
        }
        // An ID 9 piece at its last layer ignores this kind of hit.
        if (ID == 9 && HP == 1){//罗盘的特殊之处：被选中的正在转动的时候　消除
            return;
        }

        // The effect name is taken before the decrement, and the score is added even when HP was
        // already 0.
        effectName = GetEffectName();
        if (HP > 0) {
            HP--;
        }
        ComputeScore(crashType);
    }

    //消除道具的音效
    public void PlayItemEliminatingSound(){
        // IDs without a case play nothing.
        switch(ID){
        case 5://FiveStone
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("FiveStone",0.5f);
                break;
            case 6://MoveStone
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("MoveStone",0.5f);
                break;
            case 7://Rock
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("FiveStone",0.5f);
                break;
            case 8://Lock
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("Lock",0.8f);
                break;
            case 9://StrongStone
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("StrongStone",0.5f);
                break;
            case 10://Jelly
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("Ice",0.25f);
                break;
            case 11://Chocolate
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("Chocalte",1f);
                break;
            case 20://Oil
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("Oil",0.8f);
                break;
            case 21://Butterfly
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("Butterfly",1f);
                break;
            case 23://Cake
                MatchGameSubSystemMgr.Instance.AudioSourceSystem.PlayAudio("Cake",1f);
                break;
        }
    }


    /// <summary>
    /// Builds one DOTween sequence with a linear hop to each ClimbPath target in turn, sets
    /// IsTweening, and ends with OnClimbFinished.
    /// </summary>
    public void ClimbAroundPath(){
        if (ClimbPath == null || ClimbPath.Count == 0) {
            IsTweening = false;
            return;
        }

        float defaultSpeed = 0.17f;
        float d = 0.06f;
        int totalStep = 1;

        // totalStep is 1 and firstStep counts the hops from 1, so every hop takes 0.11 s, the
        // first starts at 0.17 s and each next one where the one before ends.
        int firstStep = 1;


        Sequence tweenSeq = DOTween.Sequence();

        for (int i = 0; i < ClimbPath.Count; i++) {
            ClimbPathInfo info = ClimbPath[i];

            float infoSpeed;
            float insertTime;
            // With totalStep fixed at 1 this branch is never taken, so the else branch sets every
            // hop's timing.
            if (firstStep < totalStep) {
                infoSpeed = defaultSpeed - firstStep * d;
                insertTime = firstStep * defaultSpeed - firstStep * (firstStep - 1) * d / 2;
            }
            else {
                infoSpeed = defaultSpeed - totalStep * d;
                insertTime = totalStep * defaultSpeed - totalStep * (totalStep - 1) * d / 2;
                insertTime += (firstStep - totalStep) * infoSpeed;
            }



            // When the first target is a door, a copy is made in place and slides down 0.512
            // before going back to the pool; meanwhile this piece is hidden and moved to above the
            // target, so it seems to enter from there.
            if (info.IsDoor && i == 0) { //如果是从门的格子分生出来的　就在　末端产生一个　类型相同的道具

                GenItemInfo genIfo = new GenItemInfo();
                genIfo.HP = HP;
                genIfo.ID = ID;
                genIfo.Color = Color;
                genIfo.otherValue = OtherValue;

                Item copy = MatchGameSubSystemMgr.Instance.LevelSystem.GenNewItemAtTargetSquare(genIfo, true);
                copy.transform.position = transform.position;
                copy.transform.localScale = transform.localScale;

                Tweener copyTween = copy.transform.DOMove(copy.transform.position + Vector3.down * 0.512f, infoSpeed)
                    .SetEase(Ease.Linear)
                    .OnComplete(() => {
                        // This restores the alpha of the piece itself, not the copy, once the
                        // copy's slide ends.
                        ResetRenderAlpha(1);
                        MatchGameSubSystemMgr.Instance.LevelSystem.RecycleVariableItemToPool(copy, null, false);
                    });

                ResetRenderAlpha(0);
                transform.position = info.Target.GetUpSidePos();

                tweenSeq.Insert(insertTime, copyTween);
            }

            Tweener t = transform.DOMove(info.Target.transform.position, infoSpeed).OnComplete(() => {

            }).OnStart(() => {

            });

            // If the next target is a door, the exit copy is made only when this hop finishes, and
            // it is inserted into the sequence at the time computed for the first hop.
            if (i + 1 < ClimbPath.Count) {
                ClimbPathInfo last = ClimbPath[i + 1];
                if (last.IsDoor) {//如果是去门的格子分生出来的　就在　开端产生一个　类型相同的道具 并且父容器不SetActive false

                    float lastInfoSpeed;
                    float lastInfoDeltaTime;
                    if (firstStep < totalStep) {
                        lastInfoSpeed = defaultSpeed - firstStep * d;
                        lastInfoDeltaTime =    firstStep * defaultSpeed -  firstStep * (firstStep - 1) * d / 2;
                    }
                    else {
                        lastInfoSpeed = defaultSpeed - totalStep * d;
                        lastInfoDeltaTime =    totalStep * defaultSpeed -  totalStep * (totalStep - 1) * d / 2;
                        lastInfoDeltaTime += (firstStep - totalStep) * lastInfoSpeed;
                    }
                    // This OnComplete replaces the empty one set just above on the same tween.
                    t.OnComplete(() => {
                        GenItemInfo genIfo = new GenItemInfo();
                        genIfo.HP = HP;
                        genIfo.ID = ID;
                        genIfo.Color = Color;
                        genIfo.otherValue = OtherValue;

                        Item copy = MatchGameSubSystemMgr.Instance.LevelSystem.GenNewItemAtTargetSquare(genIfo, true);
                        copy.transform.position = transform.position;
                        copy.transform.localScale = transform.localScale;

                        Tweener copyTween = copy.transform.DOMove(copy.transform.position + Vector3.down * 0.512f, lastInfoSpeed)
                            .SetEase(Ease.Linear)
                            .OnComplete(() => {
                                ResetRenderAlpha(1);
                                MatchGameSubSystemMgr.Instance.LevelSystem.RecycleVariableItemToPool(copy, null, false);
                            });

                            ResetRenderAlpha(0);
                        transform.position = last.Target.GetUpSidePos();

                        tweenSeq.Insert(lastInfoDeltaTime, copyTween);
                    });
                }
            }

            
            // Hops are placed at absolute times in the sequence, so the list order sets the order
            // of movement.
            tweenSeq.Insert(insertTime, t);
            t.SetEase(Ease.Linear);
            firstStep++;
        }

        // Appended after every inserted hop, so it runs once the last one ends.
        tweenSeq.AppendCallback(OnClimbFinished);
        IsTweening = true;
        tweenSeq.Play();
    }


    /// <summary>
    /// Same design as ClimbAroundPath, but each hop's timing comes from its FallInfo.Step and not
    /// from its list position, and the end callback is OnFallFinished.
    /// </summary>
    public void FallAroundPath() {
        if (FallPath == null || FallPath.Count == 0) {
            IsFalling = false;
            return;
        }
        float defaultSpeed = 0.17f;

        float d = 0.06f;
        int totalStep = 1;

        Sequence tweenSeq = DOTween.Sequence();

        for (int i = 0; i < FallPath.Count; i++) {
            float infoSpeed;
            FallInfo info = FallPath[i];
            float insertTime;
            // Step 0 goes through the first branch: a 0.17 s hop starting at 0. Step 3 goes
            // through the else branch: a 0.11 s hop starting at 0.17 + 2 * 0.11 = 0.39.
            if (info.Step < totalStep) {
                infoSpeed = defaultSpeed - info.Step * d;
                insertTime = info.Step * defaultSpeed - info.Step * (info.Step - 1) * d / 2;
            }
            else {
                infoSpeed = defaultSpeed - totalStep * d;
                insertTime = totalStep * defaultSpeed - totalStep * (totalStep - 1) * d / 2;
                insertTime += (info.Step - totalStep) * infoSpeed;
            }

            if (info.IsDoor && i == 0) { //如果是从门的格子分生出来的　就在　末端产生一个　类型相同的道具
                GenItemInfo genIfo = new GenItemInfo();
                genIfo.HP = HP;
                genIfo.ID = ID;
                genIfo.Color = Color;
                genIfo.otherValue = OtherValue;

                Item copy = MatchGameSubSystemMgr.Instance.LevelSystem.GenNewItemAtTargetSquare(genIfo, true);
                copy.transform.position = transform.position;
                copy.transform.localScale = transform.localScale;

                Tweener copyTween = copy.transform.DOMove(copy.transform.position + Vector3.down * 0.512f, infoSpeed)
                    .SetEase(Ease.Linear)
                    .OnComplete(() => {
                        ResetRenderAlpha(1);
                        MatchGameSubSystemMgr.Instance.LevelSystem.RecycleVariableItemToPool(copy, null, false);
                    });

                ResetRenderAlpha(0);
                transform.position = info.Target.GetUpSidePos();

                tweenSeq.Insert(insertTime, copyTween);
            }

            Tweener t = transform.DOMove(info.Target.transform.position, infoSpeed).OnComplete(() => {
            }).OnStart(() => {
                //为生成格子下落一半的时候　出现　新的道具
                if (MatchGameSubSystemMgr.Instance.LevelSystem.IsGenSquare(info.Target)) {
                    // When a hop lands on a generator square, the piece becomes visible halfway
                    // through it.
                    ResetRenderAlpha(1,infoSpeed/2);
                }

            });

            // Door exits are handled as in ClimbAroundPath, but the copy's timing comes from the
            // next entry's Step.
            if (i + 1 < FallPath.Count) {
                FallInfo last = FallPath[i + 1];
                if (last.IsDoor) {//如果是去门的格子分生出来的　就在　开端产生一个　类型相同的道具 并且父容器不SetActive false

                    float lastInfoSpeed;
                    float lastInfoDeltaTime;
                    if (last.Step < totalStep) {
                        lastInfoSpeed = defaultSpeed - last.Step * d;
                        lastInfoDeltaTime =    last.Step * defaultSpeed -  last.Step * (last.Step - 1) * d / 2;
                    }
                    else {
                        lastInfoSpeed = defaultSpeed - totalStep * d;
                        lastInfoDeltaTime =    totalStep * defaultSpeed -  totalStep * (totalStep - 1) * d / 2;
                        lastInfoDeltaTime += (last.Step - totalStep) * lastInfoSpeed;
                    }
                    t.OnComplete(() => {
                        GenItemInfo genIfo = new GenItemInfo();
                        genIfo.HP = HP;
                        genIfo.ID = ID;
                        genIfo.Color = Color;
                        genIfo.otherValue = OtherValue;

                        Item copy = MatchGameSubSystemMgr.Instance.LevelSystem.GenNewItemAtTargetSquare(genIfo, true);
                        copy.transform.position = transform.position;
                        copy.transform.localScale = transform.localScale;

                        Tweener copyTween = copy.transform.DOMove(copy.transform.position + Vector3.down * 0.512f, lastInfoSpeed)
                            .SetEase(Ease.Linear)
                            .OnComplete(() => {
                                ResetRenderAlpha(1);
                                MatchGameSubSystemMgr.Instance.LevelSystem.RecycleVariableItemToPool(copy, null, false);
                        });

                            ResetRenderAlpha(0);
                        transform.position = last.Target.GetUpSidePos();

                        tweenSeq.Insert(lastInfoDeltaTime, copyTween);
                    });
                }
            }


            // Entries with the same Step start together, so their times can overlap.
            tweenSeq.Insert(insertTime, t);
            t.SetEase(Ease.Linear);
        }

        tweenSeq.AppendCallback(OnFallFinished);

        IsFalling = true;
        // The falling flag is only passed on when the animator has a controller; unlike
        // PlayPromptAni, there is no null check on animator here.
        if(animator.isInitialized && animator.runtimeAnimatorController != null) {
            animator.SetBool("onfalling", IsFalling);
        }

        if (isNewGen) {
            isNewGen = false;
        }

        tweenSeq.Play();

    }

    /// <summary>
    /// Only Piece types play prompts; directions 0 to 4 pick the state, and any other value reuses
    /// the last name picked, which starts empty.
    /// </summary>
    public void PlayPromptAni(int promptDir) {
        if (animator == null) return;
        if (ItemData.Type != (int)ItemCategory.Piece) {
            return;
        }

        switch (promptDir) {
            case 0:
                promptAniName = "prompt";
                break;
			case 1:
				promptAniName = "prompt_left";
				break;
			case 2:
				promptAniName = "prompt_right";
				break;
			case 3:
				promptAniName = "prompt_up";
				break;
			case 4:
				promptAniName = "prompt_down";
				break;
		}

		if (animator.isInitialized && animator.runtimeAnimatorController != null) {
			animator.Play(promptAniName);
		}
	}

	/// <summary>
	/// Returns to the "Idle" state without clearing promptAniName.
	/// </summary>
	public void StopPromptAni() {

		if (animator.isInitialized && animator.runtimeAnimatorController != null) {
			animator.Play("Idle");
		}
    }

    // 重置
    public void ResetPromptAni() {
        // itemData is only the cached copy from the last ItemData read, so this returns when that
        // getter has never run.
        if (animator == null || promptAniName.Equals(string.Empty) || itemData == null || itemData.Type != (int)ItemCategory.Piece) {
            return;
        }

        if (animator.isInitialized && animator.runtimeAnimatorController != null) {
			animator.SetBool(promptAniName, false);
        }
    }

	/// <summary>
	/// Directions 1 to 4 map to states; any other value leaves the name empty.
	/// </summary>
	public void PlayItemPressedAni(int dir) {
        string aniName = string.Empty;
		switch (dir) {
            case 1:
                aniName = "left";
                break;
            case 2:
                aniName = "right";
                break;
            case 3:
                aniName = "up";
                break;
            case 4:
                aniName = "down";
                break;
		}

		if (animator.isInitialized && animator.runtimeAnimatorController != null) {
			animator.Play(aniName);
		}


    }

    /// <summary>
    /// IsTweening is cleared and the path emptied first; then IDs 18 and 19 that have reached an
    /// exit square are destroyed.
    /// </summary>
    private void OnClimbFinished() {
        IsTweening = false;
        ClimbPath.Clear();
        if (ID == 18 || ID == 19) {//CatL CatR
            if (Square.IsExit)
            {
                Destroy();
            }
        }
    }

    /// <summary>
    /// The landing square resets its draw order and clears IsGenerating before the falling state is
    /// cleared.
    /// </summary>
    private void OnFallFinished() {
        if (square != null) {
            square.ResetSquareSpriteRenderOrder();
            square.IsGenerating = false;
        }

        IsFalling = false;

        if (animator.isInitialized && animator.runtimeAnimatorController != null) {
            animator.SetBool("onfalling", IsFalling);
        }

        FallPath.Clear();
        // As at the end of climbing, IDs 18 and 19 are destroyed when their new square is an exit.
        if (ID == 18 || ID == 19) {//CatL CatR
            if (Square.IsExit)
            {
                Destroy();
            }
        }
    }
}
