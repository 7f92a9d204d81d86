/// <summary>
/// An achievement task: its row, type (1 levels, 2 stars), the level or stars that complete it,
/// its prize, and its state, which the player's data keeps as "state_x" under the task's ID.
/// </summary>
public class Task
{
    public int ID;
    public int Type;
    public int Condition;
    public AchPrize achPrize;
    private TaskState state;

    public TaskState State
    {
        get { return state; }
        set
        {
            state = value;
            MatchGameSubSystemMgr.Instance.DM.playerData.SetTask(ID, true, (int)value);
        }
    }
}
