/*
 * Hosts one LinkOnlineRoom inside an Orleans grain keyed by the room uuid, and every interface
 * call is forwarded to that room. The room object is created on activation but only gets its uuid,
 * config and players through MatchFirstInit or RaceFirstInit, which the match code calls before
 * anything else. A timer ticks the room and asks Orleans to deactivate the grain once room.IsClose
 * is true.
 */
using AdventureGrainInterfaces;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Orleans.Streams;
using Protocols;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utility;

namespace LinkPk
{
 public class LinkPkRoomGrain : Grain, ILinkPkRoomGrain
 {
  Microsoft.Extensions.Logging.ILogger logger;

  /// <summary>
  /// The room exists only in this activation's memory, and nothing here saves it.
  /// </summary>
  LinkOnlineRoom room;

  public LinkPkRoomGrain(
      IGrainActivationContext grainActivationContext,
      IRedisServiceClient redisServiceClient,
      Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
  {
   logger = loggerFactory.CreateLogger<LinkPkRoomGrain>();
  }

  public override async Task OnActivateAsync()
  {
   // The room is created before the timer is registered, so the first tick always has a room to
   // call.
   room = new LinkOnlineRoom(this.GrainFactory);
   await base.OnActivateAsync();
   // The first tick comes after 100 ms, and ticks then repeat every second.
   RegisterTimer(HanlderTimer, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1));
  }
  private Task HanlderTimer(Object o)
  {
   room.OnTick();
   if (room.IsClose)
   {
    // Deactivation happens once the grain is idle, and the in-memory room is discarded with it.
    DeactivateOnIdle();
   }
   return Task.CompletedTask;
  }

  Task ILinkPkRoomGrain.OnRoleOffline(UInt64 playerId)
  {
   room.OnRoleOffline(playerId);

   return Task.CompletedTask;
  }

  Task ILinkPkRoomGrain.OnRoleOnline(UInt64 playerId, String clientIp)
  {
   room.OnRoleOnline(playerId, clientIp);
   
   return Task.CompletedTask;
  }

  #region 房间初始化
  /// <summary>
  /// Match rooms get RoomTypeLinkOnlineMatch and no race fields. FirstInit and then PostInit
  /// receive the same player list, in that order.
  /// </summary>
  Task ILinkPkRoomGrain.MatchFirstInit(UInt64 roomUuid, List<stRoomRoleItem> lstPlayerItems)
  {

   Protocols.LinkOnline.RoomConfig roomConfig = new Protocols.LinkOnline.RoomConfig();
   roomConfig.eRoomType = ERoomType.RoomTypeLinkOnlineMatch;

   room.roomUuid = roomUuid;
   room.config = roomConfig;


   room.FirstInit(lstPlayerItems);

   room.PostInit(lstPlayerItems);

   return Task.CompletedTask;
  }

  /// <summary>
  /// Identical to MatchFirstInit except for the room type and the race type and uuid stored in the
  /// config.
  /// </summary>
  Task ILinkPkRoomGrain.RaceFirstInit(UInt64 roomUuid, List<stRoomRoleItem> lstPlayerItems, ERaceType raceType, UInt64 raceUuid)
  {

   Protocols.LinkOnline.RoomConfig roomConfig = new Protocols.LinkOnline.RoomConfig();
   roomConfig.eRoomType = ERoomType.RoomTypeLinkOnlineRace;
   roomConfig.raceType = raceType;
   roomConfig.raceUuid = raceUuid;

   room.roomUuid = roomUuid;
   room.config = roomConfig;


   room.FirstInit(lstPlayerItems);

   room.PostInit(lstPlayerItems);

   return Task.CompletedTask;
  }

  Task<Dictionary<UInt64, stRoleItem>> ILinkPkRoomGrain.GetAllRoleInfosAsync()
  {
   // The room's own task is returned directly, while the synchronous calls below are wrapped with
   // Task.FromResult.
   return room.GetAllRoleInfosAsync();
  }

  Task<Protocols.LinkOnline.RoomInfo> ILinkPkRoomGrain.GetRoomInfo()
  {
   return Task.FromResult(room.GetRoomInfo());
  }
  #endregion


  #region public 接口
  Task ILinkPkRoomGrain.SendRoomMsg(ProtoBody msg)
  {
   room.SendRoomMsg(msg);
   return Task.CompletedTask;
  }

  Task ILinkPkRoomGrain.HandleLeaveRoom(UInt64 roleid)
  {
   room.HandleLeaveRoom(roleid);
   return Task.CompletedTask;
  }

  Task ILinkPkRoomGrain.SendRoomMsgEx(UInt64 roleid, ProtoBody msg)
  {
   room.SendRoomMsgEx(roleid, msg);
   return Task.CompletedTask;
  }

  Task<bool> ILinkPkRoomGrain.RoleIsPlaying(UInt64 playerId)
  {
   return Task.FromResult(room.RoleIsPlaying(playerId));
  }

  Task<bool> ILinkPkRoomGrain.RoleIsSettleState(UInt64 playerId)
  {
   return Task.FromResult(room.RoleIsSettleState(playerId));
  }

  Task ILinkPkRoomGrain.OnClientLoadFinish(UInt64 playerId)
  {
   room.OnClientLoadFinish(playerId);

   return Task.CompletedTask;
  }

  Task ILinkPkRoomGrain.OnClientLeaveRoom(UInt64 playerId)
  {
   room.OnClientLeaveRoom(playerId);

   return Task.CompletedTask;
  }

  Task<bool> ILinkPkRoomGrain.IsNull()
  {
   return Task.FromResult(room.IsNull());
  }

  Task ILinkPkRoomGrain.OnClientRemove(UInt64 playerId, List<int> indexLst)
  {
   // The player id and index list are passed to the room unchanged.
   room.OnClientRemove(playerId, indexLst);
   return Task.CompletedTask;
  }
  #endregion
 }

}
