using System;
using ProtoBuf;

namespace Protocols.GameBox.Race
{
    /// <summary>How the players of a race are put out: by losing a round, or by their score over the rounds.</summary>
    public enum EOutType
    {
        eNull = 0,
        eGuessNumber = 1,
        eFrequency = 2,
    }

    /// <summary>A race as the race lists show it.</summary>
    [ProtoContract]
    public class stRaceItem
    {
        [ProtoMember(1)] public ERaceType raceType;
        [ProtoMember(2)] public uint raceId;
        [ProtoMember(3)] public ulong raceUuid;
        [ProtoMember(4)] public int playerCount;
        [ProtoMember(5)] public DateTime time;
        [ProtoMember(6)] public int remainSecond;
        [ProtoMember(7)] public string founderName = "";
        [ProtoMember(8)] public bool bOpen;
        [ProtoMember(9)] public bool bRemind;
    }

    /// <summary>A robot and the time it signs up for a race.</summary>
    [ProtoContract]
    public class stRobotItem
    {
        [ProtoMember(1)] public ulong playerid;
        [ProtoMember(2)] public DateTime dateTime;
    }

    /// <summary>Tells a player that the race it signed up for has begun.</summary>
    [ProtoContract]
    public class GroupRaceBeginNtf : ProtoBody
    {
    }
}

namespace Protocols.gm
{
    /// <summary>An invite race that starts by itself each day (or every other day) at its hour and minute.</summary>
    [ProtoContract]
    public class AutoStartRaceItem
    {
        [ProtoMember(1)] public string uuid = "";
        [ProtoMember(2)] public uint raceId;
        [ProtoMember(3)] public int openHour;
        [ProtoMember(4)] public int openMinute;
        [ProtoMember(5)] public int robotMinCount;
        [ProtoMember(6)] public int robotMaxCount;
        [ProtoMember(7)] public int robotDifficulty;
        [ProtoMember(8)] public bool bInterval;
        [ProtoMember(9)] public DateTime lastDateTime;
    }

    /// <summary>An invite race not started yet, as the back office lists it.</summary>
    [ProtoContract]
    public class stRaceRecordItem
    {
        [ProtoMember(1)] public ulong raceUuid;
        [ProtoMember(2)] public uint raceId;
        [ProtoMember(3)] public string raceName = "";
        [ProtoMember(4)] public EGameType gameType;
        [ProtoMember(5)] public DateTime openTime;
        [ProtoMember(6)] public int playerCount;
        [ProtoMember(7)] public int robotCount;
    }
}
