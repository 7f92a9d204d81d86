/*
 * Exercises the game's agent for the Android side in both directions. Outgoing calls are captured
 * as text by TestGame.Calls and compared once the "[android] ...CallMethod." prefix is stripped.
 * Incoming messages are JSON built by Send and delivered through AndroidJavaClass.UnitySendMessage
 * to the "SDKMsgHandle" object's OnSDKMessage. Each test starts the game through TestGame.Start,
 * drives one call or message, then checks player data, panel state or the captured calls.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 21 and 22: the calls to the Android side and its messages in; and the rules they rest on.
/// </summary>
public class AndroidTests
{
    /// <summary>
    /// The string value is spliced into the JSON without escaping, so callers must pass text with
    /// no quotes or backslashes. The wait after sending lets the game run for 0.05 seconds, so a
    /// handler that acts on a later frame has finished before the test asserts.
    /// </summary>
    static void Send(int id, int intValue, string stringValue)
    {
        AndroidJavaClass.UnitySendMessage("SDKMsgHandle", "OnSDKMessage",
            "{\"ID\":" + id + ",\"intValue\":" + intValue + ",\"stringValue\":\"" + stringValue + "\"}");
        TestGame.Wait(0.05f);
    }

    [Fact]
    public void CallsOutReachUnityCallWithTheirIdsAndJson()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        string calls = TestGame.Calls(() =>
        {
            mgr.DM.playerData.Level = 2;
            SDKAgent.trackVideoEvent();
            SDKAgent.trackVideoEvent();
            SDKAgent.hasVideo(SDKAgent.PAGE_HOME);
            SDKAgent.CheckShowInterAd(SDKAgent.PAGE_HOME);
            // VIP is raised between the two interstitial checks, so the expected list reflects the
            // player's state at the moment of each call.
            mgr.DM.playerData.VIP = 1;
            SDKAgent.CheckShowInterAd(SDKAgent.PAGE_FAIL);
            SDKAgent.showInter(SDKAgent.PAGE_FAIL);
            SDKAgent.GotoGoogleStore(5);
        });
        string expected = string.Join("\n", new[]
        {
            "UnityCall(23, {\"ID\":0,\"intValue\":1,\"stringValue\":\"\"})", "UnityCall(bfxisj)",
            "UnityCall(y4tqgc)", "UnityCall(reg8do)", "UnityCall(reg8do)",
            "UnityCall(26, {\"ID\":0,\"intValue\":0,\"stringValue\":\"home\"})",
            "UnityCall(44, {\"ID\":0,\"intValue\":0,\"stringValue\":\"home\"})",
            "UnityCall(16)", "UnityCall(5)",
        });
        // Trimming, splitting and rejoining on '\n' drops the trailing newline, and Replace strips
        // the prefix from every line. The comparison is exact and ordered, so an extra, missing or
        // reordered call fails the test.
        Assert.Equal(expected, string.Join("\n", calls.Trim().Split('\n')).Replace("[android] com.unity3d.android.CallMethod.", ""));
    }

    [Fact]
    public void PurchaseIsAskedForAndAnsweredUnpaidWithNothingCredited()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        mgr.DiscountPackagePanelUI.Show();
        string calls = TestGame.Calls(() =>
        {
            mgr.DiscountPackagePanelUI.BuyBtn.onClick.Invoke();
            TestGame.Wait(0.1f);
        });
        Assert.Contains("UnityCall(43, {\"ID\":\"\",\"productID\":\"g7_cpaa1712010.gift_1.99\",\"coinCount\":0,\"source\":0,\"payMoney\":0.99})", calls);
        Assert.Contains("UnityCall(39, {\"ID\":39,\"intValue\":0,\"stringValue\":\"g7_cpaa1712010.gift_1.99\"})", calls);
        // The captured text includes messages coming in as well as calls going out. An answer with
        // ID 40 and intValue 0 is the unpaid result, so the asserts below expect no coins, no
        // payment count and no consumption.
        Assert.Contains("OnSDKMessage({\"ID\":40,\"intValue\":0,\"stringValue\":\"g7_cpaa1712010.gift_1.99\"})", calls);
        Assert.Equal(0, mgr.DM.playerData.Coins);
        Assert.Equal(0, mgr.DM.playerData.PayedTimes);
        Assert.Equal(0f, mgr.DM.playerData.Consumption);
    }

    [Fact]
    public void PaidResultCreditsTheGoodOfItsChannelAndCountsThePayment()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        // The channel is set before the result arrives. For Gift099 on channel 2, the test expects
        // 1000 coins and one of knap tool 3.
        SDKAgent.buyChannel = 2;
        Send(40, 1, SDKAgent.Gift099);

        Assert.Equal(1000, mgr.DM.playerData.Coins);
        Assert.Equal(1, mgr.DM.playerData.GetKnapTool(3));
        // Consumption is a float, so it is compared to 3 decimal places.
        Assert.Equal(0.99f, mgr.DM.playerData.Consumption, 3);
        Assert.Equal(1, mgr.DM.playerData.PayedTimes);
        Assert.Equal(1, mgr.DM.playerData.VIP);
    }

    [Fact]
    public void SkusGiveTheirGoodsAndAnythingElseNone()
    {
        string[] skus = { SDKAgent.Good199, SDKAgent.Good499, SDKAgent.Good999, SDKAgent.Good1999, SDKAgent.Good3999, SDKAgent.Good9999,
            SDKAgent.Gift099, SDKAgent.Gift499, SDKAgent.Gift999, SDKAgent.Gift1999, SDKAgent.Gift4999, SDKAgent.Gift9999, SDKAgent.HallGift499, SDKAgent.HallGift2499 };
        // Each SKU maps to its good ID in list order, and IDs 13 to 16 are absent from this list.
        // Any SKU the agent does not know maps to 0.
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 17, 18 }, System.Array.ConvertAll(skus, SDKAgent.GetBuyGoodID));
        Assert.Equal(0, SDKAgent.GetBuyGoodID("g7_cpaa1712010.unknown"));

        MatchGameSubSystemMgr mgr = TestGame.Start();
        SDKAgent.buyChannel = 1;
        // Neither an unpaid result for a known SKU nor a paid result for an unknown one credits
        // anything. Only the paid Good199 on channel 1 brings the coins to 2000.
        Send(40, 0, SDKAgent.Good199);
        Send(40, 1, "g7_cpaa1712010.unknown");
        Assert.Equal(0, mgr.DM.playerData.Coins);
        Send(40, 1, SDKAgent.Good199);
        Assert.Equal(2000, mgr.DM.playerData.Coins);
    }

    [Fact]
    public void VideoAndAdAnswersReachTheirPages()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        mgr.DM.playerData.Life = 4;
        // A video result with ID 20 and intValue 20 raises Life from 4 to 5.
        Send(20, 20, "video");
        Assert.Equal(5, mgr.DM.playerData.Life);

        // ID 26 answers a video check for one page. Here intValue 0 for the main page leaves the
        // revive video button hidden, and intValue 1 for the home page shows the life shop's video
        // button.
        Send(26, 0, SDKAgent.PAGE_MAIN);
        Send(26, 1, SDKAgent.PAGE_HOME);
        Assert.False(mgr.RevivePanelUI.VideoBtn.gameObject.activeSelf);
        Assert.True(mgr.LifeShopPanelUI.VideoBtn.gameObject.activeSelf);

        // An ad answer with ID 44 and intValue 1 for the success page is expected to lead to
        // outgoing call 15.
        string calls = TestGame.Calls(() => Send(44, 1, SDKAgent.PAGE_SUCCESS));
        Assert.Contains("UnityCall(15)", calls);
    }

    [Fact]
    public void BackKeyExitsFromTheMenuAndTogglesPauseInBattle()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        // In battle, the back key (ID 45) opens the pause panel, sets the time scale to 0 and
        // blocks level input. A second press closes the panel and allows input again.
        Send(45, 0, "");
        Assert.True(mgr.PausePanelUI.IsVisable);
        Assert.Equal(0f, Time.timeScale);
        Assert.False(TestGame.Level.isAllowCheckInput);
        Send(45, 0, "");
        Assert.False(mgr.PausePanelUI.IsVisable);
        Assert.True(TestGame.Level.isAllowCheckInput);

        // Once the current scene is the main menu, the back key is passed out as call 45 carrying
        // the scene name.
        mgr.curSceneName = "Game_MainMenu";
        Assert.Contains("UnityCall(45, {\"ID\":0,\"intValue\":0,\"stringValue\":\"Game_MainMenu\"})", TestGame.Calls(() => Send(45, 0, "")));
    }

    [Fact]
    public void CrossPromotionIsAnsweredOnlyForAVipPlayer()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        // Call 46 goes out only after VIP is set; before that, the message gets no answer.
        Assert.DoesNotContain("UnityCall(46", TestGame.Calls(() => Send(46, 0, "")));
        mgr.DM.playerData.VIP = 1;
        Assert.Contains("UnityCall(46, {\"ID\":0,\"intValue\":1,\"stringValue\":\"\"})", TestGame.Calls(() => Send(46, 0, "")));
    }
}
