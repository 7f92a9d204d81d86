/*
 * Static bridge from game code to the native Android SDK: each method packs its arguments into a
 * Message or PurchaseMessage, or sends a bare id or event string, through
 * SDKMsgHandle.CallAndroidAPI. Ad availability is asked first with hasVideo or hasInter keyed by a
 * page string, and SDKMsgHandle.OnSDKMessage later receives the answer with the same page string
 * and acts on it. Purchases map the game's integer good ids to store SKU strings and back, and
 * buyChannel, set before paying, tells the payment result handler which panel to reward. Level and
 * video helpers also update counters on the player data and fire milestone events.
 */
using UnityEngine;
using System;

public class SDKAgent
{
    /// <summary>
    /// Page keys sent as stringValue with ad requests; the reply handler compares the returned
    /// string against these same fields, so their values must match what the native side echoes
    /// back.
    /// </summary>
    public static string PAGE_GIFT = "gift";
    public static string PAGE_HOME = "home";
    public static string PAGE_MAIN = "main";
    public static string PAGE_PAUSE = "pause";
    public static string PAGE_EXIT = "exit";
    public static string PAGE_LOADING = "loading";
    public static string PAGE_SWITCHIN = "switchin";
    public static string PAGE_APPOUT = "appout";
    public static string PAGE_SUCCESS = "success";
    public static string PAGE_FAIL = "failed";

    /// <summary>
    /// Event ids passed verbatim to trackEvent; the native side receives only the string, so
    /// changing a value changes which event is recorded.
    /// </summary>
    public static string user_main = "d2z3y0";
    public static string user_game = "apgvr2";
    public static string video_user = "y4tqgc";
    public static string video_times = "reg8do";
    public static string video_packgetool_times = "vdknl9";
    public static string video_login_times = "ykavpa";
    public static string video_life_times = "m6ryuw";
    public static string video_beforetool_times = "eqgger";
    public static string video_revive_times = "fwiyib";
    public static string video_shopclose_times = "5h3hkv";
    public static string discount_shoppanel_clicked_times = "5qnnuc";
    public static string discount_mainscene_clicked_times = "6dh1q4";
    public static string discount_revivepanel_clicked_times = "c36ing";
    public static string dailylogin_3 = "rbnn43";
    public static string dailylogin_5 = "z1prxv";
    public static string dailylogin_7 = "7y5vns";
    public static string pass_lv1 = "tx67wk";
    public static string pass_lv5 = "kbp4od";
    public static string pass_lv10 = "mrpa67";
    public static string pass_lv50 = "gbx8zh";
    public static string pass_lv100 = "jrflok";
    public static string pass_lv150 = "3jvbip";
    public static string pass_lv200 = "mhoeok";
    public static string openshop_1 = "7c6zg8";
    public static string openshop_5 = "aghrb8";
    public static string openshop_10 = "mltr78";
    public static string openshop_15 = "51of7z";
    public static string buycoins_1 = "knsdem";
    public static string buycoins_3 = "otp54j";
    public static string buycoins_6 = "ndjj6s";
    public static string buycoins_12 = "pq6baz";
    public static string user_pay = "ragm7s";
    public static string user_pay1 = "6ibui3";
    public static string user_pay2 = "efmh1o";
    public static string user_pay3 = "dfvme1";
    public static string user_pay4 = "jksvqy";
    public static string user_pay5 = "q9eyxq";
    public static string user_pay6 = "t0gj5g";
    public static string user_pay7 = "u3ol8d";
    public static string user_pay8 = "by56f5";
    public static string user_pay9 = "dw1q0j";
    public static string user_pay10 = "amhmng";
    public static string watchshoptime_3s = "76tb6m";
    public static string watchshoptime_10s = "g5rx5s";
    public static string watchshoptime_17s = "lbtxpo";
    public static string time_3min = "62h7df";
    public static string time_5min = "xl6dkx";
    public static string time_15min = "1batve";
    public static string time_30min = "dwfbly";
    public static string level_finish_count_1 = "bfxisj";
    public static string level_finish_count_5 = "pno208";
    public static string level_finish_count_10 = "gdv7jl";
    public static string level_finish_count_15 = "bw29s8";
    public static string level_finish_count_20 = "e1mtrg";
    public static string level_finish_count_25 = "hzjxti";
    public static string level_finish_count_30 = "khttfl";
    public static string level_finish_count_35 = "vx8bsv";
    public static string level_finish_count_40 = "n75r8m";
    public static string level_finish_count_45 = "q9nz1o";
    public static string level_finish_count_50 = "give7l";
    public static string discount099_buy_times = "7gm7ir";
    public static string discount499_buy_times = "4j12je";
    public static string discount999_buy_times = "54bx3d";
    public static string discount1999_buy_times = "l5f2tq";
    public static string discount4999_buy_times = "cfb900";
    public static string discount9999_buy_times = "u605rx";
    public static string first_enter_loading = "6gxgmn";
    public static string first_enter_level_1 = "86ulki";
    public static string finish_level_1 = "u1gx85";
    public static string finish_level_2 = "thcpt8";
    public static string finish_level_3 = "p1a9l9";
    public static string finish_level_4 = "ozqkvg";
    public static string finish_level_5 = "3fbx9q";
    public static string finish_level_6 = "1j5phj";
    public static string finish_level_7 = "snkn7z";
    public static string finish_level_8 = "rgdybq";
    public static string finish_level_9 = "68ibcl";
    public static string finish_level_10 = "x8bsv6";
    public static string finish_level_15 = "bsrl0c";
    public static string finish_level_20 = "j930hm";
    public static string finish_level_30 = "veywxt";



    /// <summary>
    /// Store SKUs, declared const so they can serve as case labels in GetBuyGoodID; GetGoogleIapID
    /// and GetBuyGoodID must list the same pairs so a purchase result maps back to the good that
    /// was bought.
    /// </summary>
    public const string Good199 = "g7_cpaa1712010.coins2000.199";
    public const string Good499 = "g7_cpaa1712010.coins5250.499";
    public const string Good999 = "g7_cpaa1712010.coins11000.999";
    public const string Good1999 = "g7_cpaa1712010.coins24000.1999";
    public const string Good3999 = "g7_cpaa1712010.coins52000.3999";
    public const string Good9999 = "g7_cpaa1712010.coins140000.9999";
    public const string Gift099 = "g7_cpaa1712010.gift_1.99";
    public const string Gift499 = "g7_cpaa1712010.gift_2.499";
    public const string Gift999 = "g7_cpaa1712010.gift_3.999";
    public const string Gift1999 = "g7_cpaa1712010.gift_4.1999";
    public const string Gift4999 = "g7_cpaa1712010.gift_5.4999";
    public const string Gift9999 = "g7_cpaa1712010.gift_6.9999";
    public const string HallGift499 = "g7_cpaa1712010.halloween.499";
    public const string HallGift2499 = "g7_cpaa1712010.halloween.2999";

    /// <summary>
    /// Reports a purchase start with the good's SKU and price; a null good sends nothing, and an
    /// unmapped goodID sends an empty productID.
    /// </summary>
    public static void setUMPayMoney(Good good)
    {
        if (good == null)
            return;

        PurchaseMessage msg = new PurchaseMessage();
        msg.productID = SDKAgent.GetGoogleIapID(good.goodID);
        msg.payMoney = good.price;
        SDKMsgHandle.CallAndroidAPI((int)MsgId.UMOnPurchaseStartA, msg);
    }


    /// <summary>
    /// Asks whether a rewarded video is ready for page; the answer arrives later as a
    /// HasVideoCallback message carrying the same page and 1 or 0.
    /// </summary>
    public static void hasVideo(string page)
    {
        Message msg = new Message();
        msg.stringValue = page;
        SDKMsgHandle.CallAndroidAPI((int)MsgId.HasVideo, msg);
    }

    /// <summary>
    /// Requests playback; the reward is delivered by the VideoListener message and routed by the
    /// game's current video channel, not by page.
    /// </summary>
    public static void showVideo(string page)
    {
        Message msg = new Message();
        msg.stringValue = page;
        SDKMsgHandle.CallAndroidAPI((int)MsgId.ShowVideo, msg);
    }

    /// <summary>
    /// Asks whether an interstitial is ready; a positive HasInterCallBack reply makes OnSDKMessage
    /// call showInter with the same page.
    /// </summary>
    public static void hasInter(string page)
    {
        Message msg = new Message();
        msg.stringValue = page;
        SDKMsgHandle.CallAndroidAPI((int)MsgId.HasInter, msg);
    }

    /// <summary>
    /// Starts the interstitial check only when VIP is 0, so a non-zero VIP value never triggers an
    /// interstitial through this path.
    /// </summary>
    public static void CheckShowInterAd(string page)
    {
        if(MatchGameSubSystemMgr.Instance.DM.playerData.VIP == 0)
        {
            SDKAgent.hasInter(page);
        }
    }

    /// <summary>
    /// Each interstitial page has its own message id, and the page string itself is not sent.
    /// </summary>
    public static void showInter(string page)
    {
        int msgID = 0;
        switch(page)
        {
            case "home":
                msgID = (int)MsgId.ShowInter_Home;
                break;
            case "success":
                msgID = (int)MsgId.ShowInter_Success;
                break;
            case "failed":
                msgID = (int)MsgId.ShowInter_Failed;
                break;
            case "pause":
                msgID = (int)MsgId.ShowInter_Pause;
                break;
            // An unlisted page leaves msgID at 0, the value of MsgId.Other, and that id is still
            // sent.
            default:
                break;
        }
        SDKMsgHandle.CallAndroidAPI(msgID);
    }

    /// <summary>
    /// StartLevel, FailLevel and SuccessLevel each send the level number unchanged in intValue
    /// under their own id.
    /// </summary>
    public static void StartLevel(int level)
    {
        Message msg = new Message();
        msg.intValue = level;
        SDKMsgHandle.CallAndroidAPI((int)MsgId.StartLevel, msg);
    }

    public static void FailLevel(int level)
    {
        Message msg = new Message();
        msg.intValue = level;
        SDKMsgHandle.CallAndroidAPI((int)MsgId.FailLevel, msg);
    }

    public static void SuccessLevel(int level)
    {
        Message msg = new Message();
        msg.intValue = level;
        SDKMsgHandle.CallAndroidAPI((int)MsgId.SuccessLevel, msg);
    }

    /// <summary>
    /// Sends level - 1 as progress: level 1 gives 0 and sends nothing, level 5 sends 4. Each report
    /// also adds one to the daily finished-level count and checks it for milestones.
    /// </summary>
    public static void SaveProgress(int level)
    {
        Message msg = new Message();
        msg.intValue = level-1;
        if(msg.intValue >= 1)
        {
            SDKMsgHandle.CallAndroidAPI((int)MsgId.SaveProgress, msg);
            // Null player data skips the count, though the progress message has already been sent.
            if(MatchGameSubSystemMgr.Instance.DM.playerData != null)
            {
                MatchGameSubSystemMgr.Instance.DM.playerData.dailyLevelFinishedNum += 1;
                SaveDailyLevelFinishedNum(MatchGameSubSystemMgr.Instance.DM.playerData.dailyLevelFinishedNum);
            }
        }
    }

    /// <summary>
    /// Fires a milestone only on an exact match, so as the count climbs by one, 1, 5, 10 up to 50
    /// each fire once; a count of 6 or anything above 50 fires nothing.
    /// </summary>
    static void SaveDailyLevelFinishedNum(int count)
    {
        switch(count)
        {
            case 1:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_1);
                break;
            case 5:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_5);
                break;
            case 10:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_10);
                break;
            case 15:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_15);
                break;
            case 20:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_20);
                break;
            case 25:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_25);
                break;
            case 30:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_30);
                break;
            case 35:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_35);
                break;
            case 40:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_40);
                break;
            case 45:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_45);
                break;
            case 50:
                SDKAgent.trackEvent(SDKAgent.level_finish_count_50);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sends the event id through the string overload, with no numeric message id.
    /// </summary>
    public static void trackEvent(string eventID)
    {
        SDKMsgHandle.CallAndroidAPI(eventID);
    }

    /// <summary>
    /// When the stored last-watch date falls on a different day from now, stores now and resets the
    /// video count. If the count then reads 0 it is set to 1 and video_user fires, so that event
    /// fires only for the first tracked video after a reset; video_times fires on every call.
    /// </summary>
    public static void trackVideoEvent()
    {
        DateTime latestVideoDate = MatchGameSubSystemMgr.Instance.TimeSystem.GetDateTime(MatchGameSubSystemMgr.Instance.DM.playerData.LatestWatchVideoTimeStamp);
        if (!MatchGameSubSystemMgr.Instance.TimeSystem.IsTheSameDay(latestVideoDate, DateTime.Now))
        {
            MatchGameSubSystemMgr.Instance.DM.playerData.LatestWatchVideoTimeStamp = MatchGameSubSystemMgr.Instance.TimeSystem.GetTimeStamp(DateTime.Now);
            MatchGameSubSystemMgr.Instance.DM.playerData.ResetWatchVideoTimes();
        }
        int times = MatchGameSubSystemMgr.Instance.DM.playerData.GetWatchVideoTimes();
        if(times == 0)
        {
            MatchGameSubSystemMgr.Instance.DM.playerData.SetWatchVideoTimes(1);
            SDKAgent.trackEvent(video_user);
        }
        SDKAgent.trackEvent(video_times);
    }
    #region Pay
    /// <summary>
    /// Sends the good's SKU as stringValue; the outcome comes back as a PayResult message, so
    /// buyChannel must be set before calling to route the reward.
    /// </summary>
    public static void Pay(Good good)
    {
        Message msg = new Message();
        // The id is written into the payload as well as being passed as the call's id.
        msg.ID = (int)MsgId.Pay;
        msg.stringValue = SDKAgent.GetGoogleIapID(good.goodID);
        SDKMsgHandle.CallAndroidAPI((int)MsgId.Pay,msg);
    }

    /// <summary>
    /// Good id to SKU; ids outside 1 to 12, 17 and 18 return an empty string.
    /// </summary>
    private static string GetGoogleIapID(int goodID)
    {
        string rsp = string.Empty;
        switch (goodID)
        {
            case 1:
                rsp = Good199;
                break;
            case 2:
                rsp = Good499;
                break;
            case 3:
                rsp = Good999;
                break;
            case 4:
                rsp = Good1999;
                break;
            case 5:
                rsp = Good3999;
                break;
            case 6:
                rsp = Good9999;
                break;
            case 7:
                rsp = Gift099;
                break;
            case 8:
                rsp = Gift499;
                break;
            case 9:
                rsp = Gift999;
                break;
            case 10:
                rsp = Gift1999;
                break;
            case 11:
                rsp = Gift4999;
                break;
            case 12:
                rsp = Gift9999;
                break;
            case 17:
                rsp = HallGift499;
                break;
            case 18:
                rsp = HallGift2499;
                break;
        }
        return rsp;
    }

    /// <summary>
    /// Purchase source read by the PayResult handler: 1 new shop, 2 discount package, 3 Halloween
    /// panel; any other value grants nothing through a panel callback, though spend and pay counts
    /// still update.
    /// </summary>
    public static int buyChannel = 0;
    /// <summary>
    /// Inverse of GetGoogleIapID; an unknown SKU returns 0.
    /// </summary>
    public static int GetBuyGoodID(string sku)
    {
        int rsp = 0;
        switch(sku)
        {
            case Good199:
                rsp = 1;
                break;
            case Good499:
                rsp = 2;
                break;
            case Good999:
                rsp = 3;
                break;
            case Good1999:
                rsp = 4;
                break;
            case Good3999:
                rsp = 5;
                break;
            case Good9999:
                rsp = 6;
                break;
            case Gift099:
                rsp = 7;
                break;
            case Gift499:
                rsp = 8;
                break;
            case Gift999:
                rsp = 9;
                break;
            case Gift1999:
                rsp = 10;
                break;
            case Gift4999:
                rsp = 11;
                break;
            case Gift9999:
                rsp = 12;
                break;
            case HallGift499:
                rsp = 17;
                break;
            case HallGift2499:
                rsp = 18;
                break;
        }
        return rsp;
    }
    #endregion
    #region GotoGoogleStore
    /// <summary>
    /// Passes the id straight through as the message id, with no payload.
    /// </summary>
    public static void GotoGoogleStore(int id)
    {
        SDKMsgHandle.CallAndroidAPI(id);
    }
    #endregion
}
