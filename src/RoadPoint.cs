/// <summary>
/// A cell of a train track (1-based) and the direction the track runs there (0-11, LevelDataReader.InitLevelRoads).
/// </summary>
public class RoadPoint
{
    public int row;
    public int col;
    public int roadDir;
}
