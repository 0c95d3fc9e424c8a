/*
 * Keeps two collections in one protobuf-serialized state object: a list of role ids registered as
 * agents, and a map from role id to the agent level that role may be raised to. The state is
 * loaded from a single Redis binary key when the grain activates. Every call that changes it
 * rewrites the whole record under that key. Read calls answer from memory only.
 */
using AdventureGrainInterfaces;
using AdventureService;
using Orleans;
using Protocols;
using Protocols.gm;
using Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Orleans.Runtime;
using ProtoBuf;
using Microsoft.Extensions.Logging;

namespace AdventureGrains
{
    /// <summary>
    /// 代理中心grain
    /// </summary>
    public class AgentCenterGrain : Grain, IAgentCenter
    {
        /// <summary>
        /// Redis client used only for the single load in activation and for the full rewrites in
        /// SaveDb.
        /// </summary>
        private readonly IRedisServiceClient redisDb;
        /// <summary>
        /// In-memory copy of everything stored under RedisName.all_agents; it starts empty and is
        /// replaced on activation only if Redis returns data.
        /// </summary>
        private readonly GrainState State;
        ILogger logger;

        public AgentCenterGrain(IGrainActivationContext grainActivationContext, 
            IRedisServiceClient redisServiceClient,
            ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<AgentCenterGrain>();
            State = new GrainState();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            var dbkey = RedisName.all_agents;
            // A null result means nothing has been stored yet, so the state keeps its empty
            // collections.
            var data = await redisDb.Loadbinary(dbkey);
            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
        }

        /// <summary>
        /// Serializes the entire state and writes it under the same key read at activation, so a
        /// later activation sees these changes.
        /// </summary>
        private void SaveDb()
        {
            var dbkey = RedisName.all_agents;
            State.SerializeToBinary(out var data);
            redisDb.SaveBinary(dbkey, data);
        }

        /// <summary>
        /// Upsert: a role already in the map has its level overwritten, and a new role is added;
        /// the state is saved in both cases.
        /// </summary>
        Task IAgentCenter.AddCanUpLevelAgent(ulong roleid, EAgentLevel agentLevel)
        {
            if (State.mapCanUpLevelAgents.ContainsKey(roleid))
            {
                State.mapCanUpLevelAgents[roleid] = agentLevel;
                SaveDb();
                return Task.CompletedTask;
            }
            State.mapCanUpLevelAgents.Add(roleid, agentLevel);
            SaveDb();
            return Task.CompletedTask;
        }

        Task IAgentCenter.RemoveCanUpLevelAgent(ulong roleid)
        {
            // Removing a role that is not in the map changes nothing but still triggers a save.
            State.mapCanUpLevelAgents.Remove(roleid);
            SaveDb();
            return Task.CompletedTask;
        }

        Task<bool> IAgentCenter.ContainsLevelUpAgent(ulong roleid)
        {
            var a = State.mapCanUpLevelAgents.ContainsKey(roleid);
            return Task.FromResult(a);
        }

        Task<EAgentLevel> IAgentCenter.GetUpAgentLevel(ulong roleid)
        {
            // Roles not in the map yield EAL_JuniorAgents, so this result alone cannot tell an
            // absent role from a junior one; ContainsLevelUpAgent makes that distinction.
            var a = EAgentLevel.EAL_JuniorAgents;
            if (State.mapCanUpLevelAgents.ContainsKey(roleid))
            {
                a = State.mapCanUpLevelAgents[roleid];
            }
            return Task.FromResult(a);
        }

        Task<List<ulong>> IAgentCenter.GetUpAgentRoleIds()
        {
            return Task.FromResult(State.mapCanUpLevelAgents.Keys.ToList());
        }

        Task<List<ulong>> IAgentCenter.GetAgentListAsync()
        {
            return Task.FromResult(State.allAgents);
        }

        Task IAgentCenter.AddAgent(ulong roleid)
        {
            // Duplicate ids are ignored, but the state is saved regardless.
            if (State.allAgents.Contains(roleid) == false)
            {
                State.allAgents.Add(roleid);
            }
            SaveDb();
            return Task.CompletedTask;
        }

        Task IAgentCenter.OnAddAgentInvitePerforMance(ulong roleid)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The ProtoMember numbers fix the binary layout kept in Redis, so renumbering them would
        /// stop existing saved data from loading into the right fields.
        /// </summary>
        [ProtoContract]
        class GrainState
        {
            [ProtoMember(1)]
            public Dictionary<ulong, EAgentLevel> mapCanUpLevelAgents = new Dictionary<ulong, EAgentLevel>();
            [ProtoMember(2)]
            public List<ulong> allAgents = new List<ulong>();
        }
    }
}
