using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// The start of the game: the MonoBehaviour of the first scene. Awake keeps Instance, makes the
/// objects the scene would hold (the main camera, the fairy, the panels, the SDK message object)
/// and the hub of systems; Start puts the player's current level on the board; Update drives the
/// hub every frame. It also plays the tools' clearing waves over time.
/// </summary>
public class GameLoop : MonoBehaviour
{
    public static GameLoop Instance;

    /// <summary>
    /// Seconds between two waves of a tool's clearing.
    /// </summary>
    private const float WAVE_INTERVAL = 0.05f;

    private MatchGameSubSystemMgr m_MGame;
    private int playingToolAnis;

    void Awake()
    {
        Instance = this;

        GameObject cameraObj = new GameObject("Main Camera");
        cameraObj.tag = "MainCamera";
        cameraObj.transform.position = new Vector3(0, 1, -10);
        cameraObj.AddComponent<Camera>().orthographicSize = 6.4f;
        cameraObj.AddComponent<WaterWaveEffect>();

        GameObject fairy = new GameObject("Fairy");
        fairy.AddComponent<SkeletonAnimation>();
        fairy.AddComponent<BattleFairyController>();

        m_MGame = new MatchGameSubSystemMgr();
        m_MGame.AISystem = new GameObject("AISystem").AddComponent<AICoroutine>();

        m_MGame.MainPanelUI = LoadPanel<MainPanelUI>();
        m_MGame.PromptWordPanelUI = LoadPanel<PromptWordPanelUI>();
        m_MGame.TargetPromptPanelUI = LoadPanel<TargetPromptPanelUI>();
        m_MGame.TapToSkipPanelUI = LoadPanel<TapToSkipPanelUI>();
        m_MGame.GuideMaskPanelUI = LoadPanel<GuideMaskPanelUI>();
        m_MGame.ToolUsingMaskPanelUI = LoadPanel<ToolUsingMaskPanelUI>();
        m_MGame.PausePanelUI = LoadPanel<PausePanelUI>();
        m_MGame.RevivePanelUI = LoadPanel<RevivePanelUI>();
        m_MGame.FailPanelUI = LoadPanel<FailPanelUI>();
        m_MGame.SuccessPanelUI = LoadPanel<SuccessPanelUI>();
        m_MGame.TurntablePanelUI = LoadPanel<TurntablePanelUI>();
        m_MGame.EvaluatePanelUI = LoadPanel<EvaluatePanelUI>();
        m_MGame.LifeShopPanelUI = LoadPanel<LifeShopPanelUI>();
        m_MGame.RewardDoublePanelUI = LoadPanel<RewardDoublePanelUI>();
        m_MGame.ShopClosePopPanelUI = LoadPanel<ShopClosePopPanelUI>();
        m_MGame.LevelPromptPanelUI = LoadPanel<LevelPromptPanelUI>();
        m_MGame.NewShopPanelUI = LoadPanel<NewShopPanelUI>();
        m_MGame.DiscountPackagePanelUI = LoadPanel<DiscountPackagePanelUI>();
        m_MGame.HalloweenPanelUI = LoadPanel<HalloweenPanelUI>();

        // The platform sends its messages to the object of this name.
        new GameObject("SDKMsgHandle").AddComponent<SDKMsgHandle>();
    }

    /// <summary>
    /// A panel from Resources/Prefabs/UI, named as its class; the panels hide themselves until
    /// they are shown.
    /// </summary>
    private T LoadPanel<T>() where T : Component
    {
        GameObject panel = Instantiate(Resources.Load<GameObject>("Prefabs/UI/" + typeof(T).Name));
        panel.name = typeof(T).Name;
        return panel.GetComponent<T>();
    }

    /// <summary>
    /// Plays the player's current level; a level without a file is logged and not played.
    /// </summary>
    void Start()
    {
        m_MGame.curPlayingLevel = m_MGame.DM.playerData.Level;
        new LevelDataReader().LoadLevelData(m_MGame.curPlayingLevel, ref m_MGame.DM.curLevelData);
        if (m_MGame.DM.curLevelData == null)
        {
            Debug.LogError("Level " + m_MGame.curPlayingLevel + " has no level file");
            return;
        }
        m_MGame.curSceneName = "Game_Battle";
        SDKAgent.StartLevel(m_MGame.curPlayingLevel);
        m_MGame.LevelSystem = new LevelSystem(m_MGame);
        m_MGame.IsInitialized = true;
        m_MGame.LevelSystem.PlayLevelParentTran();
        m_MGame.FirstStartCompletted = true;
    }

    void Update()
    {
        m_MGame.Update();
    }

    /// <summary>
    /// Clears a tool's area wave by wave; the turn waits (ToolAniIsPlaying) until the last wave.
    /// </summary>
    public void ToolUsing(ToolEliminateInfo info, Queue<List<Square>> waves, EliminateScoreWieghtType weightType, List<Square> effectSquares)
    {
        StartCoroutine(CrashWaves(info, new List<List<Square>>(waves), weightType, effectSquares));
    }

    /// <summary>
    /// Two colour balls: the squares given (the whole board) are cleared in one wave, once their
    /// effect has played.
    /// </summary>
    public void TwoBallUsing(ToolEliminateInfo info, List<Square> all, EliminateScoreWieghtType weightType)
    {
        StartCoroutine(CrashWaves(info, new List<List<Square>> { all }, weightType, all));
    }

    /// <summary>
    /// The turn waits while any tool's waves are still clearing (tools set off by tools overlap).
    /// </summary>
    private IEnumerator CrashWaves(ToolEliminateInfo info, List<List<Square>> waves, EliminateScoreWieghtType weightType, List<Square> effectSquares)
    {
        playingToolAnis++;
        m_MGame.LevelSystem.ToolAniIsPlaying = true;
        for (int i = 0; i < waves.Count; i++)
        {
            yield return new WaitForSeconds(WAVE_INTERVAL);
            for (int j = 0; j < waves[i].Count; j++)
            {
                Square square = waves[i][j];
                if (square == null)
                {
                    continue;
                }
                square.PlayItemDestroyAudioAndEffect();
                square.SetSquareHighLight();
                square.OnInternalCrash(weightType, null, info);
                m_MGame.LevelSystem.CheckNeighbors(square, effectSquares);
            }
        }
        playingToolAnis--;
        m_MGame.LevelSystem.ToolAniIsPlaying = playingToolAnis > 0;
    }
}
