using System.Collections.Generic;
using ProtoBuf;

namespace Protocols.RedpacketDemining
{
    /// <summary>The room's round: a red packet is robbed (WaitRob), then split and paid (Settle).</summary>
    public enum ERoomPlayState
    {
        None = 0,
        WaitRob = 1,
        Settle = 2,
    }

    /// <summary>A match's room settings, from the redpacketdeminingConfig table.</summary>
    [ProtoContract]
    public class RoomConfig
    {
        [ProtoMember(1)] public uint matchId;
        /// <summary>A robber whose share ends in the mine digit pays the sender the packet's value times scale.</summary>
        [ProtoMember(2)] public double scale;
        /// <summary>How many robbers share a packet.</summary>
        [ProtoMember(3)] public int redpacketCount;
        /// <summary>The least and the most a packet may hold.</summary>
        [ProtoMember(4)] public double minRedpacketCount;
        [ProtoMember(5)] public double maxRedpacketCount;
    }

    /// <summary>A player of the room as the clients see it.</summary>
    [ProtoContract]
    public class stRoomRoleInfo
    {
        [ProtoMember(1)] public ulong roleid;
        [ProtoMember(2)] public string nickName = "";
        [ProtoMember(3)] public string weixinHeadImgUrl = "";
        [ProtoMember(4)] public double currency;
        /// <summary>Whether the player has set up red packets to send again.</summary>
        [ProtoMember(5)] public bool isSentPacket;
        /// <summary>Whether the player sent the packet being robbed.</summary>
        [ProtoMember(6)] public bool isBanker;
    }

    /// <summary>One robber's share of a robbed packet.</summary>
    [ProtoContract]
    public class stRedpacketRobRecordItem
    {
        [ProtoMember(1)] public ulong robRoleid;
        [ProtoMember(2)] public string robRoleName = "";
        [ProtoMember(3)] public string robRoleHead = "";
        [ProtoMember(4)] public double robCurrency;
        [ProtoMember(5)] public bool isGetMine;
        [ProtoMember(6)] public bool isLuckyKing;
    }

    /// <summary>The current robbed packet and who robbed it so far.</summary>
    [ProtoContract]
    public class stCurrentRedpacketInfo
    {
        [ProtoMember(1)] public stDeminingRedpacketItem currentRobRedpacket = new stDeminingRedpacketItem();
        [ProtoMember(2)] public int remainCount;
        [ProtoMember(3)] public List<stRoomRoleInfo> robLstRoles = new List<stRoomRoleInfo>();
    }

    [ProtoContract]
    public class RoomInfo
    {
        [ProtoMember(1)] public ulong roomUuid;
        [ProtoMember(2)] public RoomConfig roomConfig = new RoomConfig();
        [ProtoMember(3)] public ERoomType roomType;
        [ProtoMember(4)] public ERoomPlayState roomPlayState;
        [ProtoMember(5)] public int remainSecond;
        [ProtoMember(6)] public stRoomRoleInfo selfInfo;
        [ProtoMember(7)] public List<stDeminingRedpacketItem> redpacketWaitList = new List<stDeminingRedpacketItem>();
        [ProtoMember(8)] public double roomAwardPoolValue;
        [ProtoMember(9)] public stCurrentRedpacketInfo currentRedpacketInfo = new stCurrentRedpacketInfo();
    }

    /// <summary>One robber's result: its share, whether it hit the mine or is the luckiest, and what its gold changed by.</summary>
    [ProtoContract]
    public class stRedpacketSettleItem
    {
        [ProtoMember(1)] public ulong roleId;
        [ProtoMember(2)] public double robRedpacketValue;
        [ProtoMember(3)] public bool isGetMine;
        [ProtoMember(4)] public bool isLuckyKing;
        [ProtoMember(5)] public double playerActualIncome;
    }

    /// <summary>The packet now robbed, as the round start tells it.</summary>
    [ProtoContract]
    public class stBankerRedpacketInfo
    {
        [ProtoMember(1)] public int remainTime;
        [ProtoMember(2)] public string bankerHead = "";
        [ProtoMember(3)] public double currencytCount;
        [ProtoMember(4)] public int redpacketCount;
        [ProtoMember(5)] public int mineCode;
    }

    [ProtoContract]
    public class RedpacketDeminingStartRobRedpacketNtf : ProtoBody
    {
        [ProtoMember(1)] public stBankerRedpacketInfo bankerRedpctInfo = new stBankerRedpacketInfo();
    }

    [ProtoContract]
    public class RedpacketDeminingRobRedpacketNtf : ProtoBody
    {
        [ProtoMember(1)] public stRoomRoleInfo roomRoleInfo = new stRoomRoleInfo();
    }

    [ProtoContract]
    public class RedpacketDeminingRobRedpacketSettleNtf : ProtoBody
    {
        [ProtoMember(1)] public List<stRedpacketSettleItem> settleList = new List<stRedpacketSettleItem>();
        [ProtoMember(2)] public double bankerGoldChange;
        [ProtoMember(3)] public double roomAwardPoolValue;
    }

    [ProtoContract]
    public class RedpacketDeminingRedpacketUpdateNtf : ProtoBody
    {
        [ProtoMember(1)] public List<stDeminingRedpacketItem> redpacketList = new List<stDeminingRedpacketItem>();
    }

    /// <summary>The wealth god came (彩神降临): a robber of the round gets a share of the room's award pool.</summary>
    [ProtoContract]
    public class RedpacketDeminingCaiShenJiangLinNtf : ProtoBody
    {
        [ProtoMember(1)] public ulong awardRoleId;
        [ProtoMember(2)] public double awardValue;
    }
}
