/*
 * Keeps a protobuf-serialized list of race rank entries and derives views from it: real players,
 * all players, players not kicked out, and round players. Each view builds a new list on every
 * read. Only lstRanks carries a ProtoMember, so the views are never serialized.
 */
using GameLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace Race
{
    [ProtoBuf.ProtoContract]
    public class GroupRaceRank
    {
        [ProtoBuf.ProtoMember(1)]
        public List<GameLib.stRaceRankItem> lstRanks = new List<stRaceRankItem>();

        public List<ulong> allRealPlayers
        {
            get
            {
                return lstRanks.Where(item => !item.bRobot).Select(item => item.playerId).ToList();
            }
        }
        public List<ulong> allPlayers
        {
            get
            {
                return lstRanks.Select(item => item.playerId).ToList();
            }
        }


        public List<ulong> allRacePlayers
        {
            get
            {
                return lstRanks.Where(item => !item.bKickOut).Select(item => item.playerId).ToList();
            }
        }

        public List<GameLib.stRaceRankItem> allRaceItems
        {
            get
            {
                return lstRanks.Where(item => !item.bKickOut).ToList();
            }
        }


        public List<ulong> roundRacePlayers
        {
            get
            {
                return lstRanks.Where(item => item.isRoundPlayer).Select(item => item.playerId).ToList();
            }
        }

        public List<GameLib.stRaceRankItem> roundRaceItems
        {
            get
            {
                return lstRanks.Where(item => item.isRoundPlayer).ToList();
            }
        }

        /// <summary>
        /// Returns the 1-based position among round players sorted by score, highest first, or 0 if
        /// the id is not a round player. The sort is stable, so with scores A=50, B=80, C=80 in
        /// list order, B is 1, C is 2 and A is 3.
        /// </summary>
        public int GetRank(ulong roleid)
        {
            var lst = roundRaceItems;
            lst = lst.OrderByDescending(item => item.score).ToList();
            for(int i = 0;i < lst.Count;i++)
            {
                if(lst[i].playerId == roleid)
                {
                    return i + 1;
                }
            }

            return 0;
        }

        public void AddPlayer(ulong playerid, bool bRobot=false)
        {
            // A robot that is already listed is left untouched and keeps its score.
            if (bRobot)
            {
                if(lstRanks.Contains(item => item.playerId == playerid))
                {
                    return;
                }
                lstRanks.Add(new stRaceRankItem() { playerId = playerid, bRobot = bRobot });
            }
            else
            {
                // A real player's existing entries are dropped and a new entry with default fields
                // is appended at the end.
                lstRanks.RemoveAll(item => item.playerId == playerid);
                lstRanks.Add(new stRaceRankItem() { playerId = playerid, bRobot = bRobot });
            }
        }
    }
}
