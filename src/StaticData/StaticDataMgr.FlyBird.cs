using System.Collections.Generic;
using System.Linq;
using Utility;

namespace StaticData
{
    public partial class StaticDataMgr
    {
        public readonly ObsProductData obsProductData = new ObsProductData(ReadTable<t_obs_product>("obsProductData"));
        public readonly RaceRobotFlyBirdConfig raceRobotFlyBirdConfig = new RaceRobotFlyBirdConfig(ReadTable<t_race_robot_flybird>("raceRobotFlyBirdConfig"));
    }

    /// <summary>A FlyBird obstacle: its type (1 a stone, 2 a fire ball, 3 a spring stone), its speed, and its weight in the online (PK) draw.</summary>
    public class t_obs_product
    {
        public uint f_id;
        public uint f_type;
        public uint f_speed;
        public int f_online_weight;
    }

    public class ObsProductData : ConfigTable<uint, t_obs_product>
    {
        public ObsProductData(IEnumerable<t_obs_product> rows) : base(rows, row => row.f_id) { }

        /// <summary>An obstacle id drawn by the online weights; 0 when no obstacle is drawn online.</summary>
        public uint RandomObsIdOnline()
        {
            var rows = mapItems.Values.Where(row => row.f_online_weight > 0).ToList();
            int roll = RandomHelp.RandomInt(rows.Sum(row => row.f_online_weight));
            foreach (var row in rows)
            {
                if (roll < row.f_online_weight)
                    return row.f_id;
                roll -= row.f_online_weight;
            }
            return 0;
        }
    }

    /// <summary>How often a FlyBird robot misjudges its jump (in percent), by the rank position (0 to 30) of the player it plays.</summary>
    public class t_race_robot_flybird
    {
        public uint f_level;
        public float f_error_percent;
    }

    public class RaceRobotFlyBirdConfig : ConfigTable<uint, t_race_robot_flybird>
    {
        public RaceRobotFlyBirdConfig(IEnumerable<t_race_robot_flybird> rows) : base(rows, row => row.f_level) { }
    }
}
