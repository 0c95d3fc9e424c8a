/*
 * Keeps per-match buff state for a player in a dictionary keyed by match id. It creates a default
 * entry whenever a lookup or update meets an id it does not have.
 */
using Protocols.MJQueShen;
using ProtoBuf;
using System.Collections.Generic;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerQueShen
    {
        private PlayerGrainState self;
        [ProtoMember(1)]
        public Dictionary<uint,PlayerGameBuffInfo> playerBuffInfoDic = new Dictionary<uint, PlayerGameBuffInfo>();

        public PlayerQueShen(PlayerGrainState self)
        {
            this.self = self;
        }

        /// <summary>
        /// A miss stores a new default entry, so reading also grows the dictionary.
        /// </summary>
        public PlayerGameBuffInfo GetPlayerBuffInfo(uint matchId)
        {
            if (playerBuffInfoDic.ContainsKey(matchId))
                return playerBuffInfoDic[matchId];
            PlayerGameBuffInfo buffInfo = new PlayerGameBuffInfo();
            playerBuffInfoDic.Add(matchId, buffInfo);
            return buffInfo;
        }

        /// <summary>
        /// Clearing sets the total to 0 and ignores value; otherwise value is added. Adding 3 twice
        /// and then clearing gives 3, 6, 0. A new entry starts from the default, plus value unless
        /// clearing.
        /// </summary>
        public void UpdatePlayerAccumulatedValue(uint matchId, double value,bool isClear)
        {
            if (playerBuffInfoDic.ContainsKey(matchId))
            {
                if (isClear)
                    playerBuffInfoDic[matchId].accumulatedVale = 0;
                else playerBuffInfoDic[matchId].accumulatedVale += value;
            }
            else
            {
                PlayerGameBuffInfo buffInfo = new PlayerGameBuffInfo();
                if (!isClear) buffInfo.accumulatedVale += value;
                playerBuffInfoDic.Add(matchId, buffInfo);
            }
        }

        /// <summary>
        /// Overwrites the buff for an existing match, or creates an entry holding only this buff.
        /// </summary>
        public void UpdatePlayerBuffState(uint matchId, EPlayerGameBuff playerBuff)
        {
            if (playerBuffInfoDic.ContainsKey(matchId))
                playerBuffInfoDic[matchId].playerBuff = playerBuff;
            else
            {
                PlayerGameBuffInfo buffInfo = new PlayerGameBuffInfo();
                buffInfo.playerBuff = playerBuff;
                playerBuffInfoDic.Add(matchId, buffInfo);
            }
        }
    }
}
