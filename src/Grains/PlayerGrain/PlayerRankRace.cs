/*
 * Records ranked-race statistics per game type: win streak, wins, total games, a first-play flag,
 * and a ranked win count with a saved earlier value. Every public method first calls CheckAdd,
 * which creates an entry for a game type that has none. The lookup after it therefore finds an
 * entry, and even reading a statistic can add a record to the stored list.
 */
using GameLib;
using Orleans;
using ProtoBuf;
using System.Collections.Generic;

namespace AdventureGrains.PlayerGrain
{
    /// <summary>
    /// One statistics record for a single game type.
    /// </summary>
    [ProtoContract]
    public class stRankRaceItem
    {
        [ProtoMember(1)] public Protocols.EGameType gameType = Protocols.EGameType.POKER_XUELIU;

        [ProtoMember(2)] public int consecutiveWinCount = 0; //连胜场数

        [ProtoMember(3)] public bool bFirstPlay = false;

        //首胜机会
        [ProtoMember(4)] public int upRaceWinCount = 0; //排位赛胜利场数

        [ProtoMember(5)] public int upRaceWinOldCount = 0; //排位赛胜利场数(旧)
        [ProtoMember(6)] public int winCount = 0; //已胜 

        [ProtoMember(7)] public int playTotalCount = 0; //总局数
    }

    [ProtoContract]
    public class PlayerRankRace
    {
        private PlayerGrainState self;

        [ProtoMember(1)] public List<stRankRaceItem> lstRaceItems = new List<stRankRaceItem>();

        public PlayerRankRace(PlayerGrainState self)
        {
            this.self = self;
        }

        /// <summary>
        /// A win raises the streak and the wins, a loss resets the streak, and every call raises
        /// the total. For example, win, win, loss leaves streak 0, wins 2, total 3.
        /// </summary>
        public void RecordWinCount(Protocols.EGameType gameType, bool bWin)
        {
            CheckAdd(gameType);

            stRankRaceItem stFind = lstRaceItems.Find(item => item.gameType == gameType);
            if (stFind == null)
            {
                return;
            }

            if (bWin)
            {
                stFind.consecutiveWinCount++;
                stFind.winCount++;
            }
            else
            {
                stFind.consecutiveWinCount = 0;
            }

            stFind.playTotalCount++;
        }

        public int GetConsecutiveWinCount(Protocols.EGameType gameType)
        {
            CheckAdd(gameType);

            stRankRaceItem stFind = lstRaceItems.Find(item => item.gameType == gameType);
            if (stFind == null)
            {
                return 0;
            }

            return stFind.consecutiveWinCount;
        }

        /// <summary>
        /// Wins divided by total games, or 0 before any game; 2 wins in 3 games give about 0.667.
        /// </summary>
        public double GetWinRatio(Protocols.EGameType gameType)
        {
            CheckAdd(gameType);

            stRankRaceItem stFind = lstRaceItems.Find(item => item.gameType == gameType);
            if (stFind == null)
            {
                return 0;
            }

            double ratio = 0;
            if (stFind.playTotalCount != 0)
            {
                ratio = (double) stFind.winCount / (double) stFind.playTotalCount;
            }

            return ratio;
        }

        /// <summary>
        /// Returns the flag's previous value and then sets it. The first call for a game type
        /// returns false and every later call returns true.
        /// </summary>
        public bool GetFirstPlay(Protocols.EGameType gameType)
        {
            CheckAdd(gameType);

            stRankRaceItem stFind = lstRaceItems.Find(item => item.gameType == gameType);
            if (stFind == null)
            {
                return false;
            }

            bool ret = stFind.bFirstPlay;

            stFind.bFirstPlay = true;

            return ret;
        }

        public int GetUpRaceWinCount(Protocols.EGameType gameType)
        {
            CheckAdd(gameType);

            stRankRaceItem stFind = lstRaceItems.Find(item => item.gameType == gameType);
            if (stFind == null)
            {
                return 0;
            }

            return stFind.upRaceWinCount;
        }

        /// <summary>
        /// Sets the current and saved counts together; UseRecoverCard later restores the saved one.
        /// </summary>
        public void SetUpRaceWinCount(Protocols.EGameType gameType, int count, int oldCount)
        {
            CheckAdd(gameType);

            stRankRaceItem stFind = lstRaceItems.Find(item => item.gameType == gameType);
            if (stFind == null)
            {
                return;
            }

            stFind.upRaceWinCount = count;
            stFind.upRaceWinOldCount = oldCount;
        }

        /// <summary>
        /// Copies the saved count back and zeroes the saved one. For example, saved 5 and current 1
        /// become current 5 and saved 0, and a second call then sets current to 0.
        /// </summary>
        public void UseRecoverCard(Protocols.EGameType gameType)
        {
            CheckAdd(gameType);

            stRankRaceItem stFind = lstRaceItems.Find(item => item.gameType == gameType);
            if (stFind == null)
            {
                return;
            }

            stFind.upRaceWinCount = stFind.upRaceWinOldCount;
            stFind.upRaceWinOldCount = 0;
        }

        /// <summary>
        /// Adds a record with zeroed counters and the given type when none exists; otherwise does
        /// nothing.
        /// </summary>
        private void CheckAdd(Protocols.EGameType gameType)
        {
            stRankRaceItem stFind = lstRaceItems.Find(item => item.gameType == gameType);
            if (stFind == null)
            {
                stFind = new stRankRaceItem();
                stFind.gameType = gameType;
                lstRaceItems.Add(stFind);
            }
        }
    }
}
