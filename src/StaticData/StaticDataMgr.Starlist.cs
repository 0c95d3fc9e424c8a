using System.Collections.Generic;
using Utility;

namespace StaticData
{
    public partial class StaticDataMgr
    {
        public readonly RaceRobotStarlistConfig raceRobotStarlistConfig = new RaceRobotStarlistConfig(ReadTable<t_race_robot_starlist>("raceRobotStarlistConfig"));
    }

    /// <summary>
    /// How a Starlist robot plays against a player of the rank position f_level (0 to 30): the milliseconds between
    /// two removals, the stars of one removal, and the chance in percent to keep a combo going, up to f_max_combo.
    /// </summary>
    public class t_race_robot_starlist
    {
        public uint f_level;
        public int f_min_interval;
        public int f_max_interval;
        public int f_min_count;
        public int f_max_count;
        public int f_combo_percent;
        public int f_max_combo;
    }

    public class RaceRobotStarlistConfig : ConfigTable<uint, t_race_robot_starlist>
    {
        public RaceRobotStarlistConfig(IEnumerable<t_race_robot_starlist> rows) : base(rows, row => row.f_level) { }

        public int GetIntervalMilliseconds(uint level)
        {
            var cfg = GetConfig(level);
            if (cfg == null)
                return 0;
            return RandomHelp.RandomInt(cfg.f_min_interval, cfg.f_max_interval);
        }

        /// <summary>The stars the robot removes at once.</summary>
        public int GetCount(uint level)
        {
            var cfg = GetConfig(level);
            if (cfg == null)
                return 0;
            return RandomHelp.RandomInt(cfg.f_min_count, cfg.f_max_count);
        }

        /// <summary>Whether the removal goes on from the combo the robot has: never beyond its level's longest combo.</summary>
        public bool GetCombo(uint level, int combo)
        {
            var cfg = GetConfig(level);
            if (cfg == null || combo >= cfg.f_max_combo)
                return false;
            return RandomHelp.RandomInt(100) < cfg.f_combo_percent;
        }
    }
}
