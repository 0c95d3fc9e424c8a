/*
 * Hosts one dice room as an Orleans grain keyed by a string, wrapping a DiceKingRoom that holds
 * the game logic; each interface method forwards to that room. Activation starts a half-second
 * timer and loads the room's bytes from Redis under dice_king_ plus the key. Because the grain is
 * its own incoming call filter, SaveDb runs after every interface call that completes. Timer ticks
 * are not grain calls, so the timer saves on its own after its state checks. SaveDb writes only
 * when the MD5 of the serialized room differs from the last one loaded or saved.
 */
using AdventureGrainInterfaces;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Core;
using Orleans.Runtime;
using Protocols.DiceKing;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Protocols;
using Utility;
using Redis;
using SharpDX;

namespace DiceKing
{
    public class DiceKingRoomGrain : Orleans.Grain, IDiceKingRoomGrain, IIncomingGrainCallFilter
    {
        private ILogger logger;
        private readonly AdventureService.IRedisServiceClient redisDb;
        private DiceKingRoom room = new DiceKingRoom();
        /// <summary>
        /// MD5 of the bytes last loaded or handed to Redis; an equal hash skips the write.
        /// </summary>
        public string lastMd5 = "";
        public DiceKingRoomGrain(IGrainActivationContext grainActivationContext,AdventureService.IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.redisDb= redisDb;
            logger = loggerFactory.CreateLogger<DiceKingRoomGrain>();
        }
        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            // The timer is registered before loading, so it also runs when no stored data exists.
            this.RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(0.5), TimeSpan.FromSeconds(0.5));

            //加载房间数据
            string roomUuid = this.GetPrimaryKeyString();
            var dbkey = RedisName.dice_king_ + roomUuid;

            byte[] data =await redisDb.Loadbinary(dbkey);
            // With nothing stored, the room keeps its defaults, including roomUuid 0, so SaveDb
            // writes nothing until FirstInit sets an id.
            if (data == null) { 
                return;
            }

            room.SerializeFromBinary(data);
            // Seeding lastMd5 from the loaded bytes means calls that change nothing produce no
            // write, as long as serializing gives back the same bytes.
            lastMd5 = data.ToMD5String();
        }

        /// <summary>
        /// 存储房间数据
        /// </summary>
        private void SaveDb()
        {

            // A roomUuid of 0 means no id has been set yet, so nothing is written.
            if (this.room.roomUuid == 0) return;

            var dbkey = RedisName.dice_king_ + this.room.roomUuid.ToString();

            byte[] data;
            room.SerializeToBinary(out data);

            var md5 = data.ToMD5String();
            if (md5== this.lastMd5)
            {
                return;
            }

            this.lastMd5 = md5;

            // The write starts without being awaited. lastMd5 already holds the new hash, so if
            // the write fails the same bytes are not sent again until the room changes.
            _ = redisDb.SaveBinary(dbkey, data);
                
        }

        /// <summary>
        /// Orleans calls this around each incoming call to this grain. If the call throws, the
        /// exception propagates from the await and SaveDb is skipped.
        /// </summary>
        public async Task Invoke(Orleans.IIncomingGrainCallContext context)
        {
            // execute the actual method.
            await context.Invoke();


            SaveDb();
            
        }
        /// <summary>
        /// Only the wait-select and settle states have timed work; in any other state a tick does
        /// nothing, not even a save.
        /// </summary>
        private async Task HanlderTimer(object o)
        {
            if (room.IsWaitSelectState)
            {
                // The wait-select check is awaited before saving so that its changes are included.
                await room.CheckWatiSelectState();
                SaveDb();
            }
            else if (room.IsSettleState)
            {
                room.CheckSettleState();
                SaveDb();
            }  
        }

        /// <summary>
        /// Online and offline reports are forwarded as they arrive, and the filter then saves any
        /// change.
        /// </summary>
        Task IDiceKingRoomGrain.OnRoleOffline(ulong playerId)
        {
            room.OnRoleOffline(playerId);
            return Task.CompletedTask;
        }

        Task IDiceKingRoomGrain.OnRoleOnline(ulong playerId, string clientIp)
        {
            room.OnRoleOnline(playerId, clientIp);
            return Task.CompletedTask;
        }

        /// <summary>
        /// roomUuid is set first, so the save that follows this call through Invoke already has a
        /// key.
        /// </summary>
        Task IDiceKingRoomGrain.FirstInit(ulong roomUuid, List<GameLib.stRoomRoleItem> noSeatItems1, List<GameLib.stRoomRoleItem> noSeatItems2, List<GameLib.stRoomRoleItem> seatItems)
        {
            this.room.roomUuid = roomUuid;
            room.FirstInit(noSeatItems1, noSeatItems2, seatItems);
            return Task.CompletedTask;
        }

        Task<bool> IDiceKingRoomGrain.IsRoomFull()
        {
            return Task.FromResult(this.room.IsRoomFull());
        }

        Task<RoomInfo> IDiceKingRoomGrain.GetRoomInfo(ulong selfRoleId)
        {
            return Task.FromResult(this.room.GetRoomInfo(selfRoleId)); ;
        }

        Task IDiceKingRoomGrain.SendRoomMsg(ProtoBody msg)
        {
            this.room.SendRoomMsg( msg);
            return Task.CompletedTask;
        }

        Task IDiceKingRoomGrain.SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            this.room.SendRoomMsgEx(roleid, msg);
            return Task.CompletedTask;
        }

        Task<bool> IDiceKingRoomGrain.IsNull()
        {
            return Task.FromResult(this.room.IsNull());
        }

        Task<bool> IDiceKingRoomGrain.IsWaitSelectState()
        {
            return Task.FromResult(this.room.IsWaitSelectState);
        }

        Task<bool> IDiceKingRoomGrain.HasSeat(ESeatPosition seat)
        {
            return Task.FromResult(this.room.HasSeat(seat));
        }

        Task<ulong> IDiceKingRoomGrain.GetSeatHasRoleid(ESeatPosition seat)
        {
            return Task.FromResult<ulong>(this.room.GetSeatHasRoleid(seat));
        }

        Task<bool> IDiceKingRoomGrain.IsBigSeatRoleGold(ulong selfRoleId, ulong otherRoleId)
        {
            return Task.FromResult(this.room.IsBigSeatRoleGold(selfRoleId, otherRoleId));
        }

        Task IDiceKingRoomGrain.KickOneRoleFormSeats(ulong kickRoleid, ulong roleid)
        {
            this.room.RoleSitDownKickOut(kickRoleid, roleid);
            return Task.CompletedTask;
        }

        Task<List<ulong>> IDiceKingRoomGrain.NoSeatRoleLst()
        {
            return Task.FromResult(this.room.NoSeatRoleIds);
        }

        Task<List<ulong>> IDiceKingRoomGrain.HasSeatRoleLst()
        {
            return Task.FromResult(this.room.SeatRoleIds);
        }

        Task<List<stRoomRoleInfo>> IDiceKingRoomGrain.GetRoomRoleInfoLst(List<ulong> roleIdLst)
        {
            return Task.FromResult(this.room.GetRoomRoleInfoLst(roleIdLst));
        }

        Task<List<ulong>> IDiceKingRoomGrain.RobotLst()
        {
            return Task.FromResult(this.room.RobotIds);
        }

        Task<bool> IDiceKingRoomGrain.IsSettleState()
        {
            return Task.FromResult(this.room.IsSettleState);
        }

        Task<bool> IDiceKingRoomGrain.IsRoleBottomChip(ulong playerId)
        {
            return Task.FromResult(this.room.IsRoleBottomChip(playerId));
        }

        Task<ulong> IDiceKingRoomGrain.BankerId()
        {
            return Task.FromResult(this.room.BankerId);
        }

        Task IDiceKingRoomGrain.OnClientSitDown(ulong playerId, ESeatPosition seat)
        {
            this.room.OnClientSitDown(playerId, seat);
            return Task.CompletedTask;
        }

        Task IDiceKingRoomGrain.OnClientLeaveRoom(ulong playerId)
        {
            this.room.OnClientLeaveRoom(playerId);
            return Task.CompletedTask;
        }

        Task<(List<stRoomRoleInfo>, int)> IDiceKingRoomGrain.OnClientRobBanker(ulong playerId, double ropGold,bool isAutoRob)
        {
                            return Task.FromResult(this.room.OnClientRobBanker(playerId, ropGold, isAutoRob));
        }

        Task IDiceKingRoomGrain.OnClientConfirmChip(ulong playerId, double chip, EDiceResultType selectType)
        {
            this.room.OnClientConfirmChip(playerId, chip, selectType);
            return Task.CompletedTask;
        }

        Task IDiceKingRoomGrain.OnClientUnderBanker(ulong playerId)
        {
            this.room.OnClientUnderBanker(playerId);
            return Task.CompletedTask;
        }

        Task IDiceKingRoomGrain.OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            this.room.OnClientEffect(playerId, itemId, objRoleId);
            return Task.CompletedTask;
        }

        Task IDiceKingRoomGrain.AddRole(GameLib.stRoomRoleItem item)
        {
            // Humans are added with false and 0 for the last two arguments, while AddRobot passes
            // the whole item together with a robot type.
            this.room.AddRole(item.playerId, item.nickName, item.weixinHeadImgUrl, item.gold, item.sex ,false ,0);
            return Task.CompletedTask;
        }

        Task IDiceKingRoomGrain.AddRobot(GameLib.stRoomRoleItem item, int robotType)
        {
            this.room.AddRobot(item, robotType);
            return Task.CompletedTask;
        }

        Task<bool> IDiceKingRoomGrain.BankGoldEnough(EDiceResultType selectType, double chip)
        {
            return Task.FromResult(this.room.BankGoldEnough(selectType, chip));
        }
    }
}
