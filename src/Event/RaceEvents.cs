using System.Collections.Generic;
using Protocols;

namespace Event
{
    public class EventRaceStart
    {
        public ERaceType raceType;
        public ulong raceUuid;
        public string raceName = "";
        public EGameType gameType;
    }

    public class EventRaceSettle
    {
        public ERaceType raceType;
        public ulong raceUuid;
    }

    /// <summary>A room of a race round has been made for these players.</summary>
    public class EventRaceRoundStart
    {
        public ERaceType raceType;
        public ulong raceUuid;
        public ulong roomUuid;
        public List<ulong> playeridLst = new List<ulong>();
    }
}
