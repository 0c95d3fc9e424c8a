/*
 * Keeps an in-memory list of player ids with their latest nicknames and finds the players whose
 * nickname contains a search string; nothing is stored elsewhere, so the list starts empty on each
 * activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;

namespace AdventureGrains
{
    public class NickNameRecordGrain : Grain, INickNameRecord
    {
        private readonly ILogger logger;
        
        
        List<stRecordItem> lstItems = new List<stRecordItem>();
        public NickNameRecordGrain(IGrainActivationContext grainActivationContext, ILoggerFactory loggerFactory)
        {
            this.logger = loggerFactory.CreateLogger<NickNameRecordGrain>();
        }

        Task INickNameRecord.RecordNickName(ulong playerId, string nickName)
        {
            // Each player has at most one record: a known player's nickname is overwritten, not
            // added again.
            var item = lstItems.Find(item1 => item1.playerId == playerId);
            if (item == null)
            {
                item = new stRecordItem();
                item.playerId = playerId;
                item.nickName = nickName;
                lstItems.Add(item);
                return Task.CompletedTask;
            }
            item.nickName = nickName;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Scans every record in turn, so results come in the order players were first recorded.
        /// </summary>
        Task<List<ulong>> INickNameRecord.GetPlayersByNickName(string nickName)
        {
            List<ulong> lstRoleIds = new List<ulong>();
            foreach(var item in lstItems)
            {
                // The match is an ordinal, case-sensitive substring test; an empty search string
                // matches every record.
                if (item.nickName.Contains(nickName))
                {
                    lstRoleIds.Add(item.playerId);
                }
            }

            return Task.FromResult(lstRoleIds);
        }

        public class stRecordItem
        {
            public ulong playerId = 0;
            public string nickName = "";
        }
    }
}
