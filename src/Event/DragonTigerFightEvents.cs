using System.Collections.Generic;

namespace Event
{
    /// <summary>Robots a DragonTigerFight room let go: their kind (eRobotType), how many of the kind are left, how many roles sit.</summary>
    public class EventDragonTigerFightRobotLeaveRoom
    {
        public List<ulong> lstRoleIds = new List<ulong>();
        public ulong roomUuid;
        public int robotType;
        public int currentCount;
        public int seatRoleCount;
    }
}
