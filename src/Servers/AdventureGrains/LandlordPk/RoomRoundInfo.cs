/*
 * Round-wide state shared by a room's seats, serialized with protobuf: lord, last play, settle
 * data, winner, rob score and public multipliers. An id of 0 means no lord or winner yet.
 */
using Protocols.LandlordOnline;
using ProtoBuf;

namespace LandlordPk
{
    [ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoMember(1)]
        public ulong lordRoleId = 0;//地主的id
        [ProtoMember(2)]
        public stRoleCardItem lastOutCardItem = new stRoleCardItem();
        [ProtoMember(3)]
        public stSettleInfo settleInfo = new stSettleInfo();
        [ProtoMember(4)]
        public stPublicScales publicScales = new stPublicScales();
        [ProtoMember(5)]
        public ulong winRoleId = 0;//赢的人的id
        [ProtoMember(6)]
        public int robScore = 1;
    }

    [ProtoContract]
    public class stPublicScales
    {
        [ProtoMember(1)]
        public int bombScales = 1;
        [ProtoMember(2)]
        public int springScales = 1;
        public int totalScales
        {
            get
            {
                // Both factors start at 1, so with bombScales 4 and springScales 2 the result is
                // 8.
                return bombScales * springScales;
            }
        }
    }
}
