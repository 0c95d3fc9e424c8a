/*
 * Holds a protobuf-serialized list of race rank entries and derives filtered player views from it:
 * real players, all players, non-kicked racers and round players. Each view property builds a new
 * list on every read, so repeated reads re-scan the entries. AddPlayer is the only method that
 * writes entries, and GetRank ranks among round players only.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;
using GameLib;

namespace Race
{
    /// <summary>
    /// 从Race interface传到InviteGrain的排行信息
    /// </summary>
    [ProtoContract]
    public class InviteRaceRank
    {
        /// <summary>
        /// Only this list is serialized; every other member is computed from it.
        /// </summary>
        [ProtoMember(1)]
        public List<stRaceRankItem> lstRanks = new List<stRaceRankItem>();

        /// <summary>
        /// 排名时只排真实玩家
        /// </summary>
        public List<ulong> allRealPlayers => lstRanks.Where(item => !item.bRobot).Select(item => item.playerId).ToList();

        public List<ulong> allPlayers => lstRanks.Select(item => item.playerId).ToList();

        /// <summary>
        /// 竞速玩家列表（包含真人和机器人）
        /// </summary>
        public List<ulong> allRacePlayers => lstRanks.Where(item => !item.bKickOut).Select(item => item.playerId).ToList();
        public List<stRaceRankItem> allRaceItems => lstRanks.Where(item => !item.bKickOut).ToList();
        public List<ulong> roundRacePlayers => lstRanks.Where(item => item.isRoundPlayer).Select(item => item.playerId).ToList();

        public int GetRank(UInt64 roleid)
        {
            var t = roundRaceItems;
            // OrderByDescending is a stable sort, so entries with equal scores keep their list
            // order.
            t = t.OrderByDescending(item => item.score).ToList();
            for (int i = 0; i < t.Count; ++i)
            {
                // The rank starts at 1. For example, with round scores 50, 80 and 30, the player
                // scoring 50 gets rank 2. A result of 0 means the player is not a round player.
                if (t[i].playerId == roleid) return i + 1;
            }
            return 0;
        }

        public List<stRaceRankItem> roundRaceItems => lstRanks.Where(item => item.isRoundPlayer).ToList();

        public void AddPlayer(ulong playerid, bool bRobot = false)
        {
            if (!bRobot)
            {
                // A real player replaces any existing entry with the same id. This resets that
                // entry's fields and moves it to the end of the list.
                lstRanks.RemoveAll(item => item.playerId == playerid);
                stRaceRankItem newItem = new stRaceRankItem();
                newItem.playerId = playerid;
                newItem.bRobot = bRobot;
                lstRanks.Add(newItem);
            }
            else
            {
                // A robot never overwrites an entry. It is skipped when any entry already has its
                // id.
                if (lstRanks.Contains(item => item.playerId == playerid))
                    return;
                stRaceRankItem newItem = new stRaceRankItem();
                newItem.playerId = playerid;
                newItem.bRobot = bRobot;
                lstRanks.Add(newItem);
            }
        }
    }
}
