/*
 * Maintains the list of dice-king room ids and fills those rooms with robot players. The list is
 * loaded from Redis when the grain activates and saved back whenever a room is added.
 * GetOneRoomUuid walks the list and returns the first room that does not report itself full; when
 * every room is full, GetNewDiceKingRoom creates one. GetNewDiceKingRoom seeds the new room with
 * three robot groups. The robot-leave event handler tops up a single group in an existing room.
 * For each robot group the steps run in the same order: draw robot ids from the robot pool grain,
 * adjust their currency into a band scaled from BankMinGold, fetch their room-role items, mark
 * them as online robots, and hand them to the room grain.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using Utility;
using StaticData;
using AdventureGrainInterfaces;
using GameLib;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using Orleans.Concurrency;
using ProtoBuf;
using Protocols;
using AdventureService;
using Microsoft.Extensions.Logging;
using Redis;


namespace AdventureGrains
{
    public class DiceKingCenterGrain : Grain, IDiceKingCenter
    {
        /// <summary>
        /// Protobuf-annotated state, persisted as a single binary blob; the shown code only ever
        /// appends room ids to it.
        /// </summary>
        [ProtoContract]
        private class GrainState
        {
            [ProtoMember(1)]
            public List<ulong> roomUuidLst = new List<ulong>();
        }

        /// <summary>
        /// Storage for the room list under the RedisName.dice_king_rooms key.
        /// </summary>
        readonly IRedisServiceClient redisDb;

        private ILogger logger = null;
        /// <summary>
        /// Created in the constructor, so it is an empty list rather than null when Redis holds
        /// nothing.
        /// </summary>
        GrainState State;

        public DiceKingCenterGrain(Orleans.Runtime.IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            this.logger = loggerFactory.CreateLogger<DiceKingCenterGrain>();
            State = new GrainState();
        }

        public async override Task OnActivateAsync()
        {
            await base.OnActivateAsync();


            var dbkey = RedisName.dice_king_rooms;
            var data = await redisDb.Loadbinary(dbkey);
            // When the key is absent, the grain starts with no rooms, and the first GetOneRoomUuid
            // call creates one.
            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
        }

        #region 机器人 筹码场
        //通知骰宝房间机器人离开房间
        async Task IDiceKingCenter.HandleEventDiceKingRobotLeaveRoom(EventDiceKingRobotLeaveRoom ev)
        {
            // Every currency band below is a multiple of this value. With BankMinGold 1000, type 1
            // robots get the bounds 300 and 1200, type 2 robots get 1500 and 6000, and seated type
            // 3 robots get 600 and 6000.
            double bankMinMoney = StaticDataMgr.GetInstance().xmlData.diceKingConfig.BankMinGold;
            //获取骰宝房间
            var room = GrainFactory.GetGrain<IDiceKingRoomGrain>(ev.roomUuid.ToString());
            //获取机器人池         
            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);

            // The robot type selects which group is refilled, the bounds used, and the type passed
            // to AddRobot.
            if (ev.robotType == 1)
            {
                int robotCount = RandomHelp.RandomInt(3); //概率增加
                // When the room holds fewer than 8 robots of this type, the larger RandomInt(2, 7)
                // range replaces the first draw.
                if (ev.currentCount < 8)
                {
                    robotCount = RandomHelp.RandomInt(2, 7);
                }
                if (robotCount > 0)
                {
                    //随机机器人
                    var noSeatRobotIds = await robotGrain.RandomRobot(robotCount);
                    //筹码调整                  
                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds, bankMinMoney * 0.3, bankMinMoney * 1.2, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);
                    //产生数据
                    var noSeatItems = await TaskEx.WhenAll(noSeatRobotIds, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
                    foreach (var item in noSeatItems)
                    {
                        item.isOffline = false;
                        item.isRobot = true;
                        // AddRobot is not awaited, so the handler returns without waiting for the
                        // room to accept the robots.
                        var task = room.AddRobot(item, 1);
                    }
                }
            }
            else if (ev.robotType == 2)
            {
                int robotCount = RandomHelp.RandomInt(3);//概率增加
                // Same refill pattern as type 1, but the threshold is 4 and the range is
                // RandomInt(2, 4).
                if (ev.currentCount < 4)
                {
                    robotCount = RandomHelp.RandomInt(2, 4);
                }
                if (robotCount > 0)
                {
                    var noSeatRobotIds = await robotGrain.RandomRobot(robotCount);
                    //筹码调整
                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds, bankMinMoney * 1.5, bankMinMoney * 6, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);

                    var noSeatItems = await TaskEx.WhenAll(noSeatRobotIds, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
                    foreach (var item in noSeatItems)
                    {
                        item.isOffline = false;
                        item.isRobot = true;
                        var task = room.AddRobot(item, 2);
                    }
                }
            }
            else if (ev.robotType == 3)
            {
                int robotCount = 0;
                // Seated robots are added only while few seats are taken. With 0 to 2 seated,
                // RandomInt(1, 2) is drawn. With 3 or 4 seated, one robot is added only if
                // IsHit(20) passes. With 5 or more seated, robotCount stays 0 and nothing is
                // added.
                if (ev.seatRoleCount <= 2) // 已坐下的人数
                {
                    robotCount = RandomHelp.RandomInt(1, 2);
                }
                else if (ev.seatRoleCount > 2 && ev.seatRoleCount < 5)
                {
                    if (RandomHelp.IsHit(20))
                    {
                        robotCount = 1;
                    }
                }

                if (robotCount > 0)
                {
                    var SeatRobotIds = await robotGrain.RandomRobot(robotCount);
                    //筹码调整
                    await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, SeatRobotIds, bankMinMoney * 0.6, bankMinMoney * 6, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);

                    var seatItems = await TaskEx.WhenAll(SeatRobotIds, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
                    foreach (var item in seatItems)
                    {
                        item.isOffline = false;
                        item.isRobot = true;
                        var task = room.AddRobot(item, 3);
                    }
                }
            }
        }

        //获得一个可以进入的房间号
        async Task<ulong> IDiceKingCenter.GetOneRoomUuid()
        {
            // Rooms are checked in list order, one awaited IsRoomFull call at a time, so older
            // rooms are filled first.
            foreach(var roomUuid in State.roomUuidLst)
            {
                var room = GrainFactory.GetGrain<IDiceKingRoomGrain>(roomUuid.ToString());
                if (await room.IsRoomFull() == true)
                {
                    continue;
                }
                return roomUuid;
            }
            //都没有空闲的新建骰宝房间

            var ret = await GetNewDiceKingRoom();
            // The new id is appended and the whole list is rewritten to Redis, so the room is
            // found again after reactivation.
            State.roomUuidLst.Add(ret);
            State.SerializeToBinary(out byte[] data);
            await redisDb.SaveBinary(RedisName.dice_king_rooms, data);

            return ret;
        }

        //新建一个骰宝房间
        private async Task<ulong> GetNewDiceKingRoom()
        {
            // Builds the robot groups for a brand-new room using the same bands as the leave
            // handler: type 1 with RandomInt(8, 16) robots, type 2 with RandomInt(4, 8), and
            // seated with RandomInt(2, 5).
            double bankMinMoney = StaticDataMgr.GetInstance().xmlData.diceKingConfig.BankMinGold;
            var robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
            //最低档:50%的机器人
            int noSeatRobotCount1 = RandomHelp.RandomInt(8, 16);
            // Items here are only flagged, not added yet; they are passed together to FirstInit.
            var noSeatRobotIds1 = await robotGrain.RandomRobot(noSeatRobotCount1);
            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds1, bankMinMoney * 0.3, bankMinMoney * 1.2, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);
            var noSeatItem1 = await TaskEx.WhenAll(noSeatRobotIds1, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
            foreach (var item in noSeatItem1)
            {
                item.isOffline = false;
                item.isRobot = true;
            }

            //中低档:50%的机器人
            int noSeatRobotCount2 = RandomHelp.RandomInt(4, 8);
            var noSeatRobotIds2 = await robotGrain.RandomRobot(noSeatRobotCount2);
            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, noSeatRobotIds2, bankMinMoney * 1.5, bankMinMoney * 6, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);
            var noSeatItem2 = await TaskEx.WhenAll(noSeatRobotIds2, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
            foreach (var item in noSeatItem2)
            {
                item.isOffline = false;
                item.isRobot = true;
            }

            //填充:30%的有座机器人
            int SeatRobotCount = RandomHelp.RandomInt(2, 5);
            var SeatRobotIds = await robotGrain.RandomRobot(SeatRobotCount);
            await GoldMatchHelp.CorrectRobotCurrency(GrainFactory, SeatRobotIds, bankMinMoney * 0.6, bankMinMoney * 6, ETusdChangeType.ChangeAIIn, ETusdChangeType.ChangeAIOut);
            var seatItems = await TaskEx.WhenAll(SeatRobotIds, playerId => { return GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).GetRoomRoleItem(); });
            foreach (var item in seatItems)
            {
                item.isOffline = false;
                item.isRobot = true;
            }
            //初始化一个骰宝房间
            ulong roomUuid = (ulong)UuidHelp.RandomUuidLong();
            // The id comes from RandomUuidLong cast to ulong, so a negative long wraps to a large
            // unsigned value.
            var room = GrainFactory.GetGrain<IDiceKingRoomGrain>(roomUuid.ToString());
            // FirstInit is not awaited, so the id is returned and stored before the room has
            // finished initialising.
            var task1 = room.FirstInit(roomUuid, noSeatItem1, noSeatItem2, seatItems);
            return roomUuid;
        }
        #endregion 机器人 财神专场

    }//DiceKingCenterGrain


}//namespace
