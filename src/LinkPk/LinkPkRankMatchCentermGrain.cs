/*
 * Matches ranked link-game players. HandleMatch asks the shared match grain (key 0) for one
 * opponent in the given rank range. If none is found, the player is added to that grain and put
 * into the matching state. A one-second timer polls the same grain for players whose wait expired
 * and pairs each with a random role from the rank grain, marked as a robot. Both paths end in
 * HandleMatchSuccess, which creates a room uuid, gathers each role's room item, initializes the
 * room grain keyed by that uuid and broadcasts the room info and role map.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using GameLib;
using LinkPk;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Orleans.Streams;
using Protocols;
using Protocols.LinkOnline;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;

namespace LinkPk
{ 
 public class LinkPkRankMatchCentermGrain : Grain, ILinkPkRankMatchCenter
 {
  Microsoft.Extensions.Logging.ILogger logger;

  public LinkPkRankMatchCentermGrain(
      IGrainActivationContext grainActivationContext,
      Microsoft.Extensions.Logging.ILoggerFactory loggerFactory)
  {
   logger = loggerFactory.CreateLogger<LinkPkRankMatchCentermGrain>();
  }

  public override async Task OnActivateAsync()
  {
   await base.OnActivateAsync();
   // The first tick comes after one second, and the timer then repeats every second while the
   // grain is active.
   RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
  }

  private async Task HanlderTimer(Object o)
  {
   var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);
   var lstExpirePlayerIds = await matchCenter.GetExpirePlayerIds(EGameType.LinkHoldWait);
   foreach (var playerId in lstExpirePlayerIds)
   {
    List<UInt64> lstPlayerIds = new List<UInt64>();
    lstPlayerIds.Add(playerId);
    List<UInt64> lstRobotPlayerIds = new List<UInt64>();
    UInt64 robotPlayerId = await GetOneRobotPlayerId(playerId);
    // A return of 0 means no candidate was found, so this player is skipped this tick and is not
    // removed from the match grain.
    if (robotPlayerId == 0)
    {
     continue;
    }
    lstRobotPlayerIds.Add(robotPlayerId);

    // The removal request is sent without waiting for it, and the room is built straight away.
    var task1 = matchCenter.RemovePlayer(playerId);
    //发送链接匹配成功
    await HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
   }
  }

  private async Task<UInt64> GetOneRobotPlayerId(UInt64 selfPlayerId)
  {
   var playerGrainFactory = GrainFactory.GetGrain<IRank>(0);
   //通过机器人的排位来找到玩家
   var l = await playerGrainFactory.GetRaceRankRolesByRankRange(EGameType.LinkHoldWait, selfPlayerId);


   // The player is removed from the candidates so it cannot be paired with itself. An empty
   // remainder returns 0 to the caller.
   l.Remove(selfPlayerId);
   if (l.Count > 0)
   {
    //通过随机来找到机器人玩家ID
    return l.RandomOne();
   }
   return 0;
  }

  async Task ILinkPkRankMatchCenter.HandleMatch(UInt64 playerId, int selfPos, int minRacePos, int maxRacePos)
  {
   var player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
   var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString());

   // The same win ratio is used both to search for an opponent and, if none is found, to register
   // the player in the pool.
   var winRatio = await playerRankRace.GetWinRatio(EGameType.LinkHoldWait);


   var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);

   List<UInt64> lstPlayerIds =
       await matchCenter.GetRankRaceRoles(playerId, 1, minRacePos, maxRacePos, EGameType.LinkHoldWait, winRatio);
   // The search asked for one role, so an empty result means the player is queued and the method
   // ends.
   if (lstPlayerIds.Count < 1)
   {
    var task1 = matchCenter.AddPlayer(playerId, selfPos, EGameType.LinkHoldWait, winRatio);

    var task2 = player.EnterMatchState(EGameType.LinkHoldWait, EPlayeModle.Rank);
    return;
   }
   // The requester is appended after the found opponent. Both are humans, so the robot list stays
   // empty.
   lstPlayerIds.Add(playerId);
   List<UInt64> lstRobotPlayerIds = new List<UInt64>();
   //发送链接匹配成功
   await HandleMatchSuccess(lstPlayerIds, lstRobotPlayerIds);
  }

  private async Task HandleMatchSuccess(
      List<UInt64> lstPlayerIds,
      List<UInt64> lstRobotPlayerIds)
  {
   var matchCenter = GrainFactory.GetGrain<IPkMatchGrain>(0);

   //创建房间
   UInt64 roomUuid = (UInt64)UuidHelp.RandomUuidLong();
   //构建房间信息
   List<GameLib.stRoomRoleItem> lst = new List<GameLib.stRoomRoleItem>();
   foreach (var pid in lstPlayerIds)
   {
    var player = GrainFactory.GetGrain<IPlayerGrain>(pid.ToString());
    var playerRankRace = GrainFactory.GetGrain<IPlayerRankRaceGrain>(pid.ToString());
    // Each human gets the new room uuid, and their current race rank position overwrites
    // raceTotalPosition on the room item.
    player.EnterRoomState(EGameType.LinkHoldWait, roomUuid, EPlayeModle.Rank);
    var roomRoleItem = await player.GetRoomRoleItem();
    var selfPos = await playerRankRace.GetRaceRankPos(EGameType.LinkHoldWait);
    roomRoleItem.raceTotalPosition = selfPos;
    lst.Add(roomRoleItem);
   }

   List<GameLib.stRoomRoleItem> lst2 = new List<GameLib.stRoomRoleItem>();
   foreach (var pid in lstRobotPlayerIds)
   {
    var player = GrainFactory.GetGrain<IPlayerGrain>(pid.ToString());
    var roomRoleItem = await player.GetRoomRoleItem();
    // Robot entries are forced to online and robot before they join the same list as the humans.
    roomRoleItem.isOffline = false;
    roomRoleItem.isRobot = true;
    lst.Add(roomRoleItem);
   }
   lst.AddRange(lst2);
   lst.Random();

   var roomGrain = GrainFactory.GetGrain<ILinkPkRoomGrain>(roomUuid.ToString());
   // Init is awaited before GetRoomInfo and GetAllRoleInfosAsync are called, so the notice carries
   // the state set up by MatchFirstInit.
   await roomGrain.MatchFirstInit(roomUuid, lst);


   LinkOnlineMatchSuccessNtf nft = new LinkOnlineMatchSuccessNtf();
   nft.roomInfo = await roomGrain.GetRoomInfo();
   nft.mapRoleInfos = await roomGrain.GetAllRoleInfosAsync();
   var task = roomGrain.SendRoomMsg(nft);
  }
 }
}
