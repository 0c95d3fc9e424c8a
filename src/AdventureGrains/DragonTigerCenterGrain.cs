/*
 * Finds or creates dragon-tiger rooms, keeps them stocked with robot players and tracks which
 * robots it has taken from robot home grain 0. robotLst and the Redis set dragontigerfight_robots
 * hold the same ids: AddRobot writes both when a robot joins a room, and ReturnRobot removes it
 * from both after handing it back. On activation the set is read, every robot in it is returned,
 * and one new room is built, so robots left over from an earlier activation go back to the pool.
 * Room uuids live only in memory in roomUuidLst; GetOneRoomUuid returns the first room not full or
 * builds another.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Orleans;
using Utility;
using StaticData;
using GameLib;
using Protocols;
using Event;
using Orleans.Concurrency;
using AdventureService;
using Microsoft.Extensions.Logging;
using Redis;

namespace AdventureGrains
{
    public class DragonTigerCenterGrain : Grain, IDragonTigerCenter
    {
        readonly IRedisServiceClient redisDb;
        private ILogger logger = null;
        /// <summary>
        /// Starts with the single room made in OnActivateAsync and is not persisted.
        /// </summary>
        public List<ulong> roomUuidLst = new List<ulong>();
        /// <summary>
        /// Ids lent out by this grain and not yet returned; it must match the Redis set so a
        /// restart can give them back.
        /// </summary>
        public List<ulong> robotLst = new List<ulong>();
        public DragonTigerCenterGrain(Orleans.Runtime.IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<DragonTigerCenterGrain>();
        }

        public async override Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            //读取数据库
            var values = await redisDb.SetMembersUInt64(RedisName.dragontigerfight_robots);
            // Loads the stored ids into robotLst because ReturnAllRobot hands back exactly that
            // list.
            foreach (var item in values)
            {
                robotLst.Add(item);
            }
            // Must run before building the room: ReturnAllRobot clears robotLst and deletes the
            // Redis key, so in the reverse order it would also return the new room's robots.
            ReturnAllRobot();
            //新建一个龙虎斗房间       
            ulong roomUuid = await GetNewDragonTigerFightRoom();
            roomUuidLst.Add(roomUuid);
        }

        //通知龙虎斗房间机器人离开房间
        async Task IDragonTigerCenter.HandleEventRobotLeaveRoom(EventDragonTigerFightRobotLeaveRoom ev)
        {
            // Leaving ids are returned first; ReturnRobot skips any id this grain did not lend or
            // has already returned.
            foreach (var item in ev.lstRoleIds)
            {
                ReturnRobot(item);
            }

            // Chip ranges are multiples of RobotBaseGold; with 1000, type 1 gets 300 and 1200,
            // type 2 gets 1500 and 6000, type 3 gets 500 and 6000.
            double robotBaseGold = StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.RobotBaseGold;
            //获取龙虎斗房间
            var room = GrainFactory.GetGrain<IDragonTigerFightRoomGrain>(ev.roomUuid.ToString());         
            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            if (ev.robotType == 1)
            {
                int robotCount = RandomHelp.RandomInt(3); //概率增加
                // Below 24 present, the draw becomes RandomInt(4, 12); the robotCount > 0 check
                // skips the fetch when the draw is zero.
                if (ev.currentCount < 24)
                {
                    robotCount = RandomHelp.RandomInt(4, 12);
                }
                if (robotCount > 0)
                {
                    //随机机器人
                    var noSeatRobotIds = await robotGrain.RandomRobot(robotCount);
                    //筹码调整                  
                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds, robotBaseGold * 0.3, robotBaseGold * 1.2, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);
                    //产生数据
                    var noSeatItems = await TaskEx.WhenAll(noSeatRobotIds, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
                    foreach (var item in noSeatItems)
                    {
                        item.isOffline = false;
                        item.isRobot = true;
                        // Recorded before the room call so a later leave event for this id passes
                        // ReturnRobot's membership check.
                        AddRobot(item.playerId);
                        var task = room.AddRobot(item, 1);
                    }
                }
            }
            else if (ev.robotType == 2)
            {
                int robotCount = RandomHelp.RandomInt(3);//概率增加
                // Type 2 tops up with RandomInt(2, 4) once fewer than 8 are present.
                if (ev.currentCount < 8)
                {
                    robotCount = RandomHelp.RandomInt(2, 4);
                }
                if (robotCount > 0)
                {
                    var noSeatRobotIds = await robotGrain.RandomRobot(robotCount);
                    //筹码调整
                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds, robotBaseGold * 1.5, robotBaseGold * 6, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);

                    var noSeatItems = await TaskEx.WhenAll(noSeatRobotIds, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
                    foreach (var item in noSeatItems)
                    {
                        item.isOffline = false;
                        item.isRobot = true;
                        AddRobot(item.playerId);
                        var task = room.AddRobot(item, 2);
                    }
                }
            }
            else if (ev.robotType == 3)
            {
                int robotCount = 0;
                // 3 or 4 seated adds one robot when IsHit(20) succeeds, at most 2 seated draws
                // RandomInt(1, 2), and 5 or more adds none.
                if (ev.seatRoleCount > 2 && ev.seatRoleCount < 5)
                {
                    if (RandomHelp.IsHit(20))
                    {
                        robotCount = 1;
                    }
                }
                else if (ev.seatRoleCount <= 2) // 已坐下的人数
                {
                    robotCount = RandomHelp.RandomInt(1, 2);
                }

                if (robotCount > 0)
                {
                    var SeatRobotIds = await robotGrain.RandomRobot(robotCount);
                    //筹码调整
                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, SeatRobotIds, robotBaseGold * 0.5, robotBaseGold * 6, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);

                    var seatItems = await TaskEx.WhenAll(SeatRobotIds, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
                    foreach (var item in seatItems)
                    {
                        item.isOffline = false;
                        item.isRobot = true;
                        AddRobot(item.playerId);
                        var task = room.AddRobot(item, 3);
                    }
                }
            }
        }

        async Task<ulong> IDragonTigerCenter.GetOneRoomUuid()
        {
            // Checked in list order with one awaited IsRoomFull per room; the first room that is
            // not full wins.
            foreach(var roomUuid in roomUuidLst)
            {
                var room = GrainFactory.GetGrain<IDragonTigerFightRoomGrain>(roomUuid.ToString());
                if ( await room.IsRoomFull() == true ) // 房间已满，检测下一个
                {
                    continue;
                }
                return roomUuid; //空位数大于0
            }
            // 创建房间
            var ret = await GetNewDragonTigerFightRoom();
            // Appended so later calls reuse it; it is kept only in memory.
            roomUuidLst.Add(ret);
            return ret;
        }

        //新建一个龙虎斗房间
        private async Task<ulong> GetNewDragonTigerFightRoom()
        {
            double robotBaseGold = StaticDataMgr.GetInstance().xmlData.dragonTigerFightConfig.RobotBaseGold;
            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            //最低档:50%的机器人
            int noSeatRobotCount1 = RandomHelp.RandomInt(24, 64);
            var noSeatRobotIds1 = await robotGrain.RandomRobot(noSeatRobotCount1);
            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds1, robotBaseGold * 0.3, robotBaseGold * 1.2, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);
            var noSeatItem1 = await TaskEx.WhenAll(noSeatRobotIds1, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
            foreach (var item in noSeatItem1)
            {
                item.isOffline = false;
                item.isRobot = true;
                // Each lent robot is recorded at once, so it can be returned on the next
                // activation if the grain stops.
                AddRobot(item.playerId);
            }
            
            //中低档:50%的机器人
            int noSeatRobotCount2 = RandomHelp.RandomInt(8, 16);
            var noSeatRobotIds2 = await robotGrain.RandomRobot(noSeatRobotCount2);
            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds2, robotBaseGold * 1.5, robotBaseGold * 6, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);
            var noSeatItem2 = await TaskEx.WhenAll(noSeatRobotIds2, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
            foreach (var item in noSeatItem2)
            {
                item.isOffline = false;
                item.isRobot = true;
                AddRobot(item.playerId);
            }
            
            //填充:30%的有座机器人
            int SeatRobotCount = RandomHelp.RandomInt(2, 5);
            var SeatRobotIds = await robotGrain.RandomRobot(SeatRobotCount);
            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, SeatRobotIds, robotBaseGold * 0.5, robotBaseGold * 6, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);
            var seatItems = await TaskEx.WhenAll(SeatRobotIds, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
            foreach (var item in seatItems)
            {
                item.isOffline = false;
                item.isRobot = true;
                AddRobot(item.playerId);
            }
           
            //初始化一个龙虎斗房间
            ulong roomUuid = (ulong)UuidHelp.RandomUuidLong(); 
            var room = GrainFactory.GetGrain<IDragonTigerFightRoomGrain>(roomUuid.ToString());
            // Awaited, so the room is initialised before its uuid is returned; during activation
            // this makes OnActivateAsync wait for the first room.
            await room.FirstInit(roomUuid, noSeatItem1, noSeatItem2, seatItems);     
            return roomUuid;
        }

        /// <summary>
        /// Keeps robotLst and the Redis set in step; every robot placed in a room goes through
        /// here.
        /// </summary>
        private void AddRobot(ulong robotId)
        {
            robotLst.Add(robotId);
            redisDb.SetAdd(RedisName.dragontigerfight_robots, robotId);
        }

        /// <summary>
        /// Does nothing for ids not in robotLst; otherwise it returns the one id to robot home
        /// grain 0 and removes it from both the list and the set.
        /// </summary>
        private void ReturnRobot(ulong robotId)
        {
            if (robotLst.Contains(robotId) == false)
            {
                return;
            }
            List<ulong> robotIds = new List<ulong> { robotId };
            IRobotHomeGrain robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            robotGrain.ReturnRobots(robotIds);

            robotLst.Remove(robotId);
            redisDb.SetRemove(RedisName.dragontigerfight_robots, robotId);
        }
        /// <summary>
        /// Returns every tracked id in one call, then empties the list and deletes the whole Redis
        /// key.
        /// </summary>
        private void ReturnAllRobot()
        {
            IRobotHomeGrain robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            robotGrain.ReturnRobots(robotLst);
            robotLst.Clear();
            redisDb.KeyDelete(RedisName.dragontigerfight_robots);
        }
    }   //DragonTigerCenterGrain
}
