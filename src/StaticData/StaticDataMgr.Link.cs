using System.Collections.Generic;
using System.Linq;

namespace StaticData
{
    public partial class StaticDataMgr
    {
        public readonly RaceRobotLinkConfig raceRobotLinkConfig = new RaceRobotLinkConfig(ReadTable<RaceRobotLinkConfigItem>("raceRobotLinkConfig"));
    }

    /// <summary>How long a robot takes for a pair, by the rank position (1 to 30) of the player it plays.</summary>
    public class RaceRobotLinkConfigItem
    {
        public uint f_id;
        public uint f_rank_min;
        public uint f_rank_max;
        public int f_interval_milliseconds;
    }

    public class RaceRobotLinkConfig : ConfigTable<uint, RaceRobotLinkConfigItem>
    {
        public RaceRobotLinkConfig(IEnumerable<RaceRobotLinkConfigItem> rows) : base(rows, row => row.f_id) { }

        /// <summary>The interval of the row whose rank range holds the rank; the last row's past the last row.</summary>
        public int GetIntervalMilliseconds(uint rank)
        {
            var rows = mapItems.Values.OrderBy(row => row.f_rank_min).ToList();
            var item = rows.FirstOrDefault(row => row.f_rank_min <= rank && rank <= row.f_rank_max) ?? rows.Last();
            return item.f_interval_milliseconds;
        }
    }
}
