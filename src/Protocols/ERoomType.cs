namespace Protocols
{
    /// <summary>What a room is made for: a match (1) or a race round (2); each game names the two its own way.</summary>
    public enum ERoomType
    {
        None = 0,
        RoomTypeLinkOnlineMatch = 1,
        RoomTypeLinkOnlineRace = 2,
        Type_Rank = RoomTypeLinkOnlineMatch,
        Type_Race = RoomTypeLinkOnlineRace,
        RankMatchPk = RoomTypeLinkOnlineMatch,
        ActivityMatchPk = RoomTypeLinkOnlineRace,
        MatchPvp = RoomTypeLinkOnlineMatch,
        ERoomTypeRace = RoomTypeLinkOnlineRace,
        Rank = 3,
        GoldMatch = MatchPvp,
        Race = ERoomTypeRace,
        RankMatch = Rank,
        MatchRoom = RoomTypeLinkOnlineMatch,
        RaceRoom = RoomTypeLinkOnlineRace,
        /// <summary>A DragonTigerFight room, played for TUSD.</summary>
        USD = 1,
        DiceKingRoom = 21,
        HundredCattle = 23,
        redpacketDemining = 24,
        /// <summary>The mahjong rooms: by room card, a race round, or a gold match.</summary>
        Ert_0_None = None,
        Ert_1_RoomCard = 1,
        Ert_2_Race = Race,
        Ert_3_GoldMatch = Rank,
        RoomCard = Ert_1_RoomCard,
        Speed = Ert_3_GoldMatch,
    }
}
