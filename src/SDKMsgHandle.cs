/*
 * Receives JSON messages from the native Android SDK and turns them into game actions, and
 * provides the static calls that send messages the other way. OnSDKMessage deserializes each
 * string into a Message and dispatches on its ID: reward delivery for watched videos, showing or
 * hiding video buttons, purchase completion with spend and analytics updates, showing an
 * interstitial once one is reported ready, back-key handling and a VIP echo. The branches reach
 * panels and player data through MatchGameSubSystemMgr.Instance. The three CallAndroidAPI
 * overloads send an id with a JSON payload, a bare id, or an event string to the same static Java
 * method.
 */
using UnityEngine;
using System;

public class SDKMsgHandle : MonoBehaviour {
    
    /// <summary>
    /// Set only by an instance that wakes before first start completes.
    /// </summary>
    public static SDKMsgHandle Instance;

    public SDKMsgHandle()
    {

    }

    /// <summary>
    /// Only a component awakened before FirstStartCompletted is set claims Instance and survives
    /// scene loads; any later one leaves Instance as it is.
    /// </summary>
    void Awake()
    {
        if (!MatchGameSubSystemMgr.Instance.FirstStartCompletted)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    #region OnSDKMessage

    /// <summary>
    /// Expects a JSON object matching Message; ID selects the branch, while intValue and
    /// stringValue carry the flag and the page or SKU for that branch.
    /// </summary>
    public void OnSDKMessage(string jsonStr)
    {
        Message msg = Newtonsoft.Json.JsonConvert.DeserializeObject<Message>(jsonStr);
        switch (msg.ID)
        {
            //视频回调
            case (int)MsgId.VideoListener:
                // Rewards only when intValue is 20 and stringValue is "video"; the panel credited
                // is the one recorded in CurWatchVideoChaneel, so that field must be set before
                // the video reply arrives.
                if(msg.intValue == 20 && msg.stringValue.Equals("video"))
                {
                    switch (MatchGameSubSystemMgr.Instance.CurWatchVideoChaneel)
                    {
                        case VideoChannel.LIFE_ADD:
                            MatchGameSubSystemMgr.Instance.LifeShopPanelUI.OnVideoCallBack();
                            break;
                        case VideoChannel.REVIVE:
                            MatchGameSubSystemMgr.Instance.RevivePanelUI.OnAddMovesVideoCallBack();
                            break;
                        case VideoChannel.DAILY_LOGIN:
                            MatchGameSubSystemMgr.Instance.RewardDoublePanelUI.OnVideoCallBack();
                            break;
                        case VideoChannel.SHOP_CLOSE:
                            MatchGameSubSystemMgr.Instance.ShopClosePopPanelUI.OnAddCoinsVideoCallBack();
                            break;
                        case VideoChannel.BEFORE_TOOL:
                            MatchGameSubSystemMgr.Instance.LevelPromptPanelUI.OnAddToolVideoCallBack();
                            break;
                        case VideoChannel.MANUAL_TOOL:
                            MatchGameSubSystemMgr.Instance.MainPanelUI.OnPackgeVideoCallBack();
                            break;
                        // An unlisted channel consumes the reward message without granting
                        // anything.
                        default:
                            break;
                    }
                }
                break;
            // Close notices are received and ignored.
            case (int)MsgId.VideoClose:
                break;
            // Reply to hasVideo: the page string picks the panel to update, 1 shows and 0 hides,
            // and any other value leaves it as it was. Pairs: home to life shop, main to revive,
            // gift to reward double, failed to level prompt, success to main panel, exit to shop
            // close pop.
            case (int)MsgId.HasVideoCallback:
                if(msg.stringValue.Equals(SDKAgent.PAGE_HOME))
                {
                    if(msg.intValue == 1)
                    {
                        MatchGameSubSystemMgr.Instance.LifeShopPanelUI.ShowVideoBtn(true);
                    }
                    else if(msg.intValue == 0)
                    {
                        MatchGameSubSystemMgr.Instance.LifeShopPanelUI.ShowVideoBtn(false);
                    }
                }
                else if(msg.stringValue.Equals(SDKAgent.PAGE_MAIN))
                {
                    if (msg.intValue == 1)
                    {
                        MatchGameSubSystemMgr.Instance.RevivePanelUI.ShowAddMovesVideoBtn(true);
                    }
                    else if (msg.intValue == 0)
                    {
                        MatchGameSubSystemMgr.Instance.RevivePanelUI.ShowAddMovesVideoBtn(false);
                    }
                }
                else if(msg.stringValue.Equals(SDKAgent.PAGE_GIFT))
                {
                    if (msg.intValue == 1)
                    {
                        MatchGameSubSystemMgr.Instance.RewardDoublePanelUI.ShowVideoBtn(true);
                    }
                    else if (msg.intValue == 0)
                    {
                        MatchGameSubSystemMgr.Instance.RewardDoublePanelUI.ShowVideoBtn(false);
                    }
                }
                else if (msg.stringValue.Equals(SDKAgent.PAGE_FAIL))
                {
                    if (msg.intValue == 1)
                    {
                        MatchGameSubSystemMgr.Instance.LevelPromptPanelUI.ShowAddToolVideoBtn(true);
                    }
                    else if (msg.intValue == 0)
                    {
                        MatchGameSubSystemMgr.Instance.LevelPromptPanelUI.ShowAddToolVideoBtn(false);
                    }
                }
                else if (msg.stringValue.Equals(SDKAgent.PAGE_SUCCESS))
                {
                    if (msg.intValue == 1)
                    {
                        MatchGameSubSystemMgr.Instance.MainPanelUI.ShowPackgeVideoBtn(true);
                    }
                    else if (msg.intValue == 0)
                    {
                        MatchGameSubSystemMgr.Instance.MainPanelUI.ShowPackgeVideoBtn(false);
                    }
                }
                else if(msg.stringValue.Equals(SDKAgent.PAGE_EXIT))
                {
                    // For exit the flag shows or hides the whole pop-up rather than a button.
                    if(msg.intValue == 1)
                    {
                        MatchGameSubSystemMgr.Instance.ShopClosePopPanelUI.ShowPop(true);
                    }
                    else if(msg.intValue == 0)
                    {
                        MatchGameSubSystemMgr.Instance.ShopClosePopPanelUI.ShowPop(false);
                    }
                }
                break;
            // Only intValue 1 is handled; any other result changes nothing.
            case (int)MsgId.PayResult:
                if(msg.intValue == 1)
                {
                    // Example: a result carrying the Gift499 SKU gives goodID 8, adds that good's
                    // price to Consumption, fires discount499_buy_times and then the pay-count
                    // events.
                    int goodID = SDKAgent.GetBuyGoodID(msg.stringValue);
                    float pay = MatchGameSubSystemMgr.Instance.ShoppingSystem.GetGoodPrice(goodID);
                    MatchGameSubSystemMgr.Instance.DM.playerData.Consumption += pay;
                    // buyChannel, set by the caller before SDKAgent.Pay, decides which panel
                    // grants the purchase.
                    if(SDKAgent.buyChannel == 1)
                    {
                        MatchGameSubSystemMgr.Instance.NewShopPanelUI.OnShopPayGoodCallBack(goodID);
                    }
                    else if(SDKAgent.buyChannel == 2)
                    {
                        MatchGameSubSystemMgr.Instance.DiscountPackagePanelUI.OnDiscountPayGoodCallBack();
                    }
                    else if(SDKAgent.buyChannel == 3)
                    {
                        MatchGameSubSystemMgr.Instance.HalloweenPanelUI.OnPayHallGoodCallBack();
                    }
                    // Goods 7 to 12 each fire their discount event; other goods fire none.
                    switch(goodID)
                    {
                        case 7:
                            SDKAgent.trackEvent(SDKAgent.discount099_buy_times);
                            break;
                        case 8:
                            SDKAgent.trackEvent(SDKAgent.discount499_buy_times);
                            break;
                        case 9:
                            SDKAgent.trackEvent(SDKAgent.discount999_buy_times);
                            break;
                        case 10:
                            SDKAgent.trackEvent(SDKAgent.discount1999_buy_times);
                            break;
                        case 11:
                            SDKAgent.trackEvent(SDKAgent.discount4999_buy_times);
                            break;
                        case 12:
                            SDKAgent.trackEvent(SDKAgent.discount9999_buy_times);
                            break;
                        default:
                            break;
                    }
                    // PayedTimes is incremented before the switch, so the third purchase fires
                    // user_pay and user_pay3; from the eleventh on only user_pay fires.
                    MatchGameSubSystemMgr.Instance.DM.playerData.PayedTimes++;
                    SDKAgent.trackEvent(SDKAgent.user_pay);
                    switch(MatchGameSubSystemMgr.Instance.DM.playerData.PayedTimes)
                    {
                        case 1:
                            SDKAgent.trackEvent(SDKAgent.user_pay1);
                            break;
                        case 2:
                            SDKAgent.trackEvent(SDKAgent.user_pay2);
                            break;
                        case 3:
                            SDKAgent.trackEvent(SDKAgent.user_pay3);
                            break;
                        case 4:
                            SDKAgent.trackEvent(SDKAgent.user_pay4);
                            break;
                        case 5:
                            SDKAgent.trackEvent(SDKAgent.user_pay5);
                            break;
                        case 6:
                            SDKAgent.trackEvent(SDKAgent.user_pay6);
                            break;
                        case 7:
                            SDKAgent.trackEvent(SDKAgent.user_pay7);
                            break;
                        case 8:
                            SDKAgent.trackEvent(SDKAgent.user_pay8);
                            break;
                        case 9:
                            SDKAgent.trackEvent(SDKAgent.user_pay9);
                            break;
                        case 10:
                            SDKAgent.trackEvent(SDKAgent.user_pay10);
                            break;
                    }
                }
                break;
            // Reply to hasInter: a ready flag of 1 shows the interstitial for the same page,
            // completing the request made by CheckShowInterAd; 0 or an unlisted page shows
            // nothing.
            case (int)MsgId.HasInterCallBack:
                if(msg.stringValue.Equals(SDKAgent.PAGE_HOME))
                {
                    if(msg.intValue == 1)
                    {
                        SDKAgent.showInter(SDKAgent.PAGE_HOME);
                    }
                }
                else if(msg.stringValue.Equals(SDKAgent.PAGE_SUCCESS))
                {
                    if (msg.intValue == 1)
                    {
                        SDKAgent.showInter(SDKAgent.PAGE_SUCCESS);
                    }
                }
                else if (msg.stringValue.Equals(SDKAgent.PAGE_FAIL))
                {
                    if (msg.intValue == 1)
                    {
                        SDKAgent.showInter(SDKAgent.PAGE_FAIL);
                    }
                }
                else if (msg.stringValue.Equals(SDKAgent.PAGE_PAUSE))
                {
                    if (msg.intValue == 1)
                    {
                        SDKAgent.showInter(SDKAgent.PAGE_PAUSE);
                    }
                }
                break;
            // Back key: in the main menu scene it asks the native side to exit, passing the scene
            // name. In the battle scene it toggles the pause panel, but only while playing and not
            // guiding; any other scene or state ignores the key.
            case (int)MsgId.OnKeyDown:
                string curSceneName = MatchGameSubSystemMgr.Instance.curSceneName;
                if(curSceneName.Equals("Game_MainMenu"))
                {
                    Message param = new Message();
                    param.stringValue = curSceneName;
                    CallAndroidAPI((int)MsgId.ExitActivity, param);
                }
                else if(curSceneName.Equals("Game_Battle") && MatchGameSubSystemMgr.Instance.LevelSystem.GameState == GameState.Playing && !MatchGameSubSystemMgr.Instance.LevelSystem.isGuiding)
                {
                    if (MatchGameSubSystemMgr.Instance.PausePanelUI.IsVisable)
                    {
                        MatchGameSubSystemMgr.Instance.PausePanelUI.Hide();
                    }
                    else
                    {
                        MatchGameSubSystemMgr.Instance.PausePanelUI.Show();
                    }
                }
                break;
            case (int)MsgId.SetCrossPromotion:
                // Replies with the same message id carrying the VIP value, but only when VIP is
                // ON; otherwise no reply is sent.
                if(MatchGameSubSystemMgr.Instance.DM.playerData.VIP == (int)VIPState.ON)
                {
                    Message param = new Message();
                    param.intValue = MatchGameSubSystemMgr.Instance.DM.playerData.VIP;
                    CallAndroidAPI((int)MsgId.SetCrossPromotion, param);
                }
                break;
            default:
                break;
        }
    }

    #endregion

    #region CallAndroidAPI

    /// <summary>
    /// Serializes paramObj with Json.NET and calls the static Java method UnityCall with the id and
    /// the JSON text; the using declaration disposes the class handle when the method returns.
    /// </summary>
    public static void CallAndroidAPI(int id, object paramObj)
    {
        string paramJsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(paramObj);
        using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.android.CallMethod");
        jc.CallStatic("UnityCall", id, paramJsonStr);
    }
    /// <summary>
    /// Same Java method with only the id, for commands that need no payload.
    /// </summary>
    public static void CallAndroidAPI(int id)
    {
        using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.android.CallMethod");
        jc.CallStatic("UnityCall", id);
    }
    /// <summary>
    /// Same Java method with a string argument, used for analytics event ids.
    /// </summary>
    public static void CallAndroidAPI(string eventID)
    {
        using AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.android.CallMethod");
        jc.CallStatic("UnityCall", eventID);
    }
    #endregion
}
