namespace Protocols
{
    /// <summary>What a room is made for: a match or a race round, by game.</summary>
    public enum ERoomType
    {
        None = 0,
        RoomTypeLinkOnlineMatch = 1,
        RoomTypeLinkOnlineRace = 2,
    }
}
