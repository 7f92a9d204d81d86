/*
 * Drives a whole game through TestGame to check lives and their refill clock, goods, achievements,
 * the daily and turntable activities, icon names and loading, audio, and the Facebook calls. Each
 * test starts a fresh game with TestGame.Start, sometimes at a given level or on a prefs file.
 * Tests that check saved state write PlayerPrefs, save them, and then start again on the same
 * file, so the new start reads what the last one left. They delete the file at the end. Time
 * checks compare against Now, read from the game's own time system, and allow a few seconds of
 * slack because the clock keeps moving while the test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 13-16, 18 and 20: lives and goods, achievements, activities, icons and loading, sound
/// and music, Facebook; and the rules they rest on.
/// </summary>
public class AroundTests
{
    /// <summary>
    /// Current time in the units the game stores its timestamps in, so stored stamps such as
    /// NextLifeAddingTimeStamp can be subtracted from it directly; it is read fresh on each access.
    /// </summary>
    static double Now { get { return TestGame.Mgr.TimeSystem.GetTimeStamp(DateTime.Now); } }

    [Fact]
    public void LostLifeComesBackAfterLifeAddTime()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start(level: 7);
        // Shortens a refill to 3 seconds so the test can wait for one; the final wait of 3.5
        // seconds leaves half a second of slack.
        mgr.TimeSystem.LifeAddTime = 3;
        // This swap on level 7 leads to a loss, the same drag EndTests uses to lose that level.
        TestGame.Drag(4, 1, 5, 1);
        Assert.True(TestGame.Wait(8f, () => mgr.RevivePanelUI.gameObject.activeSelf));
        mgr.RevivePanelUI.CloseBtn.onClick.Invoke();
        // Closing the revive panel gives up and costs a life, 5 down to 4; the next line expects
        // the refill to bring it back to 5.
        Assert.Equal(4, mgr.DM.playerData.Life);
        Assert.True(TestGame.Wait(3.5f, () => mgr.DM.playerData.Life == 5));
    }

    [Fact]
    public void LivesDueWhileTheGameWasClosedAreGivenAtStart()
    {
        string prefs = TestGame.NewPrefsFile();
        MatchGameSubSystemMgr mgr = TestGame.Start(prefs);
        // What a closed game left: two lives, the next one due 1.5 refills ago.
        PlayerPrefs.SetInt("Life", 2);
        // Worked through with T = LifeAddTime: one life came due at Now - 1.5T and another at Now
        // - 0.5T, so 2 lives become 4 and the next is due at Now + 0.5T.
        PlayerPrefs.SetString("NextLifeAddingTimeStamp", (Now - 1.5 * mgr.TimeSystem.LifeAddTime).ToString());
        PlayerPrefs.Save();

        // A second start on the same prefs file makes the game read the closed-game state and
        // catch up on the lives that came due.
        mgr = TestGame.Start(prefs);
        Assert.Equal(4, mgr.DM.playerData.Life);
        // Half a refill is left over: the next life is due in the other half.
        Assert.InRange(mgr.DM.playerData.NextLifeAddingTimeStamp - Now, 0.5 * mgr.TimeSystem.LifeAddTime - 2, 0.5 * mgr.TimeSystem.LifeAddTime);
        // Saves the caught-up state; the third start must not grant the same overdue lives again,
        // so Life stays 4.
        PlayerPrefs.Save();

        mgr = TestGame.Start(prefs);
        Assert.Equal(4, mgr.DM.playerData.Life);
        System.IO.File.Delete(prefs);
    }

    [Fact]
    public void LosingWithNoLifeLeftLeavesNone()
    {
        string prefs = TestGame.NewPrefsFile();
        TestGame.Start(prefs);
        PlayerPrefs.SetInt("Life", 0);
        // Next life 100 seconds away, so no refill can arrive while the test runs.
        PlayerPrefs.SetString("NextLifeAddingTimeStamp", (Now + 100).ToString());
        PlayerPrefs.Save();

        MatchGameSubSystemMgr mgr = TestGame.Start(prefs, level: 7);
        TestGame.Drag(4, 1, 5, 1);
        Assert.True(TestGame.Wait(8f, () => mgr.RevivePanelUI.gameObject.activeSelf));
        mgr.RevivePanelUI.CloseBtn.onClick.Invoke();
        // Giving up with no life left leaves 0, not a negative count.
        Assert.Equal(0, mgr.DM.playerData.Life);
        PlayerPrefs.Save();

        // A fresh start reads 0 back, so the value that was saved is 0 as well.
        mgr = TestGame.Start(prefs);
        Assert.Equal(0, mgr.DM.playerData.Life);
        System.IO.File.Delete(prefs);
    }

    [Fact]
    public void GoodsGiveCoinsToolsBundlesAndHoursOfInfiniteLife()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        PlayerData player = mgr.DM.playerData;
        var lifeEvents = new List<int>();
        // Records the number carried by each LifeValueChange event.
        mgr.GameEventSystem.AddEventListener(GameEventType.LifeValueChange, e => lifeEvents.Add(((IntEventData)e.eventData).numVal));

        // The check below expects the infinite-life end about 7200 seconds (two hours) ahead, with
        // up to 10 seconds lost to the test run.
        player.AddGoods(new CGood { ID = 2, Num = -2 });
        Assert.True(player.IsInfiniteLifeState());
        Assert.InRange(player.InfiniteLifeEndTimeStamp - Now, 7190, 7200);
        // Taking a life during infinite life still raises one LifeValueChange event, and that
        // event carries 0.
        player.Life -= 1;
        Assert.Equal(new[] { 0 }, lifeEvents);

        // Later checks expect 1050 coins in all, one each of bag tools 3, 4 and 5, and the
        // infinite-life end pushed a further 3600 seconds, added to the existing end rather than
        // counted from now.
        player.AddGoods(mgr.ShoppingSystem.GetGood(7));
        player.AddGoods(new CGood { ID = 1, Num = 50 });
        Assert.Equal(1050, player.Coins);
        Assert.Equal(new[] { 1, 1, 1 }, new[] { player.GetKnapTool(3), player.GetKnapTool(4), player.GetKnapTool(5) });
        Assert.InRange(player.InfiniteLifeEndTimeStamp - Now, 7190 + 3600, 7200 + 3600);
    }

    [Fact]
    public void WinningCompletesLevelAndStarTasksInTheirOrder()
    {
        string prefs = TestGame.NewPrefsFile();
        MatchGameSubSystemMgr mgr = TestGame.Start(prefs, level: 5);
        // Stars are set before the win so the star achievement starts from a known count.
        mgr.DM.playerData.Stars = 2;
        var events = new List<GameEventType>();
        CallBackFunction listener = e => events.Add(e.eventType);
        mgr.GameEventSystem.AddEventListener(GameEventType.LevelAchChange, listener);
        mgr.GameEventSystem.AddEventListener(GameEventType.StarAchChange, listener);
        TestGame.Drag(3, 2, 4, 2);
        Assert.True(TestGame.Wait(30f, () => mgr.SuccessPanelUI.gameObject.activeSelf));

        // One win changes the level achievements twice.
        Assert.Equal(2, events.Count(e => e == GameEventType.LevelAchChange));
        Assert.Contains(GameEventType.StarAchChange, events);
        // CheckAch(1) returns the level tasks keyed from 0; tasks 1 and 3 completed, in that
        // order.
        Dictionary<int, Task> levelTasks = mgr.AchievementSystem.CheckAch(1);
        Assert.Equal(1, levelTasks[0].ID);
        Assert.Equal(3, levelTasks[1].ID);
        // The star task is complete but its reward has not been taken.
        Assert.Equal(TaskState.CompleteNotGet, mgr.AchievementSystem.CheckAch(2)[0].State);
        TestGame.Wait(0.1f);

        // A restart on the same prefs reads back the task states the win saved.
        mgr = TestGame.Start(prefs);
        Assert.Equal(new[] { TaskState.CompleteNotGet, TaskState.CompleteNotGet, TaskState.NotComplete },
            mgr.AchievementSystem.taskDic[1].Take(3).Select(t => t.State));
        System.IO.File.Delete(prefs);
    }

    [Fact]
    public void DailyPrizeFollowsTheDayAndTheLoginCheckIsOnceADay()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        ActivitySystem activities = mgr.ActivitySystem;
        // The first check shows the login activity; a second check on the same day does not.
        Assert.True(activities.CheckNeedShowEveryLoginAct());
        Assert.False(activities.CheckNeedShowEveryLoginAct());
        Assert.Equal(1, activities.GetDailyTargetActPrize().goodID);

        // Moving the last login back 24 hours makes the next check a new day; daily state 1 gives
        // prize good 2, and state 7 gives good 1 again.
        mgr.DM.playerData.LoginTimeStamp = Now - 24 * 3600;
        mgr.DM.playerData.DailyState = 1;
        Assert.True(activities.CheckNeedShowEveryLoginAct());
        Assert.Equal(2, activities.GetDailyTargetActPrize().goodID);
        mgr.DM.playerData.DailyState = 7;
        Assert.Equal(1, activities.GetDailyTargetActPrize().goodID);
    }

    [Fact]
    public void TurntablePrizeIsDrawnInWeightRangesUnlessTheLevelNamesOne()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        List<ActPrize> prizes = mgr.ActivitySystem.GetActPrizeList(2);
        // Prize weights form consecutive, non-overlapping ranges over 1-100, each starting one
        // past the previous end; for example, 31-50 is a 20-point slice.
        Assert.Equal(new[] { (1, 30), (31, 50), (51, 65), (66, 80), (81, 90), (91, 95), (96, 100) }, prizes.Select(p => (p.startIndex, p.endIndex)));
        // Both ends of a range are inclusive: 31 and 50 hit the second prize, while 30 and 51 miss
        // it.
        Assert.True(prizes[1].CheckIsTarget(31) && prizes[1].CheckIsTarget(50) && !prizes[1].CheckIsTarget(51) && !prizes[1].CheckIsTarget(30));

        var drawn = new HashSet<int>();
        // 200 draws are expected to reach every prize, even the smallest 5-point slice (91-95 or
        // 96-100).
        for (int i = 0; i < 200; i++) drawn.Add(mgr.ActivitySystem.GetSpecialTurnPrize(2).goodID);
        // Comparing with the draws in sorted order also requires the prize good IDs to be listed
        // in ascending order with no repeats.
        Assert.Equal(prizes.Select(p => p.goodID), drawn.OrderBy(g => g));

        // When the level data sets a turntable prize, the result is fixed: this value gives prize
        // ID 3, with no draw.
        mgr.DM.curLevelData.turntablePrizeID = 10;
        Assert.Equal(3, mgr.ActivitySystem.GetSpecialTurnPrize(2).ID);
    }

    [Fact]
    public void IconCallsGiveTheSpritesTheirRulesNameAndLoadingStartsAndStops()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        // Sprite names follow the icon rules: target item 1 is named after its colour, a package
        // of 5000 loads "8000coins", and prize 2 with -1 loads "InfiniteLife".
        Assert.Equal("color_2", mgr.AssetsSystem.LoadTargetIcon(new Target { itemID = 1, color = 2 }).name);
        Assert.Equal("8000coins", mgr.AssetsSystem.LoadPackageIcon(1, 5000).name);
        Assert.Equal("InfiniteLife", mgr.AssetsSystem.LoadPrizeIcon(2, -1).name);

        // Loading starts, is stopped after 0.1 seconds, and then gets a second more: progress must
        // have moved but not finished, and it must not change after the stop.
        mgr.AssetsSystem.LoadAsset();
        Loading loading = GameObject.Find("Loading").GetComponent<Loading>();
        TestGame.Wait(0.1f);
        mgr.AssetsSystem.StopLoadAsset();
        float stopped = loading.Progress;
        TestGame.Wait(1f);
        Assert.InRange(stopped, 0.1f, 0.9f);
        Assert.Equal(stopped, loading.Progress);
    }


    [Fact]
    public void ClipListWithWindowsLineEndsAndABlankLineLoads()
    {
        // The game's Resources, but for a clip list saved with CRLF and a blank line in it.
        string root = Resources.Root, copy = Path.Combine(Path.GetTempPath(), "res-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(copy, "AudioClips"));
        foreach (string dir in Directory.GetDirectories(root).Where(d => Path.GetFileName(d) != "AudioClips"))
            Directory.CreateSymbolicLink(Path.Combine(copy, Path.GetFileName(dir)), dir);
        string[] lines = File.ReadAllLines(Path.Combine(root, "AudioClips", "AudioFile.txt"));
        // Rewrites the clip list with CRLF line ends, a blank line after the third entry, and a
        // trailing CRLF.
        File.WriteAllText(Path.Combine(copy, "AudioClips", "AudioFile.txt"), string.Join("\r\n", lines.Take(3).Append("").Concat(lines.Skip(3))) + "\r\n");
        // Resources.Root is shared by later tests, so the finally block restores it and deletes
        // the copy even when an assertion fails.
        Resources.Root = copy;
        try
        {
            // BonusTime can only play if parsing coped with the carriage returns and the blank
            // line.
            TestGame.Start().AudioSourceSystem.PlayMusic("BonusTime");
            Assert.True(GameObject.Find("BGMusic").GetComponent<AudioSource>().isPlaying);
        }
        finally
        {
            Resources.Root = root;
            Directory.Delete(copy, true);
        }
    }

    [Fact]
    public void ClipsPlayOnPooledSourcesThatComeBackWhenDoneAndSettingsSilenceThem()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        AudioSourceSystem audio = mgr.AudioSourceSystem;
        Transform parent = GameObject.Find("SourceParent").transform;
        // Pooled sources are the children of SourceParent named "Audio"; the list is rebuilt on
        // each call because the pool can grow.
        Func<IEnumerable<GameObject>> sources = () => Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).gameObject).Where(g => g.name == "Audio");
        TestGame.Wait(1f);
        // The pool is counted after a one-second wait, as it stands once the game has started.
        int pool = sources().Count();
        // One more play than there are sources: the pool gains one, reaching pool + 1, and every
        // source is active.
        for (int i = 0; i < pool + 1; i++) audio.PlayAudio("ItemClick");
        Assert.Equal(pool + 1, sources().Count());
        Assert.All(sources(), g => Assert.True(g.activeSelf));
        // After 0.6 seconds every source is inactive again, ready for reuse.
        TestGame.Wait(0.6f);
        Assert.All(sources(), g => Assert.False(g.activeSelf));

        audio.PlayAudio("NoSuchClip");
        // An unknown clip name is written to the log and the test carries on.
        Assert.Contains("NoSuchClip", TestGame.Log.ToString());
        // With the audio setting at 0, a play activates no source.
        mgr.DM.playerData.AudioSetting = 0;
        audio.PlayAudio("ItemClick");
        Assert.All(sources(), g => Assert.False(g.activeSelf));

        AudioSource music = GameObject.Find("BGMusic").GetComponent<AudioSource>();
        audio.PlayMusic("BonusTime");
        Assert.True(music.isPlaying && music.clip.name == "BonusTime");
        audio.PauseMusic();
        Assert.False(music.isPlaying);
        audio.UnPauseMusic();
        Assert.True(music.isPlaying);
        // The volume set here must survive the stop and the muted PlayMusic; the final line checks
        // it.
        audio.SetMusicVolume(0.3f);
        audio.StopMusic();
        Assert.False(music.isPlaying);
        mgr.DM.playerData.MusicSetting = 0;
        audio.PlayMusic("BonusTime");
        Assert.False(music.isPlaying);
        Assert.Equal(0.3f, music.volume);
    }

    [Fact]
    public void FacebookLogsInAndOutAndInvitesAfterLoggingIn()
    {
        MatchGameSubSystemMgr mgr = TestGame.Start();
        FaceBookSDKSystem fb = mgr.FaceBookSDKSystem;
        var events = new List<GameEventType>();
        mgr.GameEventSystem.AddEventListener(GameEventType.FBLogin, e => events.Add(e.eventType));
        mgr.GameEventSystem.AddEventListener(GameEventType.FBLoginOut, e => events.Add(e.eventType));

        // Login succeeds here and raises FBLogin; its result goes to HandleLoginResult.
        fb.Login(fb.HandleLoginResult);
        Assert.True(fb.IsLogin);
        fb.GetFriends();
        fb.LogOut();
        Assert.False(fb.IsLogin);
        // Invite while logged out logs in first, so a second FBLogin is raised and IsLogin becomes
        // true.
        fb.Invite();
        Assert.True(fb.IsLogin);

        Assert.Equal(new[] { GameEventType.FBLogin, GameEventType.FBLoginOut, GameEventType.FBLogin }, events);
        // GetFriends logs an empty friend list, and the invite logs a success response with
        // request 1.
        Assert.Contains("{\"data\":[]}", TestGame.Log.ToString());
        Assert.Contains("Success Response:\n{\"request\":\"1\"", TestGame.Log.ToString());

        // The login dialog cancelled, or answered with an error: still logged out, no invite.
        fb.LogOut();
        fb.HandleLoginResult(new LoginAnswer { Cancelled = true, RawResult = "{\"cancelled\":true}" });
        // The error path through HandleLoginResultThenInvite must send no invite, so no request 2
        // appears in the log.
        fb.HandleLoginResultThenInvite(new LoginAnswer { Error = "denied", RawResult = "{\"error\":\"denied\"}" });
        Assert.False(fb.IsLogin);
        // No new FBLogin after the failed answers: the last event is still the one from LogOut.
        Assert.Equal(GameEventType.FBLoginOut, events.Last());
        Assert.DoesNotContain("\"request\":\"2\"", TestGame.Log.ToString());
    }

    /// <summary>
    /// Login result built by hand so the handlers can be given a cancelled or failed answer.
    /// </summary>
    class LoginAnswer : Facebook.Unity.ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
    }
}
