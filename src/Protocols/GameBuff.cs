using ProtoBuf;

namespace Protocols.MJQueShen
{
    public enum EPlayerGameBuff
    {
        None = 0,
        none = None,
        win = 1,            // 输多了：摸牌好一些
        EPGB_Good = win,
        lose = 2,           // 赢多了：摸牌差一些
        EPGB_Bad = lose,
    }

    /// <summary>A player's luck curve in one QueShen match: the value won or lost so far and the buff it gives.</summary>
    [ProtoContract]
    public class PlayerGameBuffInfo
    {
        [ProtoMember(1)] public double accumulatedVale;
        [ProtoMember(2)] public EPlayerGameBuff playerBuff;
    }
}

namespace Protocols.MJXueLiu
{
    public enum EPlayerGameBuff
    {
        None = 0,
        WinBuff = 1,        // 输多了：摸牌好一些
        sunB = WinBuff,
        LoseBuff = 2,       // 赢多了：摸牌差一些
        sankBack = LoseBuff,
    }

    /// <summary>A player's luck curve in one XueLiu match: the value won or lost so far and the buff it gives.</summary>
    [ProtoContract]
    public class PlayerGameBuffInfo
    {
        [ProtoMember(1)] public double accumulatedVale;
        [ProtoMember(2)] public EPlayerGameBuff playerBuff;
    }
}

namespace Protocols.RedpacketDemining
{
    /// <summary>A red packet: its sender, value, how many rob it, the mine digit, and who robbed what.</summary>
    [ProtoContract]
    public class stDeminingRedpacketItem
    {
        [ProtoMember(1)] public string redpacketUuid = "";
        [ProtoMember(2)] public ulong senderPlayerId;
        [ProtoMember(3)] public string sendPlayerName = "";
        [ProtoMember(4)] public string sendPlayerHead = "";
        [ProtoMember(5)] public double totalCurrency;
        [ProtoMember(6)] public int totalCount;
        [ProtoMember(7)] public int mineCode;
        [ProtoMember(8)] public double scale;
        [ProtoMember(9)] public bool isSystemPacket;
        [ProtoMember(10)] public bool isRob;
        [ProtoMember(11)] public System.Collections.Generic.List<stRedpacketRobRecordItem> robRecordList = new System.Collections.Generic.List<stRedpacketRobRecordItem>();
    }

    /// <summary>What a player won robbing red packets in one match.</summary>
    [ProtoContract]
    public class AllRedpacketRobRecord
    {
        [ProtoMember(1)] public ulong robRoleid;
        [ProtoMember(2)] public string robRoleName = "";
        [ProtoMember(3)] public string robRoleHead = "";
        [ProtoMember(4)] public int robCount;
        [ProtoMember(5)] public int eludeMineCount;
        [ProtoMember(6)] public double robCurrency;
    }

    /// <summary>How a player last sent red packets in one match.</summary>
    [ProtoContract]
    public class PlayerOutRedpacketPreference
    {
        [ProtoMember(1)] public ulong outRoleid;
        [ProtoMember(2)] public double currencyCount;
        [ProtoMember(3)] public int autoOutCount;
        [ProtoMember(4)] public int mineCode;
    }
}
