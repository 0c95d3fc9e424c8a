/*
 * Keeps one red-packet minesweeping room per match id and stocks those rooms with robots.
 * GetOneRoomUuid returns the room stored for a match id, or builds one through
 * GetNewRedpacketDeminingRoom. That method borrows two robot groups from the robot home grain with
 * key 0, passes them to CorrectRobotCurrency with the configured send range, and hands both groups
 * to the new room's FirstInit. The match-to-room map lives in GrainState; it is loaded from Redis
 * on activation and written back after each new room is stored. When a robot leaves a room, the
 * leave-event handler borrows more robots of the same type for that room.
 */
using System;
using System.Threading.Tasks;
using Orleans;
using Orleans.Runtime;
using Orleans.Timers;
using Orleans.Concurrency;
using GameLib;
using System.Collections.Generic;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using Redis;
using System.Security.Cryptography;
using ProtoBuf;
using Protocols;
using Utility;
using StaticData;
using Event;
using Microsoft.Extensions.Logging;

namespace AdventureGrains
{
    /// <summary>
    /// 红包扫雷中心
    /// </summary>
    public class RedpacketDeminingCenterGrain : Grain, IRedpacketDeminingCenter
    {
        private readonly IRedisServiceClient redisDb;
        /// <summary>
        /// Holds the match-to-room map; it starts empty and OnActivateAsync fills it from Redis
        /// when a stored copy exists.
        /// </summary>
        private readonly GrainState State;
        ILogger logger;

        public RedpacketDeminingCenterGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            logger = loggerFactory.CreateLogger<RedpacketDeminingCenterGrain>();
            State = new GrainState();
        }


        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            //加载所有房间的uuid
            string dbkey = RedisName.redpacketdeminingroom;
            byte[] data = await redisDb.Loadbinary(dbkey);
            // With no stored data the map stays empty, so the first request for each match id
            // builds a new room.
            if (data != null)
            {
                //数据库中有就加载
                State.SerializeFromBinary<GrainState>(data);
            }
        }

        /// <summary>
        /// Serializes the whole map and starts the Redis write without awaiting it, so the caller
        /// moves on before the write finishes; each save overwrites the key with the full current
        /// map.
        /// </summary>
        public void SaveDb()
        {
            string dbkey = RedisName.redpacketdeminingroom;
            State.SerializeToBinary<GrainState>(out byte[] data);
            Task task = redisDb.SaveBinary(dbkey, data);
        }

        [ProtoContract]
        class GrainState
        {
            /// <summary>
            /// Tag 1 identifies this field in the stored binary; changing it would stop previously
            /// saved maps from loading.
            /// </summary>
            [ProtoMember(1)]
            public Dictionary<uint, ulong> roomUuidDic = new Dictionary<uint, ulong>();	//房间uuid,key:匹配场matchId;
        }

        /// <summary>
        /// Refills a room after a robot leaves. Type 1 uses the configured send range and draws
        /// RandomInt(2, 5) robots when fewer than 15 remain. Type 2 uses five times that range and
        /// draws RandomInt(5, 10) robots when fewer than 10 remain. Otherwise both types draw
        /// RandomInt(4) robots, and a zero count adds nothing. Any other robotType adds nothing.
        /// </summary>
        async Task IRedpacketDeminingCenter.HandleEventRedpacketDeminingRobotLeaveRoom(EventRedpacketDeminingRobotLeaveRoom ev)
        {
            IRobotHomeGrain robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);

            double sendMinMoney = StaticData.StaticDataMgr.GetInstance().redpacketdeminingConfig.GetConfig(ev.roomMatchId).f_sendminvalue;
            double sendMaxMoney = StaticData.StaticDataMgr.GetInstance().redpacketdeminingConfig.GetConfig(ev.roomMatchId).f_sendmaxvalue;

            //进入房间
            IRedpacketDeminingRoomGrain room = GrainFactory.GetGrain<IRedpacketDeminingRoomGrain>(ev.roomUuid.ToString());
            //补充房间
            if (ev.robotType == 1)
            {
                int robotCount = RandomHelp.RandomInt(4);
                if (ev.currentCount < 15)
                {
                    robotCount = RandomHelp.RandomInt(2, 5);
                }
                if (robotCount > 0)
                {
                    // RandomRobot returns an empty list when the robot home has fewer free robots
                    // than asked; in that case no robot reaches the room.
                    var noSeatRobotIds = await robotGrain.RandomRobot(robotCount);
                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds, sendMinMoney, sendMaxMoney,
                        ETusdChangeType.RedpacketDeminingSendBonus, ETusdChangeType.RedpacketDeminingPlayerGetBonus);

                    // Fetches each robot's room role item through its player grain, running the
                    // calls together and collecting the results into one list.
                    List<stRoomRoleItem> noSeatItems = await TaskEx.WhenAll(noSeatRobotIds, playerId =>
                    {
                        var playerGrain = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                        var task = playerGrain.GetRoomRoleItem();
                        return task;
                    });
                    foreach (var item in noSeatItems)
                    {
                        item.isOffline = false;
                        item.bInRobotHome = true;
                        // Each AddRobot call is started without being awaited, so the handler can
                        // finish before the room has taken the robots; the byte argument repeats
                        // the robot type.
                        Task task = room.AddRobot(item, (byte)1);
                    }
                }

            }
            else if (ev.robotType == 2)
            {
                int robotCount = RandomHelp.RandomInt(4);
                if (ev.currentCount < 10)
                {
                    robotCount = RandomHelp.RandomInt(5, 10);
                }
                if (robotCount > 0)
                {
                    var noSeatRobotIds = await robotGrain.RandomRobot(robotCount);
                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds, sendMinMoney * 5, sendMaxMoney * 5,
                        ETusdChangeType.RedpacketDeminingSendBonus, ETusdChangeType.RedpacketDeminingPlayerGetBonus);

                    List<stRoomRoleItem> noSeatItems = await TaskEx.WhenAll(noSeatRobotIds, playerId =>
                    {
                        var playerGrain = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                        var task = playerGrain.GetRoomRoleItem();
                        return task;
                    });
                    foreach (var item in noSeatItems)
                    {
                        item.isOffline = false;
                        item.bInRobotHome = true;
                        Task task = room.AddRobot(item, (byte)2);
                    }
                }
            }
        }

        //不存在就创建新的
        async Task<ulong> IRedpacketDeminingCenter.GetOneRoomUuid(uint matchId)
        {
            // Returns the stored room uuid when an entry's key equals matchId; a match id already
            // in the map never triggers a new room.
            foreach (var roomUuid in State.roomUuidDic)
            {
                if (roomUuid.Key == matchId)
                    return roomUuid.Value;
            }
            // Building a room awaits other grains, so the key is checked again before Add, which
            // throws on a duplicate key; if an entry appeared meanwhile, the new uuid is returned
            // but not stored.
            ulong newRoomUuid = await GetNewRedpacketDeminingRoom(matchId);
            if (!State.roomUuidDic.ContainsKey(matchId))
            {
                State.roomUuidDic.Add(matchId, newRoomUuid);
                SaveDb();
            }

            return newRoomUuid;
        }

        /// <summary>
        /// 获取一个新的红包扫雷房间
        /// </summary>
        private async Task<ulong> GetNewRedpacketDeminingRoom(uint roomMatchId)
        {
            // Without a config row for the match id, both send limits stay 0, and that zero range
            // is passed to CorrectRobotCurrency.
            double sendMinMoney = 0;
            double sendMaxMoney = 0;
            t_redpacketdemining config = StaticData.StaticDataMgr.GetInstance().redpacketdeminingConfig.GetConfig(roomMatchId);
            if (config != null)
            {
                sendMinMoney = config.f_sendminvalue;
                sendMaxMoney = config.f_sendmaxvalue;
            }

            IRobotHomeGrain robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            //获取机器人
            int noSeatRobotCount1 = RandomHelp.RandomInt(15, 20);
            var noSeatRobotIds1 = await robotGrain.RandomRobot(noSeatRobotCount1);
            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds1, sendMinMoney * 1, sendMaxMoney * 1,
                ETusdChangeType.RedpacketDeminingSendBonus, ETusdChangeType.RedpacketDeminingPlayerGetBonus);

            List<stRoomRoleItem> noSeatItem1 = await TaskEx.WhenAll(noSeatRobotIds1, playerId =>
            {
                var playerGrain = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                var task = playerGrain.GetRoomRoleItem();
                return task;
            });
            foreach (var item in noSeatItem1)
            {
                item.isOffline = false;
                item.bInRobotHome = true;
            }

            // Second group: RandomInt(10, 20) robots at five times the send range; with a 2–8
            // range they are corrected against 10–40.
            int noSeatRobotCount2 = RandomHelp.RandomInt(10, 20);
            var noSeatRobotIds2 = await robotGrain.RandomRobot(noSeatRobotCount2);
            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds2, sendMinMoney * 5, sendMaxMoney * 5,
                ETusdChangeType.RedpacketDeminingSendBonus, ETusdChangeType.RedpacketDeminingPlayerGetBonus);

            List<stRoomRoleItem> noSeatItem2 = await TaskEx.WhenAll(noSeatRobotIds2, playerId =>
            {
                var playerGrain = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                var task = playerGrain.GetRoomRoleItem();
                return task;
            });
            foreach (var item in noSeatItem2)
            {
                item.isOffline = false;
                item.bInRobotHome = true;
            }

            //创建房间  
            ulong roomUuid = (ulong)UuidHelp.RandomUuidLong();
            var room = GrainFactory.GetGrain<IRedpacketDeminingRoomGrain>(roomUuid.ToString());
            await room.FirstInit(roomUuid, noSeatItem1, noSeatItem2, roomMatchId);//创建之后初始化，进行房间的一些初始化数据

            return roomUuid;
        }
    }
}
