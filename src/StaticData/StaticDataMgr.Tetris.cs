using System.Collections.Generic;

namespace StaticData
{
    public partial class StaticDataMgr
    {
        public readonly RaceRobotTetrisConfig raceRobotTetrisConfig = new RaceRobotTetrisConfig(ReadTable<RaceRobotTetrisConfigItem>("raceRobotTetrisConfig"));
    }

    /// <summary>How a Tetris robot plays against an opponent of rank f_rank: its chance in percent to misplace a block by one column, and its delay before each block.</summary>
    public class RaceRobotTetrisConfigItem
    {
        public int f_rank;
        public float f_error_percent;
        public float f_min_second;
        public float f_max_second;
    }

    public class RaceRobotTetrisConfig : ConfigTable<int, RaceRobotTetrisConfigItem>
    {
        public RaceRobotTetrisConfig(IEnumerable<RaceRobotTetrisConfigItem> rows) : base(rows, row => row.f_rank) { }
    }
}
