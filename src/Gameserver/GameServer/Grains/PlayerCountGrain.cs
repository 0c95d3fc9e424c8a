/*
 * Counts players per play mode and game name in a two-level dictionary that the grain saves as
 * protobuf under a fixed Redis key after every increment. AddPlayerCount raises the raw count and
 * redraws a random offset for the pair, creating the inner dictionary or the entry on first use.
 * GetPlayerCount returns the shown figure: five times the raw count, plus the offset, plus
 * GmSetNum. An unseen pair returns 0. The state is loaded on activation and stays empty when the
 * key is absent.
 */
using AdventureGrainInterfaces;
using ProtoBuf;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using ServerLib;
using System;
using System.Collections.Generic;
using Redis;
using AdventureService;
using System.Threading.Tasks;
using Protocols;

namespace AdventureGrains
{
    [ProtoContract]
    public class PlayerCountGrainState
    {
        [ProtoMember(1)]
        public Dictionary<EPlayeModle, Dictionary<EGameName, ShowGameRoleCount>> gameRoleCounts = new Dictionary<Protocols.EPlayeModle, Dictionary<Protocols.EGameName, ShowGameRoleCount>>();

        public void AddPlayerCount(EGameName gameName, EPlayeModle playModle)
        {
            // A new offset is drawn on every add and replaces the old one, so the shown total
            // moves by 5 plus the change in offset rather than by exactly 5.
            var randowNum = Utility.RandomHelp.RandomInt(5);
            if (gameRoleCounts.ContainsKey(playModle))
            {
                if (gameRoleCounts[playModle].ContainsKey(gameName))
                {
                    ++gameRoleCounts[playModle][gameName].RoleCount;
                    gameRoleCounts[playModle][gameName].RandomNum = randowNum;
                }
                else
                {
                    // The first player for this game under an already-known mode starts the entry
                    // at count 1.
                    ShowGameRoleCount a = new ShowGameRoleCount();
                    a.gameType = gameName;
                    a.playModle = playModle;
                    a.RoleCount = 1;
                    a.RandomNum = randowNum;
                    gameRoleCounts[playModle].Add(gameName, a);
                }
            }
            else
            {
                // The first player for an unseen mode creates that mode's inner dictionary holding
                // just this entry.
                Dictionary<EGameName, ShowGameRoleCount> b = new Dictionary<EGameName, ShowGameRoleCount>();
                ShowGameRoleCount a = new ShowGameRoleCount();
                a.gameType = gameName;
                a.playModle = playModle;
                a.RoleCount = 1;
                a.RandomNum = randowNum;
                b.Add(gameName, a);
                gameRoleCounts.Add(playModle, b);
            }
        }

        public int GetPlayerCount(EGameName gameName, EPlayeModle playModle)
        {
            if (gameRoleCounts.ContainsKey(playModle))
            {
                if (gameRoleCounts[playModle].ContainsKey(gameName))
                {
                    // Returns the scaled SumRoleCount, not the raw RoleCount.
                    return gameRoleCounts[playModle][gameName].SumRoleCount;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }
        }
    }


    [ProtoContract]
    public class ShowGameRoleCount : ProtoBody
    {

        [ProtoMember(1)]
        public EGameName gameType = (EGameName)0;

        [ProtoMember(2)]
        public EPlayeModle playModle = (EPlayeModle)0;

        [ProtoMember(3)]
        public int RoleCount = 0;

        [ProtoMember(4)]
        public int RandomNum = 0;

        /// <summary>
        /// Added into SumRoleCount; no method here writes it, so it keeps the deserialized value or
        /// 0.
        /// </summary>
        [ProtoMember(5)]
        public int GmSetNum = 0;

        public int SumRoleCount
        {
            get
            {
                // Example: RoleCount 3, RandomNum 2 and GmSetNum 0 give 3 * 5 + 2 + 0 = 17.
                return RoleCount * 5 + RandomNum +GmSetNum;
            }
        }
    }




    public class PlayerCountGrain : Grain, IPlayerCountGrain
    {
        private readonly IRedisServiceClient redisDb;
        public readonly PlayerCountGrainState State;
        private ILogger logger;

        public PlayerCountGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<PlayerCountGrain>();
            this.State = new PlayerCountGrainState();
        }
        public async override Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            string dbkey = "player_count_record";
            var data = await redisDb.Loadbinary(dbkey);
            // With no stored blob the state stays empty, and every count reads 0.
            if (data == null) return;

            ProtoExtensions.SerializeFromBinary(State, data);
        }

        private void SaveDb()
        {
            string dbkey = "player_count_record";
            byte[] data;
            ProtoExtensions.SerializeToBinary(State, out data);
            redisDb.SaveBinary(dbkey, data);
        }

        /// <summary>
        /// Every add rewrites the whole state to Redis, and SaveDb does not await the write.
        /// </summary>
        public Task AddPlayerCount(EGameName gameName, EPlayeModle playeModle)
        {
            State.AddPlayerCount(gameName, playeModle);

            SaveDb();
            return Task.CompletedTask;
        }

        public Task<int> GetPlayerCount(EGameName gameName, EPlayeModle playModle)
        {
            return Task.FromResult(State.GetPlayerCount(gameName, playModle));
        }
    }
}
