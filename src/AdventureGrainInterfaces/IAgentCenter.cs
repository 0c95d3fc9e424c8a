using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Protocols.gm;

namespace AdventureGrainInterfaces
{
    /// <summary>All agents, and the agents that may go up a level with the level they may reach.</summary>
    public interface IAgentCenter : IGrainWithIntegerKey
    {
        Task AddCanUpLevelAgent(ulong roleid, EAgentLevel agentLevel);
        Task RemoveCanUpLevelAgent(ulong roleid);
        Task<bool> ContainsLevelUpAgent(ulong roleid);
        Task<EAgentLevel> GetUpAgentLevel(ulong roleid);
        Task<List<ulong>> GetUpAgentRoleIds();
        Task<List<ulong>> GetAgentListAsync();
        Task AddAgent(ulong roleid);
        Task OnAddAgentInvitePerforMance(ulong roleid);
    }
}
