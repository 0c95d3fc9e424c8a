/*
 * Hosts one red-packet demining room as an Orleans grain and forwards every client and robot call
 * to an in-memory RedpacketDeminingRoom, which holds the game logic. On activation the grain
 * rebuilds the room from a Redis binary snapshot if one exists. It then starts a timer that ticks
 * the room, and asks to be deactivated once the room reports closed. Each call that changes the
 * room writes a fresh snapshot to Redis right after. Read-only calls return room data without
 * saving. FirstInit gives a new room its id, starting robots and match, then saves it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GameLib;
using Orleans;
using Protocols;
using Utility;
using AdventureService;
using Orleans.Runtime;
using Microsoft.Extensions.Logging;
using AdventureGrainInterfaces;
using Protocols.RedpacketDemining;
using Redis;

namespace RedpacketDemining
{
    public class RedpacketDeminingRoomGrain : Grain, IRedpacketDeminingRoomGrain
    {
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;

        public RedpacketDeminingRoomGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            this.logger = loggerFactory.CreateLogger<RedpacketDeminingRoomGrain>();
        }

        /// <summary>
        /// A fresh room is built on every activation and then overwritten from Redis, so room state
        /// outlives deactivation only through what SaveDb wrote.
        /// </summary>
        private RedpacketDeminingRoom room;
        public override async Task OnActivateAsync()
        {
            room = new RedpacketDeminingRoom();
            await base.OnActivateAsync();
            string roomUuid = this.GetPrimaryKeyString();
            // If Redis has no entry for this key, the newly constructed room is kept as is.
            await LoadState(roomUuid);
            // The first tick comes after 100 ms, then one every 300 ms for as long as the
            // activation lives.
            RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(300));
        }

        /// <summary>
        /// Loading builds its key from the grain key string, while saving builds it from
        /// room.roomUuid. The two must match for a saved room to be found on the next activation.
        /// </summary>
        public void SaveDb()
        {
            string dbKey = RedisName.redpacketdeminingroom_ + room.roomUuid.ToString();

            byte[] data;
            room.SerializeToBinary(out data);
            redisDb.SaveBinary(dbKey, data);
        }

        private Task HanlderTimer(object o)
        {
            room.OnTick();

            // Once closed, the grain is released when idle. A later call would reactivate it and
            // reload the last saved snapshot.
            if (room.IsClose)
            {
                this.DeactivateOnIdle();
            }

            return Task.CompletedTask;
        }

        public Task FirstInit(ulong roomUuid, List<stRoomRoleItem> fewMoneyRobotLst, List<stRoomRoleItem> muchMoneyRobotLst, uint matchId)
        {
            // The id is set before SaveDb runs because SaveDb builds the Redis key from it.
            room.roomUuid = roomUuid;
            room.FirstInit(fewMoneyRobotLst, muchMoneyRobotLst, matchId);
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The parameter is the grain key string, used as the Redis key suffix.
        /// </summary>
        private async Task LoadState(string matchId)
        {
            string dbkey = RedisName.redpacketdeminingroom_ + matchId.ToString();

            var data = await redisDb.Loadbinary(dbkey);
            if (data != null)
            {
                room.SerializeFromBinary(data);
            }
        }

        public Task<Protocols.RedpacketDemining.RoomInfo> GetRoomInfo(ulong selfRoleId)
        {
            return room.GetRoomInfo(selfRoleId);
        }

        public Task<bool> IsNull()
        {
            return Task.FromResult(room.IsNull());
        }

        public Task AddRobot(stRoomRoleItem roomRoleItem, int robotType)
        {
            // robotType is passed into AddRole and is also written onto the returned role
            // afterwards.
            var role = room.AddRole(roomRoleItem.playerId, roomRoleItem.nickName, roomRoleItem.weixinHeadImgUrl, roomRoleItem.gold, roomRoleItem.sex, roomRoleItem.bInRobotHome, robotType);
            role.robotType = robotType;
            SaveDb();
            return Task.CompletedTask;
        }

        public Task AddRole(stRoomRoleItem item)
        {
            // Unlike AddRobot, the robot flag comes from item.isRobot and the last argument is
            // always 1.
            room.AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex, item.isRobot, 1);
            SaveDb();
            return Task.CompletedTask;
        }
        public Task<bool> IsSettleState()
        {
            return Task.FromResult(room.IsSettleState == true);
        }

        public Task OnClientLeaveRoom(ulong playerId)
        {
            room.OnClientLeaveRoom(playerId);
            SaveDb();
            return Task.CompletedTask;
        }
        public Task OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            SaveDb();
            return Task.CompletedTask;
        }

        public Task OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            SaveDb();
            return Task.CompletedTask;
        }

        public Task<List<ulong>> RobotLst()
        {
            return Task.FromResult(room.RobotIds);
        }

        public Task<stDeminingRedpacketItem> GetCurrentRobRedpacket()
        {
            return Task.FromResult(room.GetCurrentRobRedpacket());
        }

        public Task OnClientRobRedpacket(ulong playerId)
        {
            room.HandlerRobRedpacket(playerId, false);
            SaveDb();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The snapshot is saved only after the room finishes handling the send, so it includes the
        /// send's result.
        /// </summary>
        public async Task OnClientSendRedpacket(ulong playerId, double redpacketValue, int sendCount, int mineCode)
        {
            await room.HandlerSendRedpacket(playerId, redpacketValue, sendCount, mineCode);
            SaveDb();
        }

        public Task<List<stDeminingRedpacketItem>> GetPlayerSendRedpacketLst(ulong playerId)
        {
            return Task.FromResult(room.GetPlayerSendRedpacketLst(playerId));
        }

        public Task OnClientCancelSendRedpacket(ulong playerId, List<string> cancelList)
        {
            room.HandlerCancelRedpacketSend(playerId, cancelList);
            SaveDb();
            return Task.CompletedTask;
        }

        public Task<List<AllRedpacketRobRecord>> GetRoomRoleRobInfo()
        {
            return room.GetRoomRoleRobInfo();
        }

        public Task<bool> PlayerIsRobedCurPacket(ulong robId)
        {
            return Task.FromResult(room.PlayerIsRobedCurPacket(robId));
        }

    }
}
