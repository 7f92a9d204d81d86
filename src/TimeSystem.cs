using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game-time timers and the clock of timestamps (seconds since 1970, UTC) that PlayerData keeps.
/// Timers count game time, which stops while play is paused (Time.timeScale 0); timers created
/// real-time (the life timers) go on counting.
/// </summary>
public class TimeSystem : IGameSystem
{
    private readonly List<Timer> timers = new List<Timer>();
    private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Seconds to wait for one life to come back.
    /// </summary>
    public int LifeAddTime = 1800;

    public TimeSystem(MatchGameSubSystemMgr mGame) : base(mGame)
    {
        Initialize();
    }

    public Timer CreateTimer(double seconds, OnFinishCallBack onFinish, bool isRealTime = false, CallBackFunction notify = null, GameEvent e = null)
    {
        Timer timer = new Timer(seconds, onFinish, isRealTime, notify, e);
        timers.Add(timer);
        return timer;
    }

    public override void Update()
    {
        Timer[] current = timers.ToArray();
        for (int i = 0; i < current.Length; i++)
        {
            if (current[i].Tick(current[i].IsRealTime ? Time.unscaledDeltaTime : Time.deltaTime))
            {
                timers.Remove(current[i]);
            }
        }
    }

    public override void Release()
    {
        timers.Clear();
    }

    public double GetTimeStamp(DateTime time)
    {
        return (time.ToUniversalTime() - Epoch).TotalSeconds;
    }

    public DateTime GetDateTime(double timeStamp)
    {
        return Epoch.AddSeconds(timeStamp).ToLocalTime();
    }

    public bool IsTheSameDay(DateTime a, DateTime b)
    {
        return a.Year == b.Year && a.Month == b.Month && a.Day == b.Day;
    }
}
