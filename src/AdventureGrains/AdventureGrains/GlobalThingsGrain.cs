/*
 * Declares the protobuf-net data contracts for persisted global game settings. These include
 * per-game gold pools, each with a current value and minimum and maximum bounds, robot
 * percentages, win and total counters, and lists of robot difficulty, group race, gold match and
 * player buff items. GlobalThingsGrainState nests the per-game info classes and the lists, so
 * serializing it writes everything as one message. The numbers in the ProtoMember attributes are
 * the wire tags, and renumbering or reusing one would read previously saved bytes into the wrong
 * fields.
 */
using System.Collections.Generic;
using AdventureService;
using Orleans;
using Orleans.Runtime;
using Protocols.gm;
using ProtoBuf;
using Utility;
using System.Security.Cryptography;
using Redis;


namespace AdventureGrains
{
    /// <summary>
    /// Gold pool and robot tuning for one mahjong mode; its eight fields and tags are identical,
    /// field for field, to stMJXueLiuGoldInfo.
    /// </summary>
    [ProtoContract]
    internal class stMJQueShenGoldInfo
    {
        [ProtoMember(1)]
        public double currentGold = 0d;
        /// <summary>
        /// The bounds 100000 and 150000 are the starting values for a newly constructed instance.
        /// </summary>
        [ProtoMember(2)]
        public double minGold = 100000;
        [ProtoMember(3)]
        public double maxGold = 150000;
        [ProtoMember(4)]
        public double robotNewCardPercent = 0d;
        [ProtoMember(5)]
        public double robotHuPercent = 0d;
        [ProtoMember(6)]
        public int winCount = 0;
        /// <summary>
        /// winCount and totalCount are separate counters, so a ratio such as 3 wins out of 10 games
        /// must be computed by the reader.
        /// </summary>
        [ProtoMember(7)]
        public int totalCount = 0;
        [ProtoMember(8)]
        public double changeGold = 0d;

    }

    [ProtoContract]
    internal class stMJXueLiuGoldInfo
    {
        [ProtoMember(1)]
        public double currentGold = 0d;
        [ProtoMember(2)]
        public double minGold = 100000;
        [ProtoMember(3)]
        public double maxGold = 150000;
        [ProtoMember(4)]
        public double robotNewCardPercent = 0d;
        [ProtoMember(5)]
        public double robotHuPercent = 0d;
        [ProtoMember(6)]
        public int winCount = 0;
        [ProtoMember(7)]
        public int totalCount = 0;
        [ProtoMember(8)]
        public double changeGold = 0d;
    }

    /// <summary>
    /// Unlike the mahjong info classes, this one has a single percentage, changeCardPercent, at tag
    /// 4, so its counters sit at tags 5 and 6 and changeGold at tag 7.
    /// </summary>
    [ProtoContract]
    internal class sThreeLandlordGoldInfo
    {
        [ProtoMember(1)]
        public double currentGold = 0d;
        [ProtoMember(2)]
        public double minGold = 100000;
        [ProtoMember(3)]
        public double maxGold = 150000;
        [ProtoMember(4)]
        public double changeCardPercent = 0d;
        [ProtoMember(5)]
        public int winCount = 0;
        [ProtoMember(6)]
        public int totalCount = 0;
        [ProtoMember(7)]
        public double changeGold = 0d;
    }

    /// <summary>
    /// Root message; every nested info object and list is created by its initializer, so a freshly
    /// constructed instance has no null members.
    /// </summary>
    [ProtoContract]
    internal class GlobalThingsGrainState
    {
        [ProtoMember(1)]
        public ulong defaultBigVPlayerId = 0;

        /// <summary>
        /// Tags 14 to 16, 19 to 21 and 22 to 24 repeat this current/min/max pattern with the same
        /// 100000 and 150000 defaults for other games.
        /// </summary>
        [ProtoMember(2)]
        public double diceKingCurrentGold = 0d;
        [ProtoMember(3)]
        public double diceKingMinGold = 100000;
        [ProtoMember(4)]
        public double diceKingMaxGold = 150000;

        [ProtoMember(5)]
        public stMJQueShenGoldInfo queShenInfo = new stMJQueShenGoldInfo();
        [ProtoMember(6)]
        public sThreeLandlordGoldInfo threeLandlord = new sThreeLandlordGoldInfo();
        [ProtoMember(7)]
        public List<stGroupRaceRobotItem> lstGroupRaceItems = new List<stGroupRaceRobotItem>();

        [ProtoMember(8)]
        public List<stQueShenRobotDifficultyItem> queShenDifficultyItems = new List<stQueShenRobotDifficultyItem>();

        [ProtoMember(9)]
        public List<stThreeLandlordRobotDifficultyItem> threeLandlordDifficultyItems = new List<stThreeLandlordRobotDifficultyItem>();

        [ProtoMember(10)]
        public double threeLordNextWinPercent = 0d;

        /// <summary>
        /// The limit and the running value for red packet cash are both zero by default.
        /// </summary>
        [ProtoMember(11)]
        public long RedPacketCashDayLimit = 0;
        [ProtoMember(12)]
        public long RedPacketCashDayValue = 0;

        [ProtoMember(13)]
        public List<stGoldMatchRoleItem> lstGoldMatchItems = new List<stGoldMatchRoleItem>();

        [ProtoMember(14)]
        public double hundredCattleCurrentGold = 0d;
        [ProtoMember(15)]
        public double hundredCattleMinGold = 100000;
        [ProtoMember(16)]
        public double hundredCattleMaxGold = 150000;

        /// <summary>
        /// Tag 17 follows the hundredCattle fields, so the tag order does not match the grouping of
        /// the fields by game.
        /// </summary>
        [ProtoMember(17)]
        public stMJXueLiuGoldInfo xueLiuInfo = new stMJXueLiuGoldInfo();

        [ProtoMember(18)]
        public List<stXueLiuRobotDifficultyItem> xueLiuDifficultyItems = new List<stXueLiuRobotDifficultyItem>();

        [ProtoMember(19)]
        public double dragonTigerFightCurrentGold = 0d;
        [ProtoMember(20)]
        public double dragonTigerFightMinGold = 100000;
        [ProtoMember(21)]
        public double dragonTigerFightMaxGold = 150000;

        [ProtoMember(22)]
        public double redpacketDeminingCurrentGold = 0d;
        [ProtoMember(23)]
        public double redpacketDeminingMinGold = 100000;
        [ProtoMember(24)]
        public double redpacketDeminingMaxGold = 150000;

        /// <summary>
        /// Per-player buff lists for the two mahjong modes, kept at tags 25 and 26 and both
        /// starting empty.
        /// </summary>
        [ProtoMember(25)]
        public List<stXueLiuPlayerBuffOperantInfo> xueliuPlayerBuffOperantList = new List<stXueLiuPlayerBuffOperantInfo>();

        [ProtoMember(26)]
        public List<stQueShenPlayerBuffOperantInfo> queshenPlayerBuffOperantList = new List<stQueShenPlayerBuffOperantInfo>();



    }
}
