/*
 * Maintains a directory of guild ids and names, mirrored between an in-memory list and Redis. On
 * activation it reads the Redis id set, then each id's name key, into lstGuilds. After that, reads
 * are answered from the list, and writes update both the list and Redis. RandomUuid draws ids
 * until one is not in the list, and AddGuild is what records an id.
 */
using AdventureGrainInterfaces;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;
using AdventureService;

namespace AdventureGrains
{
    public class GuildCenterGrain : Grain, IGuildCenter
    {
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;

        private class stGuildItem
        {
            public UInt64 guildUuid = 0;
            public string guildName = "";
        }


        /// <summary>
        /// In-memory copy of the Redis guild set; every query reads only this list.
        /// </summary>
        private List<stGuildItem> lstGuilds = new List<stGuildItem>();

        public GuildCenterGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory )
            
        {
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<GuildCenterGrain>();
        }



        public override async Task OnActivateAsync()
        { 
            await base.OnActivateAsync();

            // Names are loaded with one awaited call per id, so activation time grows with the
            // number of guilds.
            List<UInt64> values = await redisDb.SetMembersUInt64(RedisName.guilds);
            for(int i = 0; i<values.Count; ++i)
            { 
                string guildName = await redisDb.LoadString(RedisName.guild_id_name_ + values[i].ToString());
                stGuildItem guildItem = new stGuildItem();
                guildItem.guildUuid = values[i];
                guildItem.guildName = guildName;
                 lstGuilds.Add(guildItem);
            }
        }

        /// <summary>
        /// Writes the candidate to uuid either way, and returns true only when no listed guild
        /// holds it.
        /// </summary>
        private bool randomUuid(ref UInt64 uuid)
        {
            // Candidates come from RandomHelp.RandomInt with the bounds 100001 and 999999.
            UInt64 randomUuid = (UInt64)RandomHelp.RandomInt(100001, 999999);
            uuid = randomUuid;
            

            if (lstGuilds.Find(item=> item.guildUuid==randomUuid)==null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loops until an unused id is drawn. The id is not reserved: it stays free only until a
        /// guild is added with it.
        /// </summary>
        Task<UInt64> IGuildCenter.RandomUuid()
        {
            UInt64 uuid = 0;
            while(!randomUuid(ref uuid)) { } ;

            return Task.FromResult<UInt64>(uuid);
        }

        Task<bool> IGuildCenter.Contains(UInt64 guildUuid)
        {
            if (lstGuilds.Find(item => item.guildUuid == guildUuid) != null)
            {
                return Task.FromResult<bool>(true) ;
            }

            return Task.FromResult<bool>(false);
        }

        /// <summary>
        /// A uuid already in the list is ignored, leaving its stored name unchanged. Otherwise the
        /// guild goes into the list, the Redis set and its name key.
        /// </summary>
        Task IGuildCenter.AddGuild(UInt64 guildUuid, string guildName)
        {
            if(lstGuilds.FindAll(item=>item.guildUuid==guildUuid).Count!=0)
            {
                return Task.CompletedTask;
            }
            stGuildItem guildItem = new stGuildItem();
             guildItem.guildUuid = guildUuid;
             guildItem.guildName = guildName;
             lstGuilds.Add(guildItem);

            redisDb.SetAdd(RedisName.guilds, guildUuid);
            redisDb.SaveString(RedisName.guild_id_name_ + guildUuid.ToString(), guildName);

            return Task.CompletedTask;
        }

        Task IGuildCenter.RemoveGuild(UInt64 guildUuid)
        {
            // Clears the guild from the list, then from the Redis set and its name key.
            lstGuilds.RemoveAll(item => item.guildUuid == guildUuid);

            redisDb.SetRemove(RedisName.guilds, guildUuid);
            redisDb.KeyDelete(RedisName.guild_id_name_ + guildUuid.ToString());
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing for unknown ids, and rewrites Redis only when the name actually differs.
        /// </summary>
        Task IGuildCenter.ChangeGuildName(UInt64 guildUuid, string guildName)
        {
            if (lstGuilds.FindAll(item => item.guildUuid == guildUuid).Count==0)
            {
                return Task.CompletedTask;
            }

            foreach (var itera in lstGuilds)
            {
                if (itera.guildUuid != guildUuid)
                    continue;

                if (itera.guildName == guildName)
                    continue;

                itera.guildName = guildName;
                redisDb.SaveString(RedisName.guild_id_name_ + guildUuid.ToString(), guildName);
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// string.Contains is an ordinal, case-sensitive substring test, so an empty
        /// searchCondition returns every guild.
        /// </summary>
        Task<List<UInt64>> IGuildCenter.GetAllMatchGuilds(string searchCondition)
        {
           List<UInt64> guildUuids =  lstGuilds.FindAll(item => item.guildName.Contains(searchCondition)).Select(item => item.guildUuid).ToList();
           Task<List<UInt64>> task =  Task.FromResult<List<UInt64>>(guildUuids);
           return task;
        }

        Task<List<UInt64>> IGuildCenter.GetAllGuilds()
        {
           List<UInt64> guildUuids = lstGuilds.Select(item => item.guildUuid).ToList();
           Task<List<UInt64>> task =  Task.FromResult<List<UInt64>>(guildUuids);
          return task;
        }
    }
}
