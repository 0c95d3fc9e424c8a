using System.Collections.Generic;
using ProtoBuf;

namespace Protocols.Majiang
{
    /// <summary>
    /// The kind of a mahjong tile. A card id (1 to 108) holds 4 copies of each kind: kind k has the ids 4k-3 to 4k
    /// (see HelpAsset.MJCardHelp.GetMJType). Wan (characters) 1-9, tiao (bamboo) 10-18, tong (dots) 19-27.
    /// </summary>
    public enum EMJCardType
    {
        NoCard = 0,
        ECARD_WAN_ONE = 1,
        ECARD_WAN_TWO,
        ECARD_WAN_THREE,
        ECARD_WAN_FOUR,
        ECARD_WAN_FIVE,
        ECARD_WAN_SIX,
        ECARD_WAN_SEVEN,
        ECARD_WAN_EIGHT,
        ECARD_WAN_NINE,
        ECARD_TIAO_ONE = 10,
        ECARD_TIAO_TWO,
        ECARD_TIAO_THREE,
        ECARD_TIAO_FOUR,
        ECARD_TIAO_FIVE,
        ECARD_TIAO_SIX,
        ECARD_TIAO_SEVEN,
        ECARD_TIAO_EIGHT,
        ECARD_TIAO_NINE,
        ECARD_TONG_ONE = 19,
        ECARD_TONG_TWO,
        ECARD_TONG_THREE,
        ECARD_TONG_FOUR,
        ECARD_TONG_FIVE,
        ECARD_TONG_SIX,
        ECARD_TONG_SEVEN,
        ECARD_TONG_EIGHT,
        ECARD_TONG_NINE = 27,
    }

    /// <summary>The suit of a tile (the suit a player declares void, 定缺). 0: not chosen yet.</summary>
    public enum EMahjongCard
    {
        Undefined = 0,
        None = Undefined,
        NoCard = Undefined,
        Multi = 1,      // 万
        Tiao = 2,       // 条
        Tong = 3,       // 筒
    }

    /// <summary>The seats; play goes TOP, LEFT, BOTTOM, RIGHT and round again.</summary>
    public enum EMajongDirection
    {
        UNKNOW = 0,
        EMJDIR_NONE = UNKNOW,
        None = UNKNOW,
        majiang_none = UNKNOW,
        TOP = 1,
        North = TOP,
        LEFT = 2,
        West = LEFT,
        BOTTOM = 3,
        South = BOTTOM,
        RIGHT = 4,
        East = RIGHT,
    }

    /// <summary>Where a seat is in the round.</summary>
    public enum ERoomRoleState
    {
        Invalid = 0,
        none = Invalid,
        Loading = 1,
        LOADING = Loading,
        LoadOver = 2,
        OVER_LOAD = LoadOver,
        Overload = LoadOver,
        READY = LoadOver,
        WAIT = 3,
        Playing = 4,
        PengGangHuReady = 5,        // 等待碰杠胡吃的选择
        NeedHandOutCard = 6,        // 该出牌
        HandingOut = NeedHandOutCard,
        NeedSelectCard = 7,         // 换三张
        NeedSelectQue = 8,          // 定缺
        BANKRUPTCY = 9,             // 破产，不再参与
    }

    /// <summary>Which claim on a discard goes first: hu, then gang, then peng, then eat.</summary>
    public enum EOperationPriority
    {
        EOP_NULL = 0,
        EOP_EAT = 1,
        Eat = EOP_EAT,
        EOP_PENG = 2,
        Peng = EOP_PENG,
        EOP_GANG = 3,
        Gang = EOP_GANG,
        EOP_HU = 4,
        Hu = EOP_HU,
    }

    /// <summary>A meld laid open (or a concealed kong).</summary>
    public enum EMingCardType
    {
        Null = 0,
        Eat = 1,
        EatZhuo = Eat,
        CH = Eat,
        chi = Eat,
        Peng = 2,
        PengZhuo = Peng,
        PENG = Peng,
        peng = Peng,
        MingGang = 3,
        Gang = MingGang,
        MINGGANG = MingGang,
        minggang = MingGang,
        AnGang = 4,
        ANGANG = AnGang,
        angang = AnGang,
    }

    /// <summary>A meld: its kind, its cards and whose discard it took.</summary>
    [ProtoContract]
    public class MingCardItem
    {
        [ProtoMember(1)] public EMingCardType mingType;
        [ProtoMember(2)] public EMJCardType cardType;
        [ProtoMember(3)] public ulong roleId;
        [ProtoMember(4)] public List<uint> showCards = new List<uint>();
    }

    /// <summary>A tile that wins a ready hand, and how many of it the player cannot see.</summary>
    [ProtoContract]
    public class ReadyItem
    {
        [ProtoMember(1)] public EMJCardType cardType;
        [ProtoMember(2)] public int cardCount;
        [ProtoMember(3)] public int fanCount;
    }

    /// <summary>A discard that leaves the hand ready, and the tiles that then win it.</summary>
    [ProtoContract]
    public class ReadyInfo
    {
        [ProtoMember(1)] public uint cardid;
        [ProtoMember(2)] public List<ReadyItem> lstItems = new List<ReadyItem>();
    }

    /// <summary>Two cards of the hand that make a run (chi) with a discard.</summary>
    [ProtoContract]
    public class stEatCardListInfo
    {
        [ProtoMember(1)] public List<uint> lstCard = new List<uint>();
    }

    /// <summary>Named by the QueShen role's static using; the mahjong rules read nothing from it.</summary>
    public static class DefMajiang
    {
    }
}
