using System.Collections.Generic;

namespace StaticData
{
    public partial class StaticDataMgr
    {
        public readonly RaceRobotGobangConfig raceRobotGobangConfig = new RaceRobotGobangConfig(ReadTable<t_race_robot_gobang>("raceRobotGobangConfig"));
    }

    /// <summary>
    /// How a Gobang robot plays against an opponent of rank position f_id (0 to 30): the chance in percent that it takes
    /// the black stones (and moves first), and the chance in percent that a move of its is a random one instead of its best.
    /// </summary>
    public class t_race_robot_gobang
    {
        public uint f_id;
        public double f_blackPercent;
        public double f_errorPercent;
    }

    public class RaceRobotGobangConfig : ConfigTable<uint, t_race_robot_gobang>
    {
        public RaceRobotGobangConfig(IEnumerable<t_race_robot_gobang> rows) : base(rows, row => row.f_id) { }
    }
}
