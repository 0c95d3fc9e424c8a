using System.Collections.Generic;

namespace Event
{
    /// <summary>Robots of a RedpacketDemining room left it: the center adds new robots of their type.</summary>
    public class EventRedpacketDeminingRobotLeaveRoom
    {
        public List<ulong> lstRoleIds = new List<ulong>();
        public ulong roomUuid;
        /// <summary>1 and 2: robots of the low and the high gold band.</summary>
        public int robotType;
        /// <summary>Robots of that type still in the room.</summary>
        public int currentCount;
        public uint roomMatchId;
    }
}
