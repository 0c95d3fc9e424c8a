using System.Collections.Generic;
using Protocols;

namespace Race
{
    /// <summary>A race under way, with its rooms of the round now played.</summary>
    public class RaceRecordItem
    {
        public ERaceType raceType;
        public ulong raceUuid;
        public string raceName = "";
        public EGameType gameType;
        public Dictionary<ulong, RaceRoomItem> roomMap = new Dictionary<ulong, RaceRoomItem>();
    }

    /// <summary>A room of a race round and its players.</summary>
    public class RaceRoomItem
    {
        public ulong roomUuid;
        public List<ulong> playeridLst;

        public RaceRoomItem(ulong roomUuid, List<ulong> playeridLst)
        {
            this.roomUuid = roomUuid;
            this.playeridLst = playeridLst;
        }
    }
}
