/// <summary>
/// A countdown of TimeSystem: it calls back once when its time is up and, when given a notify
/// and an event, reports the whole seconds left in the event's IntEventData each time they change.
/// </summary>
public class Timer
{
    private double remainSeconds;
    private readonly OnFinishCallBack onFinish;
    private readonly CallBackFunction notify;
    private readonly GameEvent notifyEvent;
    private int lastReported = -1;

    public Timer(double seconds, OnFinishCallBack onFinish, bool isRealTime, CallBackFunction notify, GameEvent e)
    {
        remainSeconds = seconds;
        this.onFinish = onFinish;
        IsRealTime = isRealTime;
        this.notify = notify;
        notifyEvent = e;
        Report();
    }

    /// <summary>
    /// True for timers that count real time, also while play is paused (the life timers).
    /// </summary>
    public bool IsRealTime { get; private set; }

    public bool IsRemoved { get; private set; }

    /// <summary>
    /// The seconds left, rounded up: 59.2 s left read as 60.
    /// </summary>
    public int remainTime
    {
        get { return remainSeconds <= 0 ? 0 : (int)System.Math.Ceiling(remainSeconds); }
    }

    /// <summary>
    /// Cancels the timer; it neither calls back nor reports any more. Removing twice is harmless.
    /// </summary>
    public void Remove()
    {
        IsRemoved = true;
    }

    /// <summary>
    /// Counts down by deltaTime; true once the timer is over (called back or removed).
    /// </summary>
    public bool Tick(double deltaTime)
    {
        if (IsRemoved)
        {
            return true;
        }
        remainSeconds -= deltaTime;
        Report();
        if (remainSeconds > 0)
        {
            return false;
        }
        IsRemoved = true;
        if (onFinish != null)
        {
            onFinish();
        }
        return true;
    }

    private void Report()
    {
        if (notify == null || notifyEvent == null || remainTime == lastReported)
        {
            return;
        }
        lastReported = remainTime;
        IntEventData data = notifyEvent.eventData as IntEventData;
        if (data != null)
        {
            data.numVal = remainTime;
        }
        notify(notifyEvent);
    }
}
