namespace Tool.Database
{
    /// <summary>
    /// A row of the activity table: the activity (1 daily prizes, 2 the turntable), the prize, its
    /// weight in a draw, and for a chest (prize above 100) its items as "id_num".
    /// </summary>
    public class ActivityData
    {
        public int ID;
        public int ActType;
        public int PrizeID;
        public int PrizeNum;
        public int Weight;
        public string[] ItemArr;
    }
}
