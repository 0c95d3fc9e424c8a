using System.Collections.Generic;
using System.Linq;

namespace StaticData
{
    public partial class StaticDataMgr
    {
        public readonly RaceRobotChineseChessConfig raceRobotChineseChessConfig = new RaceRobotChineseChessConfig(ReadTable<RaceRobotChineseChessConfigItem>("raceRobotChineseChessConfig"));
    }

    /// <summary>How deep a robot searches for its move, by the rank position (1 to 30) of the player it plays.</summary>
    public class RaceRobotChineseChessConfigItem
    {
        public uint f_id;
        public uint f_rank_min;
        public uint f_rank_max;
        public int f_limit_depth;
    }

    public class RaceRobotChineseChessConfig : ConfigTable<uint, RaceRobotChineseChessConfigItem>
    {
        public RaceRobotChineseChessConfig(IEnumerable<RaceRobotChineseChessConfigItem> rows) : base(rows, row => row.f_id) { }

        /// <summary>The depth of the row whose rank range holds the rank; the deepest row's past the last row.</summary>
        public int GetLimitDepth(uint rank)
        {
            var rows = mapItems.Values.OrderBy(row => row.f_rank_min).ToList();
            var item = rows.FirstOrDefault(row => row.f_rank_min <= rank && rank <= row.f_rank_max) ?? rows.Last();
            return item.f_limit_depth;
        }
    }
}
