using System;
using ProtoBuf;

namespace Protocols
{
    /// <summary>Why a player's TUSD (gold) changed.</summary>
    public enum ETusdChangeType
    {
        None = 0,
        InviteAward = 1,
        ActiveInviteAward = 2,
        TytCTVerifyRebate = 3,
        ETC_Match_Gold_Robot_Increase = 4,
        ETC_Match_Gold_Robot_Decrease = 5,
        VictoryXueLiu = 1900,
        ETCT_MATCH_CONSUME = 1901,
        queshen_player_settle = 2000,
        ETCT_GoldMatch_Rebate = 2001,
    }

    /// <summary>One change of a player's TUSD, as recorded by CurrencyChangeRecordGrain.</summary>
    [ProtoContract]
    public class stTusdChangeEventItem
    {
        [ProtoMember(1)] public string uuid = "";
        [ProtoMember(2)] public DateTime dateTime;
        [ProtoMember(3)] public ulong playerId;
        [ProtoMember(4)] public string nickName = "";
        [ProtoMember(5)] public ETusdChangeType eventType;
        [ProtoMember(6)] public double changeTusd;
        [ProtoMember(7)] public double AfterTusd;
        [ProtoMember(8)] public double beforeTusd;
    }
}
