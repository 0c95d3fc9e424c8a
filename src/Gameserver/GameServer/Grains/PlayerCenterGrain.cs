/*
 * Maps account keys to numeric role ids and keeps every role id in memory, mirrored in a Redis
 * list that OnActivateAsync reloads. FindOrCreatePlayer first looks up the account_ string key.
 * When that key is missing, it draws an unused six-digit id, appends it to the list and writes the
 * account mapping. It then starts the player grain's FirstInit and sends a create-role event
 * through the event sender at key 0, returning the player grain without waiting on any of these
 * calls. The grain also stores and reads inviter ids by union id, and serves counts, membership
 * checks and pages of the id list.
 */
using AdventureGrainInterfaces;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using ServerLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces.PlayerGrain;
using Redis;
using AdventureService;
using Utility;

namespace AdventureGrains
{
    public class PlayerCenterGrain : Grain, IPlayerCenter
    {
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;

        /// <summary>
        /// In-memory copy of the Redis role id list, filled on activation and extended only by
        /// AddPlayerId.
        /// </summary>
        List<ulong> lstAllPlayerIds = new List<ulong>();

        public PlayerCenterGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<PlayerCenterGrain>();
        }
        public async override Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            var values = await redisDb.ListMembersUInt64(RedisName.all_playerids);
            foreach (ulong uuid in values)
            {
                this.lstAllPlayerIds.Add(uuid);
            }
        }

        public Task<List<ulong>> GetAllRoleIds()
        {
            return Task.FromResult(lstAllPlayerIds.ToList());
        }

        public Task RecordInviteWeixinUnionid(string unionid, ulong inviteRoleId)
        {
            // GetInviteWeixinUnionid reads the same key, so the prefix must stay identical in both
            // methods.
            string key = "InviteweixinUnionid_" + unionid;
            redisDb.SaveString(key, inviteRoleId.ToString());
            return Task.CompletedTask;
        }

        public async Task<ulong> GetInviteWeixinUnionid(string unionid)
        {
            string key = "InviteweixinUnionid_" + unionid;
            string value = await redisDb.LoadString(key);
            return value.ToUint64();
        }

        /// <summary>
        /// Updates memory and the Redis list together so a reactivated grain sees the same ids; the
        /// Redis write is not awaited.
        /// </summary>
        void AddPlayerId(ulong playerId)
        {
            lstAllPlayerIds.Add(playerId);
            redisDb.ListAdd(RedisName.all_playerids, playerId);
        }
        public Task<bool> HasPlayerId(ulong playerId)
        {
            bool bRet = lstAllPlayerIds.Contains(playerId);
            return Task.FromResult(bRet);
        }
        public Task<List<ulong>> GetRangePlayers(PageRange pageRange)
        {
            var result = lstAllPlayerIds.SafeGetRange(pageRange);
            return Task.FromResult(result);
        }
        public Task<int> GetPlayerCount()
        {
            return Task.FromResult(lstAllPlayerIds.Count);
        }

        private async Task<ulong> GetAccountId(AccountKey key)
        {
            var dbkey = RedisName.account_ + key.ToString();

            var value = await redisDb.LoadString(dbkey);
            // A missing or empty value maps to 0, which callers read as "no account"; real role
            // ids are drawn from 100000 up, so they are never 0.
            if (value.IsNullOrEmpty()) return 0;

            var accountId = value.ToUint64();

            return accountId;
        }

        async Task<IPlayerGrain> IPlayerCenter.FindPlayer(AccountKey accKey)
        {
            ulong accountId = await GetAccountId(accKey);
            if (accountId != 0)
                return GrainFactory.GetGrain<IPlayerGrain>(accountId.ToString());

            return null;
        }
        /// <summary>
        /// These flags last for the activation: once a 1000-try or 10000-try round fails to find a
        /// free id, that round is skipped on later calls.
        /// </summary>
        private bool bFind1 = true;
        private bool bFind2 = true;
        async Task<IPlayerGrain> IPlayerCenter.FindOrCreatePlayer(AccountKey accKey, string nickName,
            string password)
        {
            ulong accountId = await GetAccountId(accKey);
            if (accountId != 0)
            {
                return GrainFactory.GetGrain<IPlayerGrain>(accountId.ToString());
            }

            // A 0 here means every random draw hit a taken id, so no player is created.
            accountId = RandomOneRoleId();
            if (accountId == 0)
            {
                return null;
            }

            AddPlayerId(accountId);

            //创建账号到角色id的映射关系
            var dbkey = RedisName.account_ + accKey.ToString();
            // The mapping save, FirstInit and the event send each reuse task1 and none is awaited,
            // so the caller gets the grain before they finish.
            var task1 = redisDb.SaveString(dbkey, accountId.ToString());

            var player = GrainFactory.GetGrain<IPlayerGrain>(accountId.ToString());
            task1 = player.FirstInit(accountId, accKey.platform, accKey.account, nickName, password);

            Event.EventCreateRole ev = new Event.EventCreateRole();
            ev.roleid = accountId;
            task1 = GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);

            return player;
        }

        ulong RandomOneRoleId()
        {
            // Builds a hash set once per call, so each of the up to 1000 + 10000 + 10000 = 21000
            // draws is a constant-time lookup.
            var hs = lstAllPlayerIds.ToHashSet();

            if (bFind1)
            {
                for (int i = 0; i < 1000; i++)
                {
                    ulong playerId = (ulong)RandomHelp.RandomInt(100000, 999999);
                    if (hs.Contains(playerId)) continue;

                    return playerId;
                }
                bFind1 = false;
            }
            if (bFind2)
            {
                for (int i = 0; i < 10000; i++)
                {
                    ulong playerId = (ulong)RandomHelp.RandomInt(100000, 999999);
                    if (hs.Contains(playerId)) continue;

                    return playerId;
                }
                bFind2 = false;
            }
            
            // This final round runs whenever both earlier rounds are off or failed, so even after
            // both flags drop, each call still gets 10000 tries.
            for (int i = 0; i < 10000; i++)
            {
                ulong playerId = (ulong)RandomHelp.RandomInt(100000, 999999);
                if (hs.Contains(playerId)) continue;

                return playerId;
            }
            return 0;
        }
    }
}
