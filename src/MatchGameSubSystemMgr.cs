using System.Collections.Generic;

/// <summary>
/// The hub of the game: it builds every system in the order their constructors need, keeps the
/// panels of the screen, forwards game events to GameEventSystem, and updates the systems every
/// frame (GameLoop drives it).
/// </summary>
public class MatchGameSubSystemMgr
{
    public static MatchGameSubSystemMgr Instance;

    public TimeSystem TimeSystem;
    public GameEventSystem GameEventSystem;
    public DM DM;
    public AchievementSystem AchievementSystem;
    public ActivitySystem ActivitySystem;
    public AudioSourceSystem AudioSourceSystem;
    public EffectSystem EffectSystem;
    public AssetsSystem AssetsSystem;
    public FaceBookSDKSystem FaceBookSDKSystem;
    public ShoppingSystem ShoppingSystem;
    public LevelSystem LevelSystem;
    public AICoroutine AISystem;

    public PromptWordPanelUI PromptWordPanelUI;
    public MainPanelUI MainPanelUI;
    public TargetPromptPanelUI TargetPromptPanelUI;
    public TapToSkipPanelUI TapToSkipPanelUI;
    public GuideMaskPanelUI GuideMaskPanelUI;
    public ToolUsingMaskPanelUI ToolUsingMaskPanelUI;
    public PausePanelUI PausePanelUI;
    public RevivePanelUI RevivePanelUI;
    public FailPanelUI FailPanelUI;
    public SuccessPanelUI SuccessPanelUI;
    public TurntablePanelUI TurntablePanelUI;
    public EvaluatePanelUI EvaluatePanelUI;
    public LifeShopPanelUI LifeShopPanelUI;
    public RewardDoublePanelUI RewardDoublePanelUI;
    public ShopClosePopPanelUI ShopClosePopPanelUI;
    public LevelPromptPanelUI LevelPromptPanelUI;
    public NewShopPanelUI NewShopPanelUI;
    public DiscountPackagePanelUI DiscountPackagePanelUI;
    public HalloweenPanelUI HalloweenPanelUI;

    /// <summary>
    /// The level on the board.
    /// </summary>
    public int curPlayingLevel;
    /// <summary>
    /// "Game_MainMenu" or "Game_Battle".
    /// </summary>
    public string curSceneName = "Game_MainMenu";
    /// <summary>
    /// Set once the game's first start is done.
    /// </summary>
    public bool FirstStartCompletted;
    /// <summary>
    /// The screen whose rewarded video is being watched.
    /// </summary>
    public VideoChannel CurWatchVideoChaneel;

    /// <summary>
    /// Set when a level is ready to be built: LevelSystem builds the board in its next Update.
    /// </summary>
    public bool IsInitialized { get; set; }

    /// <summary>
    /// The player's data needs the clock, the event bus and the data manager; the achievements
    /// need the player's data.
    /// </summary>
    public MatchGameSubSystemMgr()
    {
        Instance = this;
        TimeSystem = new TimeSystem(this);
        GameEventSystem = new GameEventSystem(this);
        DM = new DM(this);
        DM.playerData = new PlayerData();
        AchievementSystem = new AchievementSystem(this);
        ActivitySystem = new ActivitySystem(this);
        AudioSourceSystem = new AudioSourceSystem(this);
        EffectSystem = new EffectSystem(this);
        AssetsSystem = new AssetsSystem(this);
        FaceBookSDKSystem = new FaceBookSDKSystem(this);
        ShoppingSystem = new ShoppingSystem(this);
    }

    public void NotifyGameEvent(GameEvent e)
    {
        GameEventSystem.NotifyEvent(e);
    }

    public void Update()
    {
        List<IGameSystem> systems = new List<IGameSystem>
        {
            TimeSystem, GameEventSystem, DM, AchievementSystem, ActivitySystem, AudioSourceSystem,
            EffectSystem, AssetsSystem, FaceBookSDKSystem, ShoppingSystem, LevelSystem,
        };
        for (int i = 0; i < systems.Count; i++)
        {
            if (systems[i] != null)
            {
                systems[i].Update();
            }
        }
    }
}
