using System.Collections.Generic;

namespace Event
{
    /// <summary>Robots of a DiceKing room left it: the center adds new robots of their type.</summary>
    public class EventDiceKingRobotLeaveRoom
    {
        public List<ulong> lstRoleIds = new List<ulong>();
        public ulong roomUuid;
        /// <summary>1 and 2: standing robots of the low and the middle gold band; 3: seated robots.</summary>
        public int robotType;
        /// <summary>Robots of that type still in the room.</summary>
        public int currentCount;
        /// <summary>Players and robots seated in the room.</summary>
        public int seatRoleCount;
    }
}
