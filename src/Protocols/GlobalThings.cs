using ProtoBuf;

namespace Protocols.gm
{
    /// <summary>The robots a group race adds: how many at least and at most, and how well they play.</summary>
    [ProtoContract]
    public class stGroupRaceRobotItem
    {
        [ProtoMember(1)] public uint raceId;
        [ProtoMember(2)] public int robotMinCount;
        [ProtoMember(3)] public int robotMaxCount;
        [ProtoMember(4)] public int robotDifficulty;
    }

    /// <summary>A QueShen robot difficulty level: the chance of a good new card and of winning (hu).</summary>
    [ProtoContract]
    public class stQueShenRobotDifficultyItem
    {
        [ProtoMember(1)] public uint level;
        [ProtoMember(2)] public double newCardPercent;
        [ProtoMember(3)] public double huPercent;
    }

    /// <summary>A XueLiu robot difficulty level: the chance of a good new card and of winning (hu).</summary>
    [ProtoContract]
    public class stXueLiuRobotDifficultyItem
    {
        [ProtoMember(1)] public uint level;
        [ProtoMember(2)] public double newCardPercent;
        [ProtoMember(3)] public double huPercent;
    }

    /// <summary>A ThreeLandlord robot difficulty level: the chance of changing its cards for better ones.</summary>
    [ProtoContract]
    public class stThreeLandlordRobotDifficultyItem
    {
        [ProtoMember(1)] public uint level;
        [ProtoMember(2)] public double changeCardPercent;
    }

    /// <summary>The lines of a XueLiu match at which a player's luck curve turns a buff on or off.</summary>
    [ProtoContract]
    public class stXueLiuPlayerBuffOperantInfo
    {
        [ProtoMember(1)] public uint matchId;
        [ProtoMember(2)] public double roomScale;
        [ProtoMember(3)] public double winBuffLine;
        [ProtoMember(4)] public double loseBuffLine;
        [ProtoMember(5)] public double disabledWinBuffLine;
        [ProtoMember(6)] public double disabledLoseBuffLine;
    }

    /// <summary>The lines of a QueShen match at which a player's luck curve turns a buff on or off.</summary>
    [ProtoContract]
    public class stQueShenPlayerBuffOperantInfo
    {
        [ProtoMember(1)] public uint matchId;
        [ProtoMember(2)] public double roomScale;
        [ProtoMember(3)] public double winBuffLine;
        [ProtoMember(4)] public double loseBuffLine;
        [ProtoMember(5)] public double disabledWinBuffLine;
        [ProtoMember(6)] public double disabledLoseBuffLine;
    }

    /// <summary>What the red-packet robots aim at, from the game's gold pool against its profit range.</summary>
    public enum ERedpacketDeminingRobotExpect
    {
        EXPECT_HIGH_PROBABILITY_WIN = 0,
        EXPECT_MIDDLE_PROBABILITY_WIN = 1,
        EXPECT_HIGH_PROBABILITY_LOSE = 2,
    }
}

namespace Protocols.DiceKing
{
    /// <summary>What the DiceKing robots aim at, from the game's gold pool against its profit range.</summary>
    public enum EDiceKingRobotExpect
    {
        EXPECT_HIGH_PROBABILITY_WIN = 0,
        EXPECT_MIDDLE_PROBABILITY_WIN = 1,
        EXPECT_HIGH_PROBABILITY_LOSE = 2,
    }
}

namespace Protocols.HundredCattle
{
    /// <summary>What the HundredCattle robots aim at, from the game's gold pool against its profit range.</summary>
    public enum EHundredCattleRobotExpect
    {
        EXPECT_HIGH_PROBABILITY_WIN = 0,
        EXPECT_MIDDLE_PROBABILITY_WIN = 1,
        EXPECT_HIGH_PROBABILITY_LOSE = 2,
    }
}

namespace Protocols.DragonTigerFight
{
    /// <summary>What the DragonTigerFight robots aim at, from the game's gold pool against its profit range.</summary>
    public enum EDragonTigerFightRobotExpect
    {
        EXPECT_HIGH_PROBABILITY_WIN = 0,
        EXPECT_MIDDLE_PROBABILITY_WIN = 1,
        EXPECT_HIGH_PROBABILITY_LOSE = 2,
        /// <summary>The system (bank and robots) should win the most: below the profit range.</summary>
        WinMax = EXPECT_HIGH_PROBABILITY_WIN,
        /// <summary>The system should lose the most: above the profit range.</summary>
        FailMax = EXPECT_HIGH_PROBABILITY_LOSE,
    }
}
