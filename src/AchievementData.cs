namespace Tool.Database
{
    /// <summary>
    /// A row of the achievement table: type 1 is reached at a level, type 2 at a number of stars;
    /// the prize, and for a chest its items as "id_num".
    /// </summary>
    public class AchievementData
    {
        public int ID;
        public int Type;
        public int CompleteCondition;
        public int PrizeID;
        public int PrizeNum;
        public string[] ItemArr;
    }
}
