/*
 * Keeps the pool of robot player ids and lends them out. Each robot is a stRobotItem whose isUsed
 * flag marks it as lent: RandomRobot and RandomOneRobot set the flag, the two return methods clear
 * it, and AddRobots registers new ids as free. The whole list is stored in Redis under one key,
 * loaded on activation, and rewritten after each call that changes it.
 */
using System;
using System.Threading.Tasks;
using Orleans;
using Orleans.Runtime;
using Orleans.Timers;
using Orleans.Concurrency;
using Orleans.Providers;
using GameLib;
using System.Collections.Generic;
using AdventureGrainInterfaces;
using AdventureService;
using Redis;
using ProtoBuf;
using Protocols;
using Utility;
using StaticData;
using AdventureGrainInterfaces.PlayerGrain;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace AdventureGrains
{
    /// <summary>
    /// Tags 1 and 2 fix the stored binary layout of each robot entry, so renumbering them breaks
    /// loading saved pools.
    /// </summary>
    [ProtoContract]
    class stRobotItem
    {
        [ProtoMember(1)]
        public ulong playerId = 0;
        [ProtoMember(2)]
        public bool isUsed = false;
    }

    [ProtoContract]
    class RobotHomeGrainState
    {
        [ProtoMember(1)]
        public List<stRobotItem> lstRobots = new List<stRobotItem>();
    }

    public class RobotHomeGrain : Grain, IRobotHomeGrain
    {
        private readonly IRedisServiceClient redisDb;
        /// <summary>
        /// The single list of all robots. The Where queries below return these same entry objects,
        /// so setting isUsed on a query result changes the pool itself.
        /// </summary>
        private readonly RobotHomeGrainState State;

        ILogger logger;

        public RobotHomeGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<RobotHomeGrain>();
            State = new RobotHomeGrainState();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            //加载所有机器人
            string dbkey = RedisName.all_robots;
            byte[] data = await redisDb.Loadbinary(dbkey);
            if (data != null)
            {
                State.SerializeFromBinary<RobotHomeGrainState>(data);
            }
        }

        /// <summary>
        /// Rewrites the whole list under RedisName.all_robots; the write is started but not
        /// awaited.
        /// </summary>
        private void SaveDb()
        {
            string dbkey = RedisName.all_robots;
            State.SerializeToBinary<RobotHomeGrainState>(out byte[] data);
            redisDb.SaveBinary(dbkey, data);
        }

        //容器中是否有机器人
        Task<bool> IRobotHomeGrain.IsHasRobots()
        {
            // Counts every registered robot, lent or not, so true does not mean one is free.
            return Task.FromResult(State.lstRobots.Count != 0);
        }

        //添加机器人玩家ID
        Task IRobotHomeGrain.AddRobots(List<ulong> lstRoleIds)
        {
            //保存这批机器人
            foreach (ulong playerId in lstRoleIds)
            {
                // Ids already in the pool are skipped, including repeats within the same batch,
                // because each new entry is added before the next id is checked; an existing robot
                // keeps its isUsed state.
                if (!State.lstRobots.Contains(item => item.playerId == playerId))//不存在则添加 
                {
                    stRobotItem data = new stRobotItem();
                    data.playerId = playerId;
                    data.isUsed = false;
                    State.lstRobots.Add(data);
                }
            }
            // Saves even when no id was new.
            SaveDb();
            return Task.CompletedTask;
        }

        //归还机器人
        Task IRobotHomeGrain.ReturnRobots(List<ulong> lstRoleIds)
        {
            foreach (ulong roleid in lstRoleIds)
            {
                // Ids not in the pool are ignored.
                var robotData = State.lstRobots.Find(item => item.playerId == roleid);
                if (robotData != null)
                {
                    robotData.isUsed = false;
                }
            }
            SaveDb();
            return Task.CompletedTask;
        }

        //归还机器人
        Task IRobotHomeGrain.ReturnRobot(ulong roleid)
        {
            var robotData = State.lstRobots.Find(item => item.playerId == roleid);
            if (robotData != null)
            {
                robotData.isUsed = false;
            }

            SaveDb();
            return Task.CompletedTask;
        }

        //随机出count个机器人，获取之后它们即为占用
        Task<List<ulong>> IRobotHomeGrain.RandomRobot(int count)
        {
            List<ulong> lstResults = new List<ulong>();
            var lstUnusedRobots = State.lstRobots.Where(item => { return !item.isUsed; }).ToList();
            // Lending is all or nothing: with 3 free robots and count 5, an empty list comes back
            // and no robot is marked.
            if (lstUnusedRobots.Count < count)
                return Task.FromResult(lstResults);

            //乱序
            lstUnusedRobots.Random();
            // Keeps the first count entries after the shuffle; with 8 free robots and count 3,
            // three random robots are marked used and saved.
            lstUnusedRobots = lstUnusedRobots.GetRange(0, count);
            foreach(var item in lstUnusedRobots)
            {
                item.isUsed = true;
            }
            SaveDb();

            lstResults = lstUnusedRobots.Select(item => item.playerId).ToList();
            return Task.FromResult(lstResults);
        }

        //随机出一个个机器人，获取之后它们即为占用
        Task<UInt64> IRobotHomeGrain.RandomOneRobot()
        {
            // Stays 0 and is returned as is when no robot is free.
            UInt64 roleid = 0; 
            var lstUnusedRobots = State.lstRobots.Where(item => { return !item.isUsed; }).ToList();
            if (lstUnusedRobots.Count == 0)
                return Task.FromResult(roleid);

            var robotItem = lstUnusedRobots.RandomOne(); 
            robotItem.isUsed = true;
            SaveDb();
            roleid = robotItem.playerId;
            return Task.FromResult(roleid);
        }

        //查找是否存在id为roleid的机器人
        Task<bool> IRobotHomeGrain.Contains(UInt64 roleid)
        {
            // Checks every registered robot, lent or not.
            bool bContain = State.lstRobots.Contains(item => item.playerId == roleid);
            return Task.FromResult(bContain);
        }

        //判断所有玩家是不是都是机器人
        Task<bool> IRobotHomeGrain.ContainAll(List<ulong> lstPlayerIds)
        {
            // Returns false at the first id not in the pool; an empty list yields true.
            foreach (var playerId in lstPlayerIds)
            {
                if (!State.lstRobots.Contains(item => item.playerId == playerId))
                {
                    return Task.FromResult(false);
                }
            }
            return Task.FromResult(true);
        }
    }

}
