/*
 * Groups activity table records by ActType and gives each prize in a group a contiguous range of
 * numbers sized by its weight, so a single roll picks one prize by weight. InitAllActivities reads
 * records keyed "1" to the table count and feeds them to AddPrize in that order.
 * GetSpecialTurnPrize either rolls across the group's whole range or returns the prize fixed by
 * the current level data. The class also picks the daily target prize from the player's daily
 * counter and checks for the first login of the day.
 */
using System;
using System.Collections.Generic;
using Tool.Database;
using UnityEngine;

public class Activity
{
    public int actType;
    public List<ActPrize> prizeList;
    /// <summary>
    /// Last range end assigned so far; it starts at 0, so the first prize's range begins at 1.
    /// </summary>
    private int index;
    public int rangeValue;

    public Activity()
    {
        this.index = 0;
    }

    public void AddPrize(ActivityData actData)
    {
        if (this.prizeList == null)
        {
            this.prizeList = new List<ActPrize>();
        }
        ActPrize actPrize = new ActPrize();
        actPrize.goodID = actData.ID;
        actPrize.ID = actData.PrizeID;
        actPrize.Num = actData.PrizeNum;
        actPrize.Weight = actData.Weight;
        // Each prize covers Weight numbers after the previous end; weights 3 and 2 give ranges 1–3
        // and 4–5, and rangeValue ends at 5.
        index++;
        actPrize.startIndex = index;
        index += (actPrize.Weight - 1);
        actPrize.endIndex = index;
        this.rangeValue = actPrize.endIndex;

        //是宝箱
        if (actPrize.ID > 100)
        {
            actPrize.goodItemList = new List<GoodItem>();
            for (int i = 0; i < actData.ItemArr.Length; i++)
            {
                var arrStr = actData.ItemArr[i].Split('_');
                GoodItem goodItem = new GoodItem();
                goodItem.ID = int.Parse(arrStr[0]);
                goodItem.Num = int.Parse(arrStr[1]);
                actPrize.goodItemList.Add(goodItem);
            }
        }
        this.prizeList.Add(actPrize);
    }
}
public class ActivitySystem : IGameSystem
{
    private Dictionary<int, Activity> activityDic = new Dictionary<int, Activity>();
    public ActivitySystem(MatchGameSubSystemMgr mGame) : base(mGame)
    {
        Initialize();

    }
    public override void Initialize()
    {
        InitAllActivities();
    }

    /// <summary>
    /// 根据活动ID返回奖励列表
    /// </summary>
    /// <param name="actType"></param>
    /// <returns></returns>
    public List<ActPrize> GetActPrizeList(int actType)
    {
        if (activityDic.ContainsKey(actType))
        {
            return activityDic[actType].prizeList;
        }
        return null;
    }

    /// <summary>
    /// 每日目标
    /// </summary>
    /// <returns></returns>
    public ActPrize GetDailyTargetActPrize()
    {
        // DailyState wraps to 0 once it reaches 7, so the index stays in 0–6 for the type 1 prize
        // list.
        if (m_MGame.DM.playerData.DailyState >= 7)
        {
            m_MGame.DM.playerData.DailyState = 0;
        }
        var goodList = GetActPrizeList(1);
        return goodList[m_MGame.DM.playerData.DailyState];
    }


    /// <summary>
    /// 初始化所有的活动信息物品包
    /// </summary>
    private void InitAllActivities()
    {
        var activityDB = m_MGame.DM.GetDatabase<ActivityDatabase>();
        var count = activityDB.GetCount();

        if (activityDic == null)
        {
            activityDic = new Dictionary<int, Activity>();
        }
        else
        {
            activityDic.Clear();
        }

        //根据ID，排序出来物品(对物品进行分组)
        for (var i = 1; i <= count; i++)
        {
            // Records are added in key order, so each group's prize ranges follow table order.
            var actData = activityDB.GetDataByKey(i.ToString());

            if (activityDic.ContainsKey(actData.ActType))
            {
                activityDic[actData.ActType].AddPrize(actData);
            }
            else
            {
                Activity activity = new Activity();
                activity.actType = actData.ActType;
                activity.AddPrize(actData);
                activityDic.Add(activity.actType, activity);
            }
        }
    }


    /// <summary>
    /// 检查今天是否首次登录，需要显示每日登录活动
    /// </summary>
    /// <returns></returns>
    public bool CheckNeedShowEveryLoginAct()
    {
        bool isFirstLoginToday = false;
        var time = DateTime.Now;
        // On a new day the stored login stamp is replaced with the current time, so a second call
        // on the same day returns false.
        if (!m_MGame.TimeSystem.IsTheSameDay(time.ToLocalTime(),m_MGame.TimeSystem.GetDateTime(m_MGame.DM.playerData.LoginTimeStamp)))
        {
            isFirstLoginToday = true;
            m_MGame.DM.playerData.LoginTimeStamp = m_MGame.TimeSystem.GetTimeStamp(time);
        }
        return isFirstLoginToday;
    }


    /// <summary>
    /// 得到特殊转盘奖励
    /// </summary>
    /// <param name="actType"></param>
    /// <returns></returns>
    public ActPrize GetSpecialTurnPrize(int actType)
    {
        List<ActPrize> prizeList = activityDic[actType].prizeList;
        // A turntablePrizeID of 0 means a weighted random draw; any other value selects the prize
        // whose goodID equals it.
        if (m_MGame.DM.curLevelData.turntablePrizeID == 0)
        {
            // The int overload of Range excludes its upper bound, so the roll is 1 to rangeValue;
            // with ranges 1–3 and 4–5, a roll of 4 selects the second prize.
            var roll = UnityEngine.Random.Range(1, activityDic[actType].rangeValue + 1);
            for (int i = 0; i < prizeList.Count; i++)
            {
                if (prizeList[i].CheckIsTarget(roll))
                {
                    return prizeList[i];
                }
            }
        }
        else
        {
            for (int i = 0; i < prizeList.Count; i++)
            {
                if (prizeList[i].goodID == m_MGame.DM.curLevelData.turntablePrizeID)
                {
                    return prizeList[i];
                }
            }
        }
        // Reached when no prize accepts the roll or matches the fixed ID.
        return null;
    }

    public override void Release()
    {
        // Release sets the dictionary to null, and InitAllActivities recreates it.
        if (activityDic != null)
        {
            activityDic.Clear();
            activityDic = null;
        }
    }
    public override void Update()
    {
    }
}
