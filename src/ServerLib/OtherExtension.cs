/*
 * Keeps a single lookup table from game type to its record name, its Chinese display text and its
 * network kind, and reads one part of it in each extension method. When a type is not in the
 * table, each method returns its own fallback instead of failing.
 */
using System.Collections.Generic;
using Protocols;

namespace ServerLib
{
    /// <summary>What each game is: its name in records, its display name, and whether it is played online.</summary>
    public static class OtherExtension
    {
        /// <summary>
        /// The table is built once, when the type is first used. Every entry is Online, so
        /// GetGameNetType gives Online for exactly these 21 types. With this indexer syntax, a
        /// repeated key silently replaces the earlier entry instead of throwing.
        /// </summary>
        private static readonly Dictionary<EGameType, (EGameName name, string str, EGameNetType netType)> games =
            new Dictionary<EGameType, (EGameName, string, EGameNetType)>
            {
                [EGameType.FlyBirdPk] = (EGameName.FlyBird, "飞鸟对战", EGameNetType.Online),
                [EGameType.GobangPk] = (EGameName.Gobang, "五子棋", EGameNetType.Online),
                [EGameType.TetrisPk] = (EGameName.Tetris, "俄罗斯方块", EGameNetType.Online),
                [EGameType.ChineseChessPk] = (EGameName.ChineseChess, "中国象棋", EGameNetType.Online),
                [EGameType.LandlordPk] = (EGameName.Landlord, "斗地主对战", EGameNetType.Online),
                [EGameType.StarlistPk] = (EGameName.Starlist, "消灭星星", EGameNetType.Online),
                [EGameType.LinkPk] = (EGameName.Link, "连连看", EGameNetType.Online),
                [EGameType.FingerPk] = (EGameName.Finger, "猜拳", EGameNetType.Online),
                [EGameType.MJQueShen] = (EGameName.MJQueShen, "缺神麻将", EGameNetType.Online),
                [EGameType.MJXueLiu] = (EGameName.MJXueLiu, "血流麻将", EGameNetType.Online),
                [EGameType.ThreeLandlordPk] = (EGameName.ThreeLandlord, "三人斗地主", EGameNetType.Online),
                [EGameType.HundredCattle] = (EGameName.HundredCattle, "百人牛牛", EGameNetType.Online),
                [EGameType.RedpacketDemining] = (EGameName.RedpacketDemining, "红包扫雷", EGameNetType.Online),
                [EGameType.ECatPlay] = (EGameName.Unknown, "撸猫", EGameNetType.Online),
                [EGameType.ECarRace] = (EGameName.Unknown, "赛车", EGameNetType.Online),
                [EGameType.ECooperationGame] = (EGameName.Unknown, "合作游戏", EGameNetType.Online),
                [EGameType.EGoldPig] = (EGameName.Unknown, "金猪", EGameNetType.Online),
                [EGameType.ENumberRun] = (EGameName.Unknown, "数字跑酷", EGameNetType.Online),
                [EGameType.ESportsCar] = (EGameName.Unknown, "跑车", EGameNetType.Online),
                [EGameType.EZhuangJiRen] = (EGameName.Unknown, "撞击人", EGameNetType.Online),
                [EGameType.ANgularity] = (EGameName.Unknown, "棱角", EGameNetType.Online),
            };

        /// <summary>
        /// Eight listed types carry EGameName.Unknown, so the result for them cannot be told apart
        /// from the result for an unlisted type.
        /// </summary>
        public static EGameName GetGameName(this EGameType gameType) =>
            games.TryGetValue(gameType, out var game) ? game.name : EGameName.Unknown;

        /// <summary>Played alone unless the game is listed as online.</summary>
        public static EGameNetType GetGameNetType(this EGameType gameType) =>
            games.TryGetValue(gameType, out var game) ? game.netType : EGameNetType.SingleMenu;

        /// <summary>
        /// An unlisted type falls back to the enum's ToString, so the result is never null; a value
        /// outside the enum yields its number as text.
        /// </summary>
        public static string GetGameTypeStr(this EGameType gameType) =>
            games.TryGetValue(gameType, out var game) ? game.str : gameType.ToString();

        /// <summary>The part of a Redis key that names the game.</summary>
        public static string GetKey(this EGameType gameType) => ((int)gameType).ToString();
    }
}
