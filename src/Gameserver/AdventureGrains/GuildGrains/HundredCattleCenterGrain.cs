/*
 * Runs hundred cattle rooms and the robots placed in them. The center keeps the ids of rooms it
 * created and the ids of robots it took from robot home grain 0. It mirrors the robot ids in a
 * Redis set, so robots held by an earlier activation can be returned on the next one. New rooms
 * get three robot batches, each with currency bounds scaled from the configured BankMinGold.
 * Robot-leave events return the leaving robots and may add fresh ones of the same type. Room
 * requests reuse the first room that is not full and otherwise create one.
 */
using Orleans;
using Orleans.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using System.Linq.Expressions;
using System.Net.Http;
using Orleans.Providers;
using Redis;
using StaticData;
using Protocols;
using Utility;
using Log;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using ProtoBuf;
using Orleans.Concurrency;

namespace AdventureGrains
{
    public class HundredCattleCenterGrain : Grain, IHundredCattleCenter
    {
        readonly IRedisServiceClient redisDb;
        ILogger logger;

        /// <summary>
        /// Held only in memory, so after reactivation the center knows only the room it creates on
        /// activation.
        /// </summary>
        public List<ulong> roomUuidLst = new List<ulong>();
        /// <summary>
        /// AddRobot, ReturnRobot and ReturnAllRobot change this list and the Redis set
        /// hundred_cattle_robots together.
        /// </summary>
        public List<ulong> robotLst = new List<ulong>();

        public HundredCattleCenterGrain(IGrainActivationContext grainActivationContext,
            IRedisServiceClient redisDb,
            ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            logger = loggerFactory.CreateLogger<HundredCattleCenterGrain>();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();

            // Robots recorded by an earlier activation are loaded only to be returned at once. The
            // new activation starts with an empty list and a fresh room.
            var robotlist = await redisDb.SetMembersUInt64(RedisName.hundred_cattle_robots);
            foreach (var item in robotlist)
            {
                robotLst.Add(item);
            }
            //回收机器人.
            ReturnAllRobot();

            // One room is made up front, so the first room request has something to check.
            ulong roomUuid = await GetNewHundredCattleRoom();
            roomUuidLst.Add(roomUuid);
        }

        /// <summary>
        /// Leaving robots are returned first, then robotType picks the batch to refill and is
        /// passed on to room.AddRobot. Types 1 and 2 use the same currency bounds as the first two
        /// batches of a new room. Type 3 uses 0.6 times BankMinGold as its lower bound, where the
        /// third batch of a new room uses 0.5.
        /// </summary>
        async Task IHundredCattleCenter.HandleEventHundredCattleRobotLeaveRoom(Event.EventHundredCattleRobotLeaveRoom ev)
        {
            foreach(var item in ev.lstRoleIds)
            {
                ReturnRobot(item);
            }

            var bankMinMoney = StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BankMinGold;
            var room = GrainFactory.GetGrain<IHundredCattleRoomGrain>(ev.roomUuid.ToString());
            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            if (ev.robotType == 1)
            {
                // The count from RandomInt(3) is replaced by RandomInt(2, 7) when fewer than 8 are
                // present. A count of 0 adds nobody.
                int noSeatRobotCount = RandomHelp.RandomInt(3);
                if (ev.currentCount < 8)
                {
                    noSeatRobotCount = RandomHelp.RandomInt(2, 7);
                }
                if (noSeatRobotCount > 0)
                {
                    var noSeatRobotIds1 = await robotGrain.RandomRobot(noSeatRobotCount);

                    // Bounds are multiples of BankMinGold; with 1000 they are 300 and 1200 here.
                    // The two change types label the currency adjustments.
                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds1, bankMinMoney * 0.3, bankMinMoney * 1.2,
                        ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_XIANJIN,
                        ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_YUANBAO);

                    var noSeatItems1 = await noSeatRobotIds1.WhenAll(playerId => GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem());
                    foreach (var item in noSeatItems1)
                    {
                        // Each robot is marked online and as a robot, recorded by AddRobot, then
                        // added to the room without awaiting room.AddRobot.
                        item.isOffline = false;
                        item.isRobot = true;

                        AddRobot(item.playerId);
                        room.AddRobot(item, 1);
                    }
                }
            }
            else if (ev.robotType == 2)
            {
                int noSeatRobotCount = RandomHelp.RandomInt(3);
                if (ev.currentCount < 4)
                {
                    noSeatRobotCount = RandomHelp.RandomInt(2, 4);
                }
                if (noSeatRobotCount > 0)
                {
                    var noSeatRobotIds2 = await robotGrain.RandomRobot(noSeatRobotCount);

                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds2, bankMinMoney * 1.5, bankMinMoney * 6,
                        ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_XIANJIN,
                        ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_YUANBAO);

                    var noSeatItems2 = await noSeatRobotIds2.WhenAll(playerId => GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem());
                    foreach (var item in noSeatItems2)
                    {
                        item.isOffline = false;
                        item.isRobot = true;

                        AddRobot(item.playerId);
                        room.AddRobot(item, 2);
                    }
                }
            }
            else if (ev.robotType == 3)
            {
                int SeatRobotCount = 0;
                // Up to 2 seated roles draws RandomInt(1, 2) robots. A count strictly between 2
                // and 5 adds one robot only when IsHit(20) succeeds. Higher counts add none.
                if (ev.seatRoleCount <= 2)
                {
                    SeatRobotCount = RandomHelp.RandomInt(1, 2);
                }
                else if (ev.seatRoleCount > 2 && ev.seatRoleCount < 5)
                {
                    if (RandomHelp.IsHit(20))
                    {
                        SeatRobotCount = 1;
                    }
                }

                if (SeatRobotCount > 0)
                {
                    var SeatRobotIds = await robotGrain.RandomRobot(SeatRobotCount);

                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, SeatRobotIds, bankMinMoney * 0.6, bankMinMoney * 6,
                        ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_XIANJIN,
                        ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_YUANBAO);

                    var seatItems = await SeatRobotIds.WhenAll(playerId => GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem());
                    foreach (var item in seatItems)
                    {
                        item.isOffline = false;
                        item.isRobot = true;

                        AddRobot(item.playerId);
                        room.AddRobot(item, 3);
                    }
                }
            }
        }

        /// <summary>
        /// Rooms are checked in creation order and the first that is not full is returned. A new
        /// room is made and appended only when every known room is full.
        /// </summary>
        async Task<ulong> IHundredCattleCenter.GetOneRoomUuid()
        {
            foreach (var roomUuid in roomUuidLst)
            {
                var room = GrainFactory.GetGrain<IHundredCattleRoomGrain>(roomUuid.ToString());
                if (await room.IsRoomFull())
                {
                    continue;
                }

                return roomUuid;
            }

            ulong ret = await GetNewHundredCattleRoom();
            roomUuidLst.Add(ret);
            return ret;
        }

        async Task<ulong> GetNewHundredCattleRoom()
        {
            var bankMinMoney = StaticDataMgr.GetInstance().xmlData.hundredCattleConfig.BankMinGold;

            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            // Three batches are drawn with counts from RandomInt(24, 64), RandomInt(8, 16) and
            // RandomInt(2, 5). Each batch gets its currency bounds, is marked as online robots and
            // is recorded before the room exists.
            int noSeatRobotCount1 = RandomHelp.RandomInt(24, 64);
            var noSeatRobotIds1 = await robotGrain.RandomRobot(noSeatRobotCount1);

            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds1, bankMinMoney * 0.3, bankMinMoney * 1.2,
                ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_XIANJIN,
                ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_YUANBAO);

            var noSeatItem1 = await noSeatRobotIds1.WhenAll(playerId => GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem());
            foreach (var item in noSeatItem1)
            {
                item.isOffline = false;
                item.isRobot = true;

                AddRobot(item.playerId);
            }

            int noSeatRobotCount2 = RandomHelp.RandomInt(8, 16);
            var noSeatRobotIds2 = await robotGrain.RandomRobot(noSeatRobotCount2);

            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds2, bankMinMoney * 1.5, bankMinMoney * 6,
                ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_XIANJIN,
                ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_YUANBAO);

            var noSeatItem2 = await noSeatRobotIds2.WhenAll(playerId => GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem());
            foreach (var item in noSeatItem2)
            {
                item.isOffline = false;
                item.isRobot = true;

                AddRobot(item.playerId);
            }

            int SeatRobotCount = RandomHelp.RandomInt(2, 5);
            var SeatRobotIds = await robotGrain.RandomRobot(SeatRobotCount);

            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, SeatRobotIds, bankMinMoney * 0.5, bankMinMoney * 6,
                ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_XIANJIN,
                ETusdChangeType.REDPACKET_HUNDRED_CATTLE_ROBOT_YUANBAO);

            var seatItems = await SeatRobotIds.WhenAll(playerId => GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem());
            foreach (var item in seatItems)
            {
                item.isOffline = false;
                item.isRobot = true;

                AddRobot(item.playerId);
            }

            // The room id is a random long cast to ulong. FirstInit is not awaited, so the id can
            // be returned before the room finishes setting up.
            ulong roomUuid = (ulong)UuidHelp.RandomUuidLong();
            var room = GrainFactory.GetGrain<IHundredCattleRoomGrain>(roomUuid.ToString());
            room.FirstInit(roomUuid, noSeatItem1, noSeatItem2, seatItems);

            return roomUuid;
        }

        /// <summary>
        /// Every robot taken is kept both in memory and in Redis, so a later activation can return
        /// it.
        /// </summary>
        private void AddRobot(ulong robotId)
        {
            robotLst.Add(robotId);
            redisDb.SetAdd(RedisName.hundred_cattle_robots, robotId);
        }

        private void ReturnRobot(ulong robotId)
        {
            // Ids this center did not take are ignored, so they are not sent back to the robot
            // home.
            if (!robotLst.Contains(robotId))
            {
                return;
            }

            var readyReturnIds = new List<ulong>() { robotId };
            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            // The ReturnRobots call is not awaited before the local list and the Redis set are
            // updated.
            robotGrain.ReturnRobots(readyReturnIds);
            robotLst.Remove(robotId);
            redisDb.SetRemove(RedisName.hundred_cattle_robots, robotId);
        }

        private void ReturnAllRobot()
        {
            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            // All tracked robots go back in one call, then the list is cleared and the Redis key
            // deleted.
            robotGrain.ReturnRobots(robotLst);
            robotLst.Clear();
            redisDb.KeyDelete(RedisName.hundred_cattle_robots);
        }
    }

    /// <summary>
    /// RGBA bytes that each default to 255, so new NoticeColor() is opaque white.
    /// </summary>
    public class NoticeColor
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public NoticeColor(byte _r=255,byte _g=255,byte _b = 255,byte _a=255)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }
    }
}
