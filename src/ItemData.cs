namespace Tool.Database
{
    /// <summary>
    /// A row of the item table: the prefab under Resources/Prefabs/Items, the type (1 coloured
    /// piece, 2 obstacle with HP, 3 tool, 4 not clearable), the ItemsDic slot (1-3), whether it
    /// falls, how many colours it has, its most HP and its score.
    /// </summary>
    public class ItemData
    {
        public int ID;
        public string PrefabPath;
        public int Type;
        public int Layer;
        public bool canFall;
        public int Color;
        public int Life;
        public int Score;
    }
}
