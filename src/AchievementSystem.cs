/*
 * Builds the player's achievement tasks, grouped by type, from the achievement table and the
 * player's saved task strings, and moves them through their states. Initialize reads records keyed
 * "1" to the table count, attaches each prize and the saved state, and appends each task to the
 * list for its type. CheckAch picks a type's first claimable and first unfinished task and caches
 * one of them in curLevelTask for type 1 or curStarTask for type 2. UpdateStarAchInfo depends on
 * that cache, so it calls CheckAch when curStarTask is empty. Release sets taskDic to null, so
 * Initialize must run again before the other methods are used.
 */
using System;
using System.Collections.Generic;
using Tool.Database;

public enum TaskState
{
    /// <summary>
    /// 未完成
    /// </summary>
    NotComplete,
    /// <summary>
    /// 已完成，但未领取奖励
    /// </summary>
    CompleteNotGet,
    /// <summary>
    /// 已领取奖励
    /// </summary>
    RewardGetted,
}

public class AchievementSystem : IGameSystem {
    /// <summary>
    /// 通关任务
    /// </summary>
    public Task curLevelTask = null;
    /// <summary>
    /// 星星任务
    /// </summary>
    public Task curStarTask = null;
    /// <summary>
    /// 任务
    /// </summary>
    public Dictionary<int, List<Task>> taskDic = new Dictionary<int, List<Task>>();

    public AchievementSystem(MatchGameSubSystemMgr mGame) : base(mGame) {
        Initialize();
    }


    /// <summary>
    /// 重置玩家的任务数据
    /// </summary>
    public void ResetPlayerTaskData()
    {
        var achieveDB = m_MGame.DM.GetDatabase<AchievementDatabase>();
        var count = achieveDB.GetCount();
        // Keys are looked up as the strings "1" through GetCount(), so only records numbered that
        // way are reset, and missing keys are skipped.
        for (var i = 1; i <= count; i++) {
            var achieveData = achieveDB.GetDataByKey(i.ToString());
            if (achieveData == null) continue;
            m_MGame.DM.playerData.ResetTask(achieveData.ID);
        }
    }

    /// <summary>
    /// 初始化
    /// </summary>
    public override void Initialize() {
        var achieveDB = m_MGame.DM.GetDatabase<AchievementDatabase>();
        var count = achieveDB.GetCount();

        // taskDic is null after Release, so it is recreated here; otherwise it is cleared so a
        // repeated Initialize does not add each task twice.
        if (taskDic == null) {
            taskDic = new Dictionary<int, List<Task>>();
        } else {
            taskDic.Clear();
        }

        for (var i = 1; i <= count; i++) {
            var achieveData = achieveDB.GetDataByKey(i.ToString());
            if (achieveData == null) continue;
            Task task = new Task();
            task.ID = achieveData.ID;
            task.Type = achieveData.Type;
            task.Condition = achieveData.CompleteCondition;
            //初始化任务奖励
            AchPrize achPrize = new AchPrize();
            achPrize.ID = achieveData.PrizeID;
            achPrize.Num = achieveData.PrizeNum;
            // Each ItemArr entry is an "id_num" pair, so "3_5" gives item ID 3 with count 5.
            if (achieveData.ItemArr !=null && achieveData.ItemArr.Length>0)
            {
                //如果是宝箱,奖励的物品要特殊处理
                if (achPrize.goodItemList == null)
                {
                    achPrize.goodItemList = new List<GoodItem>();
                }
                for (var j = 0; j < achieveData.ItemArr.Length; j++)
                {
                    var arrStr = achieveData.ItemArr[j].Split('_');
                    GoodItem goodItem = new GoodItem();
                    goodItem.ID = int.Parse(arrStr[0]);
                    goodItem.Num = int.Parse(arrStr[1]);
                    achPrize.goodItemList.Add(goodItem);
                }
            }
            task.achPrize = achPrize;

            //读取玩家的任务状态
            string playerTaskInfo = m_MGame.DM.playerData.GetTask(task.ID);
            // Only the first "_" field of the saved string sets the state, so "1_x" gives
            // CompleteNotGet; any value other than 0, 1 or 2 leaves State at the Task default.
            string[] taskStrArr = playerTaskInfo.Split('_');
            if (taskStrArr[0].Equals("0"))
            {
                task.State = TaskState.NotComplete;
            }
            else if (taskStrArr[0].Equals("1"))
            {
                task.State = TaskState.CompleteNotGet;
            }
            else if (taskStrArr[0].Equals("2"))
            {
                task.State = TaskState.RewardGetted;
            }
            // Tasks are appended in key order, and CheckAch and GetNextStarTask treat that list
            // order as the order of progression.
            if (taskDic.ContainsKey(task.Type)) {
                taskDic[task.Type].Add(task);
            } else {
                List<Task> tasks = new List<Task>();
                tasks.Add(task);
                taskDic.Add(task.Type, tasks);
            }
        }

    }

    /// <summary>
    /// 检查类型的达成情况
    /// 返回：键0为第一个已完成但未领取奖励的任务，键1为第一个未完成的任务。
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public Dictionary<int, Task> CheckAch(int type) {
        // Returns null for a type with no tasks, so callers must check before reading keys 0 and
        // 1.
        if (!taskDic.ContainsKey(type)) {
            return null;
        }

        // Key 0 gets the first CompleteNotGet task and key 1 the first NotComplete task, and
        // RewardGetted tasks are skipped; states [RewardGetted, CompleteNotGet, NotComplete,
        // CompleteNotGet] give {0: second, 1: third}.
        Dictionary<int, Task> dic = new Dictionary<int, Task>();
        var isHasCompleteNotGetTask = false;
        var isHasNotCompleteTask = false;
        for (var i = 0; i < taskDic[type].Count; i++) {
            if (taskDic[type][i].State == TaskState.CompleteNotGet) { //如果已完成但没有领取奖励
                if (!isHasCompleteNotGetTask) {
                    dic.Add(0, taskDic[type][i]);
                    isHasCompleteNotGetTask = true;
                }
            } else if (taskDic[type][i].State == TaskState.NotComplete) {
                if (!isHasNotCompleteTask) { //如果是未完成
                    dic.Add(1, taskDic[type][i]);
                    isHasNotCompleteTask = true;
                }
            }
        }
        // A claimable task is cached before an unfinished one; if neither exists, the cached field
        // keeps its old value, and other types are not cached.
        if (type == 1) {
            if (dic.ContainsKey(0)) {
                curLevelTask = dic[0];
            } else if (dic.ContainsKey(1)) {
                curLevelTask = dic[1];
            }
        } else if (type == 2) {
            if (dic.ContainsKey(0)) {
                curStarTask = dic[0];
            } else if (dic.ContainsKey(1)) {
                curStarTask = dic[1];
            }
        }
        return dic;
    }

    /// <summary>
    /// 更新通关任务信息
    /// </summary>
    /// <param name="level"></param>
    public void UpdateLevelAchInfo(int level) {
        if (!taskDic.ContainsKey(1)) {
            return;
        }

        // Every unfinished task whose Condition is at most level is completed, with one
        // LevelAchChange event for each; at level 10 with conditions 5, 10 and 15, the first two
        // change and two events are sent.
        for (var i = 0; i < taskDic[1].Count; i++) {
            if (level >= taskDic[1][i].Condition && taskDic[1][i].State == TaskState.NotComplete) {
                taskDic[1][i].State = TaskState.CompleteNotGet;
                GameEvent ge = new GameEvent();
                ge.eventType = GameEventType.LevelAchChange;
                ge.eventData = null;
                m_MGame.NotifyGameEvent(ge);
            }
        }
    }


    private Task GetNextStarTask(Task curTask)
    {
        Task nextTask = null;
        // Reads taskDic[2] without a check, so type 2 must exist; returns the task after curTask
        // in list order, or null when curTask is the last one.
        var starTasks = taskDic[2];
        int index = starTasks.IndexOf(curTask);
        if (index < starTasks.Count-1)
        {
            nextTask = starTasks[index + 1];
        }
        return nextTask;
    }

    /// <summary>
    /// 更新星星任务信息
    /// </summary>
    /// <param name="stars"></param>
    public void UpdateStarAchInfo(int stars) {

        //当前星星任务为空时，先查找当前的星星任务
        if (curStarTask == null)
        {
            CheckAch(2);
        }

        // Still null when type 2 has no claimable or unfinished task, so nothing is updated and no
        // event is sent.
        if (curStarTask == null) {
            return;
        }

        //首先更新当前的任务状态
        if (curStarTask.State == TaskState.NotComplete && stars >= curStarTask.Condition)
        {
            curStarTask.State = TaskState.CompleteNotGet;
        }

        // When the cached task's reward is already claimed, the following task is checked against
        // stars; curStarTask itself is not moved forward here.
        if (curStarTask.State == TaskState.RewardGetted)
        {
            Task nextTask = GetNextStarTask(curStarTask);
            if (nextTask!=null && nextTask.State == TaskState.NotComplete && stars >= nextTask.Condition)
            {
                nextTask.State = TaskState.CompleteNotGet;
            }
        }

        // StarAchChange is sent on every call that reaches this point, whether or not a state
        // changed.
        GameEvent ge = new GameEvent();
        ge.eventType = GameEventType.StarAchChange;
        ge.eventData = null;
        m_MGame.NotifyGameEvent(ge);


    }

    public override void Release() {
        if (taskDic != null) {
            taskDic.Clear();
            taskDic = null;
        }

        curLevelTask = null;
        curStarTask = null;

    }

    public override void Update() {

    }
}
