/*
 * Starts asset loading through a Loading component and turns game ids, colors and amounts into
 * sprite names under the Sprites folder of Resources. Each icon method picks a name in a switch
 * and hands it to LoadSprite, which loads a prefab by that name and reads the sprite from its
 * SpriteRenderer. StopLoadAsset depends on LoadAsset having run first, because only LoadAsset sets
 * the Loading component it calls. Fonts are loaded the same way, by name, from the Font folder.
 */
using UnityEngine;

public class AssetsSystem : IGameSystem
{
    /// <summary>
    /// Null until LoadAsset runs, then the component on the Loading object that the latest
    /// LoadAsset call created.
    /// </summary>
    private Loading loadingCom;
    public AssetsSystem(MatchGameSubSystemMgr mGame) : base(mGame) { Initialize(); }

    public override void Initialize()
    {
        
    }

    /// <summary>
    /// Every call creates a new Loading object and points loadingCom at its component, so
    /// StopLoadAsset reaches only the latest one.
    /// </summary>
    public void LoadAsset()
    {
        GameObject loading = new GameObject("Loading");
        if (loading != null)
        {
            loadingCom = loading.AddComponent<Loading>();
        }
        loadingCom.LoadAsset(m_MGame);
    }

    /// <summary>
    /// Needs a prior LoadAsset call, since loadingCom is null before one.
    /// </summary>
    public void StopLoadAsset()
    {
        loadingCom.StopLoadAssetCoroutine();
    }

    /// <summary>
    /// The path is Font/ plus the name, so fontName Title loads Font/Title.
    /// </summary>
    public Font LoadFont(string fontName)
    {
        string fontPath = "Font/";
        return Resources.Load<Font>(fontPath + fontName);
    }

    /// <summary>
    /// 加载组件Texture图片的精灵
    /// </summary>
    public Sprite LoadSprite(string name)
    {
        string spritePath = "Sprites/";
        Sprite sp = null;
        // Sprites are stored as prefabs rather than as sprite assets, so Sprites/ plus the name is
        // loaded as a GameObject and its SpriteRenderer supplies the sprite. A missing prefab
        // leaves the result null.
        GameObject go = Resources.Load<GameObject>(spritePath + name);
        if (go != null)
        {
            sp = go.GetComponent<SpriteRenderer>().sprite;
        }
        else
        {
            sp = null;
        }
        return sp;
    }

    public Sprite LoadTargetIcon(Target target)
    {
        string icon = string.Empty;
        // Items 1 and 22 take their icon from the target's color, mapping Blue, Coffee, Green,
        // Pink, Red and White roundcake to suffixes 0 to 5. For example, item 22 with
        // Pink_roundcake yields fish3 and loads Sprites/fish3. Any other color, or an item id with
        // no case, leaves icon empty. Items 5 and 7 share the stone1 icon.
        switch (target.itemID)
        {
            case 1:
                if (target.color == CommonValue.Color.Blue_roundcake)
                {
                    icon = "color_0";
                }
                else if (target.color == CommonValue.Color.Coffee_roundcake)
                {
                    icon = "color_1";
                }
                else if (target.color == CommonValue.Color.Green_roundcake)
                {
                    icon = "color_2";
                }
                else if (target.color == CommonValue.Color.Pink_roundcake)
                {
                    icon = "color_3";
                }
                else if (target.color == CommonValue.Color.Red_roundcake)
                {
                    icon = "color_4";
                }
                else if (target.color == CommonValue.Color.White_roundcake)
                {
                    icon = "color_5";
                }
                break;
            case 22:
                if (target.color == CommonValue.Color.Blue_roundcake)
                {
                    icon = "fish0";
                }
                else if (target.color == CommonValue.Color.Coffee_roundcake)
                {
                    icon = "fish1";
                }
                else if (target.color == CommonValue.Color.Green_roundcake)
                {
                    icon = "fish2";
                }
                else if (target.color == CommonValue.Color.Pink_roundcake)
                {
                    icon = "fish3";
                }
                else if (target.color == CommonValue.Color.Red_roundcake)
                {
                    icon = "fish4";
                }
                else if (target.color == CommonValue.Color.White_roundcake)
                {
                    icon = "fish5";
                }
                break;
            case 5:
                icon = "stone1";
                break;
            case 6:
                icon = "move_stone1";
                break;
            case 7:
                icon = "stone1";
                break;
            case 9:
                icon = "statue_02";
                break;
            case 8:
                icon = "lock1";
                break;
            case 20:
                icon = "oil1";
                break;
            case 18:
                icon = "f12";
                break;
            case 19:
                icon = "f13";
                break;
            case 10:
                icon = "jelly1";
                break;
            case 11:
                icon = "chocolate1";
                break;
            case 100:
                icon = "target_bear";
                break;
        }
        return LoadSprite(icon);
    }

    /// <summary>
    /// 加载礼包图片
    /// </summary>
    /// <param name="id"> 1--金币  2--生命  5--关卡</param>
    /// <param name="num"> 奖励数量</param>
    public Sprite LoadPackageIcon( int id,int num = 0)
    {
        string icon = string.Empty;
        switch (id)
        {
            // Thresholds are inclusive upper bounds checked in rising order, so 5000 coins gives
            // 8000coins, exactly 80000 gives 80000coins, and 80001 or more gives 560000coins. Zero
            // and negative amounts fall into 3000coins.
            case 1:     // 金币
                if (num <= 3000)
                {
                    icon = "3000coins";
                }
                else if (num <= 8000)
                {
                    icon = "8000coins";
                }
                else if (num <= 35000)
                {
                    icon = "35000coins";
                }
                else if (num <= 80000)
                {
                    icon = "80000coins";
                }
                else
                {
                    icon = "560000coins";
                }
                break;
            case 2:     // 生命
                icon = "life+2D";
                break;
            case 5:     // 关卡
                icon = "samex10";
                break;
        }
        return LoadSprite(icon);
    }

    /// <summary>
    /// 加载 商城物品图片
    /// </summary>
    /// <param name="id">1--金币礼包  2--生命  5--关卡</param>
    /// <param name="num">奖励数量</param>
    public Sprite LoadShopGoodIcon(int id,int num = 0)
    {
        string icon = string.Empty;
        switch (id)
        {
            case 1:     // 金币
                // Uses the same inclusive steps as LoadPackageIcon plus an 18000 step: 18000 gives
                // c_05, 20000 gives c_06, and anything above 35000 ends at c_07, since both of the
                // last branches pick it.
                if (num <= 3000)
                {
                    icon = "c_01";
                }
                else if (num <= 8000)
                {
                    icon = "c_02";
                }
                else if (num <= 18000)
                {
                    icon = "c_05";
                }
                else if (num <= 35000)
                {
                    icon = "c_06";
                }
                else if (num <= 80000)
                {
                    icon = "c_07";
                }
                else
                {
                    icon = "c_07";
                }
                break;
            case 2:     // 生命
                // Only a negative amount gets c_03. Zero or a positive amount logs a message and
                // leaves icon empty.
                if (num < 0)
                {
                    icon = "c_03";
                }
                else
                {
                    Debug.Log("没有生命贴图");
                }
                break;
            case 5:     // 关卡
                icon = "c_04";
                break;
        }
        return LoadSprite(icon);
    }


    public Sprite LoadDailyPrizeIcon(int id, int num)
    {
        string icon = string.Empty;
        switch (id)
        {
            // Any amount under 200 uses the small coin picture, so 150 gives Daily_100Coin and 200
            // or more gives Daily_200Coin.
            case 1:
                if (num < 200)
                {
                    icon = "Daily_100Coin";
                }
                else
                {
                    icon = "Daily_200Coin";
                }
                break;
            case 3:
                icon = "Daily_Hamer";
                break;
            case 4:
                icon = "Daily_HV";
                break;
            // Every id other than 1, 3 and 4, including 2, shows the package picture.
            default:
                icon = "Daily_Package";
                break;
        }
        return LoadSprite(icon);
    }

    /// <summary>
    /// 得到奖励物品ICON
    /// </summary>
    /// <param name="id">1金币  2生命  3锤子  4炸弹  5换色  6去广告 </param>
    public Sprite LoadPrizeIcon(int id, int num = 0)
    {
        string icon = string.Empty;
        switch (id)
        {
            case 1:     // 金币
                icon = "Coin";
                break;
            case 2:     // 生命
                // A positive amount shows a single life, a negative amount shows the
                // unlimited-life icon, and zero leaves icon empty.
                if (num > 0)
                {
                    icon = "life_0";
                }
                else if (num < 0)
                {
                    icon = "InfiniteLife";
                }
                break;
            case 3:
                icon = "Hamer_0";
                break;
            case 4:
                icon = "Bomb";
                break;
            case 5:
                icon = "Ball";
                break;
            case 6:
                icon = "NoAds";
                break;
            // Ids outside 1 to 6 fall back to the allTool picture.
            default:
                icon = "allTool";
                break;
        }
        return LoadSprite(icon);
    }

    public override void Release()
    {
        
    }

    public override void Update()
    {
        
    }
}
