/// <summary>
/// An achievement task: its row, type (1 levels, 2 stars), the level or stars that complete it, its state and prize.
/// </summary>
public class Task
{
    public int ID;
    public int Type;
    public int Condition;
    public TaskState State;
    public AchPrize achPrize;
}
