using System.Collections.Generic;
using Protocols;
using Protocols.gm;

namespace Event
{
    public class EventCreateRole
    {
        public ulong roleid;
    }

    public class EventRoleOnline
    {
        public ulong accountId;
        public string clientIp = "";
        public ulong roomUuid;
        public EGameType gameType;
    }

    public class EventRoleOffline
    {
        public ulong accountId;
        public ulong roomUuid;
        public EGameType gameType;
    }

    public class EventOneDayActiveRoles
    {
        public HashSet<ulong> setRoles = new HashSet<ulong>();
    }

    public class EventRoleAddGold
    {
        public ulong roleid;
        public double changeGold;
        public double currentGold;
        public bool bInvite;
    }

    public class EventRoleDelGold
    {
        public ulong roleid;
        public double changeGold;
        public double currentGold;
    }

    /// <summary>Gold of a currency event that pays the three-level rebate to the player's inviters.</summary>
    public class EventRoleGoldThreeRebate
    {
        public ulong roleid;
        public double money;
    }

    public class EventSystemBackWaterGold
    {
        public EBackWaterType type;
        public double gold;
    }

    public class EventGameStartSuccess
    {
        public EGameType gameType;
    }

    public class EventWinGoldMatchGame
    {
        public ulong playerId;
    }

    public class EventPlayGameRoles
    {
        public EGameType gameType;
        public EPlayeModle playeModle;
        public HashSet<ulong> setTotalRoles = new HashSet<ulong>();
    }

    public class EventRaceRoundSettle
    {
        public ERaceType raceType;
        public ulong raceUuid;
        public ulong roomUuid;
        public List<PlayerInfo> playerInfoLst = new List<PlayerInfo>();

        public class PlayerInfo
        {
            public ulong playerid;
            public bool bWin;
            public int score;
        }
    }
}
