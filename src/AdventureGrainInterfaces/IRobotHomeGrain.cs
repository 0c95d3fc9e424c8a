using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;

namespace AdventureGrainInterfaces
{
    /// <summary>The robot players: which player ids are robots, and which of them are lent out to a game.</summary>
    public interface IRobotHomeGrain : IGrainWithIntegerKey
    {
        Task<bool> IsHasRobots();
        Task AddRobots(List<ulong> lstRoleIds);
        Task ReturnRobots(List<ulong> lstRoleIds);
        Task ReturnRobot(ulong roleid);
        /// <summary>count free robots, now lent out; none when fewer are free.</summary>
        Task<List<ulong>> RandomRobot(int count);
        /// <summary>One free robot, now lent out; 0 when none is free.</summary>
        Task<UInt64> RandomOneRobot();
        Task<bool> Contains(UInt64 roleid);
        Task<bool> ContainAll(List<ulong> lstPlayerIds);
    }
}
