/*
 * Maintains the game leaderboards held in Redis sorted sets and runs the weekly season settlement.
 * Per-game race boards are keyed by a prefix plus the game type's key, and general boards by
 * ERankid. Wins raise or lower a player's score, and reads page through the sets, turning the
 * store's 0-based positions into 1-based ranks. The season number is the only grain state; it is
 * loaded from Redis on activation and saved on each change. When the clock callback falls on day
 * 7, the season counter advances and each online game board is settled: every ranked player gets
 * an item award and messages, and their score is cut to a fraction that carries into the new
 * season.
 */
using System;
using System.Threading.Tasks;
using Orleans;
using Microsoft.Extensions.Logging;
using Orleans.Concurrency;
using AdventureGrainInterfaces;
using GameLib;
using Protocols;
using Protocols.GameBox;
using static GameLib.GameHelp;
using System.Linq;
using static ServerLib.OtherExtension;
using System.Collections.Generic;
using ProtoBuf;
using static AdventureGrainInterfaces.GrainHelp;
using static Protocols.GameBox.EGameSubType;
using StaticData;
using Utility;
using Redis;
using static Redis.RedisName;
using AdventureGrainInterfaces.PlayerGrain;
using Orleans.Timers;
using AdventureService;
using Orleans.Runtime;

namespace AdventureGrains
{
    public class RankGrain : Grain, AdventureGrainInterfaces.IRank
    {
        private readonly GrainState State;
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;
        /// <summary>
        /// Game types whose boards are settled at season end; it is filled during activation, so it
        /// is empty until OnActivateAsync runs.
        /// </summary>
        public List<EGameType> onlineGameTypeLst = new List<EGameType>();

        public RankGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            logger = loggerFactory.CreateLogger<RankGrain>();
            State = new GrainState();
        }


        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();


            // The season number is stored as one protobuf blob under this key; when no blob exists
            // yet, the counter starts at 5 and is written back at once.
            string dbkey = current_race_season;
            var data = await redisDb.Loadbinary(dbkey);
            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
            else
            {
                State.currentRaceSeason = 5;
                SaveDb();
            }

            onlineGameTypeLst = new List<EGameType>() 
                                {   EGameType.ENumberRun,
                                    EGameType.EGoldPig,
                                    EGameType.EZhuangJiRen,
                                    EGameType.ECatPlay,
                                    EGameType.ECarRace,
                                    EGameType.ESportsCar,
                                    EGameType.ANgularity, 
                                    EGameType.ECooperationGame,};
        }

        private void SaveDb()
        {
            string indbkey = current_race_season;
            State.SerializeToBinary(out var bytes);
            redisDb.SaveBinary(indbkey, bytes);
        }

        #region interface
        /// <summary>
        /// Settlement starts only when DayOfWeekNum reports 7; RefreshRankRace is started without
        /// being awaited, so this returns before settlement finishes.
        /// </summary>
        Task IRank.OnClockCallback()
        {
            var dayOfWeek = System.DateTime.Now.DayOfWeekNum();
            if (dayOfWeek == 7)
            {
                RefreshRankRace();
            }

            return Task.CompletedTask;
        }
        /// <summary>
        /// Maps a general board id to its Redis key constant; any id that is not matched falls back
        /// to the literal key default_rank.
        /// </summary>
        private string dbKey(ERankid rankid)
        {
            if (ERankid.ECurrencyGold == rankid)
            {
                return gold_rank;
            }
            else if (ERankid.ECalculation == rankid)
            {
                return calculation_rank;
            }
            else if (ERankid.EEthereumTUSD == rankid)
            {
                return ethereum_tusd_rank;
            }
            else if (ERankid.ECurrencyGold == rankid)
            {
                return currency_rank;
            }
            return "default_rank";
        }

        /// <summary>
        /// Only ERank boards get the rank_race_ prefix; for any other rank type the key is the bare
        /// gameType.GetKey() value.
        /// </summary>
        private string dbKey(EGameType gameType, EGameRankType rankType)
        {
            var dbkey1 = "";
            var dbkey2 = "";
            if (rankType == EGameRankType.ERank)
            {
                dbkey1 = rank_race_;
            }
            dbkey2 = gameType.GetKey();
            return dbkey1 + dbkey2;
        }

        private void RecordNewSeason()
        {
            // The counter is incremented and saved before any board is processed, so it advances
            // even if every game type then fails.
            State.currentRaceSeason += 1;
            SaveDb();
        }

        public async void RefreshRankRace()
        {
            RecordNewSeason();

            // 游戏赛季结算
            var tempGameTypes = onlineGameTypeLst.ToList();
            // The cooperation game stays in onlineGameTypeLst but is removed from this copy, so
            // its board is never settled or reset.
            tempGameTypes.Remove(EGameType.ECooperationGame); //合作游戏去掉

            foreach (var gameType in tempGameTypes)
            {
                List<sRankInfo> lstRanks;
                try
                {
                    // Requests ranks 1 through 1000000, so the list carries 1-based ranks; if the
                    // read throws, that game type is logged and skipped while the others still
                    // settle.
                    lstRanks = await GetRankListAsync(gameType, EGameRankType.ERank, 1, 1000000);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, $"[RankGrain][RefreshRankRace],gameType={gameType}");
                    continue;
                }

                foreach (var item in lstRanks)
                {
                    try
                    {
                    IPlayerAttributeGrain playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(item.roleid.ToString());
                    IPlayerMsgGrain playerMsg = GrainFactory.GetGrain<IPlayerMsgGrain>(item.roleid.ToString());
                    // Rank position of the score before it is cut, used in the message text.
                    var rankPos = GameHelp.GetRankPos((int)item.score);

                    //sdt_rank_award_config
                    uint itemType = StaticDataMgr.GetInstance().rankAward.GetRewardItem(item.rank);
                    var itemNum = StaticDataMgr.GetInstance().rankAward.GetRewardNum(item.rank);
                    var itemConfig = StaticDataMgr.GetInstance().itemConfig.GetConfig(itemType);
                    // Without an item config the player gets no award, no message and no score
                    // cut, so their full score carries into the next season.
                    if (itemConfig == null)
                    {
                        logger.LogWarning($"[RankGrain][RefreshRankRace],道具配置找不到,item.rank={item.rank},itemType={itemType},itemNum={itemNum}");
                        //sdt_item_config
                        continue;
                    }

                    var itemName = itemConfig.f_name;

                    // The carried-over score is truncated by the int cast: ECatPlay keeps 80
                    // percent and the others keep 65, so a score of 1000 becomes 800 or 650.
                    var remainScore = 0;
                    if (gameType == EGameType.ECatPlay)
                    {
                        remainScore = (int)(item.score * 0.8);
                    }
                    else
                    {
                        remainScore = (int)(item.score * 0.65);
                    }

                    await playerAttribute.AddItem(itemType, itemNum);

                    // Called before ChangeMaxScore, so the notice reads the player's pre-cut score
                    // from the board; the call is not awaited.
                    HandSendRankAwardNoticeNtf(gameType, item.roleid, item.rank);

                    var ramainRankPos = GameHelp.GetRankPos(remainScore);
                    var msg = GrainHelp.GetNewMsg(EMsgType.EMsgGameXSRank, false, gameType.GetGameTypeStr(), rankPos.GetString(), itemName + "x" + itemNum, ramainRankPos.GetString());
                    // When no message is built, the item has already been granted, but both the
                    // personal message and the score cut are skipped for this player.
                    if (msg == null)
                    {
                        continue;
                    }
                    await playerMsg.AddPersonalMsg(msg);

                    // Overwrites the board score last; an exception anywhere in this block is
                    // logged with the player and rank, and the loop moves on to the next player.
                    await ChangeMaxScore(gameType, item.roleid, remainScore);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, $"[RankGrain][RefreshRankRace],gameType={gameType},roleid={item.roleid},rank={item.rank}");
                    }
                }
            }
        }



        /// <summary>
        /// Announces a season award to everyone through the message center grain with key 0, but
        /// only for ranks up to RankAwardNoticeNum; rank is the 1-based value from settlement. A
        /// player with no score on the board is skipped.
        /// </summary>
        public async void HandSendRankAwardNoticeNtf(EGameType gameType, ulong roleid, long rank)
        {
            var rankType = EGameRankType.ERank;


            //排名通知
            if (rank <= StaticDataMgr.GetInstance().xmlData.rankMgrConfig.RankAwardNoticeNum)
            {
                var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());

                var score = await redisDb.SortedSetScoreAsync(dbKey(gameType, rankType), roleid);
                if (score == null)
                {
                    return;
                }

                var nickName = await playerAttribute.GetNickName();
                var gameTypeStr = gameType.GetGameTypeStr();
                var rankStr = rank.ToString();
                var rankPos = GameHelp.GetRankPos((int)score);
                var awardNum = StaticDataMgr.GetInstance().rankAward.GetRewardNum(rank);
                var awardName = StaticDataMgr.GetInstance().itemConfig.GetConfig(StaticDataMgr.GetInstance().rankAward.GetRewardItem(rank)).f_name; ;
                var awardStr = awardName + "x" + awardNum;

                GrainFactory.GetGrain<IMsgCenter>(0).SendNotice(ENoticeType.ESeasonWinAward, nickName, gameTypeStr, rankStr, awardStr);
            }
        }


        /// <summary>
        /// Only EOnline game types are counted. Ranks are 0-based positions read before and after
        /// the increment. A notice goes out when the new position is below RankRangeNoticeNum and
        /// the player either was not on the board before or moved strictly up. With a threshold of
        /// 10, moving from position 7 to 3 announces rank 4, while staying at 3 announces nothing.
        /// </summary>
        async Task IRank.AddWinTimes(EGameType gameType, ulong roleid, double score)
        {
            var netType = gameType.GetGameNetType();
            if (netType != EGameNetType.EOnline)
            {
                return;
            }

            string dbkey = dbKey(gameType, EGameRankType.ERank);
            var oldRank = await redisDb.SortedSetRankAsync(dbkey, roleid);
            await redisDb.SortedSetIncrementAsync(dbkey, roleid, score);
            var rank = await redisDb.SortedSetRankAsync(dbkey, roleid);
            if (rank == null || rank >= StaticDataMgr.GetInstance().xmlData.rankMgrConfig.RankRangeNoticeNum)
            {
                return;
            }
            if (oldRank != null && !(rank < oldRank))
            {
                return;
            }

            //排行榜排名通知
            var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
            var nickName = await playerAttribute.GetNickName();
            var gameTypeStr = gameType.GetGameTypeStr();
            var newRank = rank.Value + 1;
            var rankStr = newRank.ToString();
            // The award shown is the one that rank would earn at settlement, looked up with the
            // 1-based rank.
            var awardNum = StaticDataMgr.GetInstance().rankAward.GetRewardNum(newRank);
            var awardName = StaticDataMgr.GetInstance().itemConfig.GetConfig(StaticDataMgr.GetInstance().rankAward.GetRewardItem(newRank)).f_name;
            var awardStr = awardName + "x" + awardNum;
            GrainFactory.GetGrain<IMsgCenter>(0).SendNotice(ENoticeType.EWinTimesRank, nickName, gameTypeStr, rankStr, awardStr);
        }

        /// <summary>
        /// Nothing is subtracted when the player has no score or a score of zero or less; otherwise
        /// the full amount is taken off.
        /// </summary>
        async Task IRank.DelWinTimes(EGameType gameType, ulong roleid, double score)
        {
            string dbkey = dbKey(gameType, EGameRankType.ERank);
            var oldScore = await redisDb.SortedSetScoreAsync(dbkey, roleid);
            if (oldScore == null || oldScore <= 0)
            {
                return;
            }
            await redisDb.SortedSetDecrementAsync(dbkey, roleid, score);
        }

        Task IRank.ChangeMaxScore(EGameType gameType, ulong roleid, double score)
        {

            return ChangeMaxScore(gameType, roleid, score);
        }

        /// <summary>
        /// Sets the ERank board score outright instead of adding to it; settlement uses this to
        /// write the carried-over score.
        /// </summary>
        private async Task ChangeMaxScore(EGameType gameType, ulong roleid, double score)
        {
            var oldRank = await redisDb.SortedSetRankAsync(dbKey(gameType, EGameRankType.ERank), roleid);

            await redisDb.SortedSetAdd(dbKey(gameType, EGameRankType.ERank), roleid, score);
        }

        /// <summary>
        /// AddScore adds to the existing score, while ChangeScore below replaces it; both work on
        /// the board chosen by dbKey(rankid).
        /// </summary>
        async Task IRank.AddScore(ERankid rankid, ulong roleid, double score)
        {
            await redisDb.SortedSetIncrementAsync(dbKey(rankid), roleid, score);
        }

        async Task IRank.ChangeScore(ERankid rankid, ulong roleid, double score)
        {
            await redisDb.SortedSetAdd(dbKey(rankid), roleid, score);
        }

        /// <summary>
        /// 获取玩家排名信息
        /// </summary>
        /// <param name="rankType">排行榜类型</param>
        /// <param name="roleid">玩家id</param>
        /// <returns></returns>
        async Task<AdventureGrainInterfaces.sRankInfo> IRank.GetRankInfoByRoleIdAsync(EGameType gameType, EGameRankType rankType, ulong roleid)
        {
            // Returns null when the player has no score or no rank on the board; otherwise the
            // 0-based rank is shifted to 1-based.
            var score = await redisDb.SortedSetScoreAsync(dbKey(gameType, rankType), roleid);
            if (score == null)
            {
                return null;
            }

            var rank = await redisDb.SortedSetRankAsync(dbKey(gameType, rankType), roleid);
            if (rank == null)
                return null;

            var info = new AdventureGrainInterfaces.sRankInfo();
            info.roleid = roleid;
            info.score = score.Value;
            info.rank = (int)rank.Value + 1;
            return info;
        }

        async Task<RankPosInfo> IRank.GetRaceRankPosInfoAsync(EGameType gameType, ulong roleid)
        {
            RankPosInfo result = new RankPosInfo();
            var score = await redisDb.SortedSetScoreAsync(dbKey(gameType, EGameRankType.ERank), roleid);
            if (score == null || score <= 0)
            {
                return result;
            }

            var playerGrain = GrainFactory.GetGrain<IPlayerRankRaceGrain>(roleid.ToString());
            // The position is worked out by the player's own IPlayerRankRaceGrain from the score
            // truncated to int; a missing, zero or negative score returns an empty RankPosInfo
            // before this call.
            result = await playerGrain.GetRankPos((int)score.Value, gameType);
            return result;
        }

        async Task<List<ulong>> IRank.GetRaceRankRolesByRankRange(EGameType gameType, ulong selfPlayerId)
        {
            string dbkey = dbKey(gameType, EGameRankType.ERank);
            // The defaults -15 and -1 apply when the player is not on the board; in a Redis rank
            // range they select the final 15 entries.
            long min_RankRange = -15 ;
            long max_RankRange = -1 ;
            var selfRank = await redisDb.SortedSetRankAsync(dbkey, selfPlayerId);
            //将自己的排名放在第10位
            if (selfRank != null)
            {
                // The window runs from ten places before the player to five after, both ends
                // inclusive, with the lower end clamped at 0. Position 20 gives 10..25 with the
                // player at index 10, and position 3 gives 0..8.
                min_RankRange = selfRank.Value - 10;
                if (min_RankRange < 0)
                {
                    min_RankRange = 0;
                }
                max_RankRange = selfRank.Value + 5;
            }

            //取前15名
            var lstResults = await redisDb.SortedSetRangeByRankAsync(dbKey(gameType, EGameRankType.ERank), min_RankRange, max_RankRange, false);
            return lstResults.Select(item => item).ToList();

        }

        async Task<List<sRankInfo>> IRank.GetRankListAsync(EGameType gameType, EGameRankType rankType, int start, int stop)
        {
            return await GetRankListAsync(gameType, rankType, start, stop);
        }

        async private Task<List<sRankInfo>> GetRankListAsync(EGameType gameType, EGameRankType rankType, int start, int stop)
        {
            // start and stop are 1-based ranks, moved to 0-based store positions by subtracting
            // one; result ranks count up from pageRange.Start, so start 1 and stop 10 read
            // positions 0..9, labelled 1..10.
            var pageRange = new PageRange(start, stop);
            var resultLst = new List<sRankInfo>();
            var dataArray = await redisDb.SortedSetRangeByRankWithScoresAsync(dbKey(gameType, rankType), pageRange.Start - 1, pageRange.End - 1);
            int index = pageRange.Start;
            foreach (var item in dataArray)
            {
                var rankInfo = new sRankInfo() { roleid = item.roleId, score = item.score, rank = index++ };
                resultLst.Add(rankInfo);
            }
            return resultLst;
        }

        async Task<List<sRankInfo>> IRank.GetRankLstAsync(ERankid rankid, int start, int stop)
        {
            var pageRange = new PageRange(start, stop);
            var lstResults = new List<sRankInfo>();
            // Same paging as GetRankListAsync, applied to the board chosen by ERankid.
            var dataArray = await redisDb.SortedSetRangeByRankWithScoresAsync(dbKey(rankid), pageRange.Start - 1, pageRange.End - 1);
            int index = pageRange.Start;
            foreach (var item in dataArray)
            {
                var rankInfo = new sRankInfo() { roleid = item.roleId, score = item.score, rank = index++ };
                lstResults.Add(rankInfo);
            }
            return lstResults;
        }

        async Task<int> IRank.GetRankLstLengthAsync(ERankid rankid)
        {
            var length = await redisDb.SortedSetLengthAsync(dbKey(rankid));
            return (int)length;
        }

        #region 获取赛季
        Task<int> IRank.CurrentRaceSeason()
        {
            return Task.FromResult(State.currentRaceSeason);
        }

        #endregion

        #endregion interface

        /// <summary>
        /// Protobuf-serialized under the current_race_season key; ProtoMember 1 must keep its
        /// number for saved data to load.
        /// </summary>
        [ProtoContract]
        private class GrainState
        {
            [ProtoMember(1)]
            public int currentRaceSeason = 0;   //当前赛季
        }
    }

}
