/*
 * Protobuf-net record items spread over the gm, db, cg and versus namespaces. Five of the seven
 * carry only one string key under field 1. stUserRechargeItem adds a timestamp, and
 * stInviteRaceChampionItem adds a player, a race id and a time. Every string starts as empty
 * rather than null.
 */
using System;
using ProtoBuf;

namespace Protocols.gm
{
    [ProtoContract]
    public class stUserRechargeItem
    {
        [ProtoMember(1)] public string uuid = "";
        [ProtoMember(2)] public DateTime dateTime;
    }

    [ProtoContract]
    public class stChainCashStatusItem
    {
        [ProtoMember(1)] public string cash_uuid = "";
    }

    [ProtoContract]
    public class stBookGameItem
    {
        [ProtoMember(1)] public string book_uuid = "";
    }

    [ProtoContract]
    public class stDevelopGameItem
    {
        [ProtoMember(1)] public string develop_uuid = "";
    }
}

namespace Protocols.db
{
    [ProtoContract]
    public class stChainCollectRecordItem
    {
        [ProtoMember(1)] public string collect_uuid = "";
    }
}

namespace Protocols.cg
{
    [ProtoContract]
    public class stExchangeGoodsItem
    {
        [ProtoMember(1)] public string uuid = "";
    }

    [ProtoContract]
    public class stPhoneRechargeItem
    {
        [ProtoMember(1)] public string uuid = "";
    }
}

namespace Protocols.versus
{
    [ProtoContract]
    public class stInviteRaceChampionItem
    {
        [ProtoMember(1)] public string uuid = "";
        [ProtoMember(2)] public ulong playerId;
        [ProtoMember(3)] public uint raceId;
        /// <summary>
        /// Members are matched on the wire by their field number, not by name or order, so a new
        /// member needs a number not yet used.
        /// </summary>
        [ProtoMember(4)] public DateTime time;
    }
}
