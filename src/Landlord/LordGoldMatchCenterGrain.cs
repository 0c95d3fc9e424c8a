/*
 * Matches players into gold-match rooms through a shared gold-match grain (key 0) and the robot
 * home grain (key 0). HandleMatch pairs a caller with a waiting player, or queues the caller when
 * no one waits. A one-second timer pads expired waiters with robots. Both paths end in
 * HandleGoldMatchSuccess, which creates a room grain, initializes it with the players' role items
 * and notifies the room.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureGrains.PlayerGrain;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.LandlordOnline;
using Protocols.GameBox;
using SharpDX;
using StaticData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;

namespace Landlord
{
	public class LordGoldMatchCenterGrain : Grain, ILordGoldMatchCenter
	{
		ILogger logger;
		public LordGoldMatchCenterGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
		{
			this.logger = loggerFactory.CreateLogger<LordGoldMatchCenterGrain>();
		}
		public override async Task OnActivateAsync()
		{
			await base.OnActivateAsync();
			// The first tick runs one second after activation and then every second while the
			// grain stays active.
			RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
		}

		async Task HanlderTimer(object o)
		{
			var lstMatchIds = StaticData.StaticDataMgr.GetInstance().matchConfig.GetMatchIds((uint)401);
			// The loop runs over a copy, so removing entries from lstMatchIds inside it does not
			// disturb the enumeration.
			foreach (uint matchId in lstMatchIds.ToList())
			{
				var itemCount = await GrainFactory.GetGrain<IGoldMatchGrain>(0).GetGamingRobotCount(matchId);
				// A match is dropped from this tick when either robot count returned for it
				// reaches 20.
				if(itemCount.Item2>=20)
				{
					lstMatchIds.Remove(matchId);
				}
				if(itemCount.Item1>=20)
				{
					lstMatchIds.Remove(matchId);
				}
			}
			
			var lstExpireItems = await GrainFactory.GetGrain<IGoldMatchGrain>(0).GetExpirePlayerIds(lstMatchIds);
			foreach (var kv in lstExpireItems)
			{
				if (kv.Value.Count == 0)
				{
					continue;
				}
				var matchConfig = StaticDataMgr.GetInstance().matchConfig.GetConfig(kv.Key);
				if (matchConfig == null)
				{
					continue;
				}
				List<ulong> lstPlayerIds = new List<ulong>();
				lstPlayerIds.AddRange(kv.Value);
				// Requests enough robots to bring the group to two; for example, one expired
				// player asks for 1 robot.
				List<ulong> lstRobots = await GoldMatchHelp.RandomGoldMatchRobots(this.GrainFactory, 2 - lstPlayerIds.Count, matchConfig);
				lstPlayerIds.AddRange(lstRobots);
				// A room is created only when exactly two ids are present; any other count is
				// logged and the waiters are left as they are.
				if(lstPlayerIds.Count== 2)
				{
					HandleGoldMatchSuccess(lstPlayerIds, kv.Key);
				}
				else
				{
					logger.LogWarning($"三人斗地主超时机器人失败,lstPlayerIds.Count={lstPlayerIds.Count}");
				}
				

			}

		}

		
		async Task<List<ulong>> ILordGoldMatchCenter.HandleMatch(ulong accountId, uint matchId)
		{
			var playerGrain = this.GrainFactory.GetGrain<IPlayerGrain>(accountId.ToString());
			var goldMatchGrain = this.GrainFactory.GetGrain<IGoldMatchGrain>(0);
			var lstPlayers = (await goldMatchGrain.GetRoles(matchId,1));
			// With nobody waiting, the caller is queued and put into match state. The calls are
			// started but not awaited, and the notification loop runs over the empty list.
			if (lstPlayers.Count < 1)
			{
				Task task1 = goldMatchGrain.AddPlayer(accountId, matchId);
				Task task2 = playerGrain.EnterMatchState(EGameType.LandDouDiZhuPvpGoldMatch, EPlayeModle.MatchMatch, matchId);
				var ntf = new GoldMatchRoleChangeNtf();
				ntf.currentRoleCount = lstPlayers.Count + 1;
				Task task3 = lstPlayers.WhenAll((playerId) => this.GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).SendMsgToPlayer(ntf));
			}
			else
			{
				lstPlayers.Add(accountId);
				// If every id in the pair, the caller included, is a robot, no room is made: they
				// enter play state and are handed back to the robot home.
				var contains = await this.GrainFactory.GetGrain<IRobotHomeGrain>(0)
					.ContainAll(lstPlayers);
				 
				if (contains)
				{
					Task task1 = lstPlayers.WhenAll(playerId => this.GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).EnterPlayState());
					Task task2 = this.GrainFactory.GetGrain<IRobotHomeGrain>(0).ReturnRobots(lstPlayers);
				}
				else
				{
					this.HandleGoldMatchSuccess(lstPlayers, matchId);
				}
			}
			return lstPlayers;
		}


		/// <summary>
		/// This is async void, so callers cannot await it. The try block logs failures instead of
		/// letting them escape.
		/// </summary>
		async void HandleGoldMatchSuccess(List<ulong> lstPlayerIds, uint matchId)
		{
			try
			{
			var roomId=(ulong)UuidHelp.RandomUuidLong();
			List<stRoomRoleItem> roleItems = new List<stRoomRoleItem>();
			foreach (var playerId in lstPlayerIds)
			{
				var playerGrain = this.GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
				// Entering room state is started but not awaited before the role item is read.
				var task = playerGrain.EnterRoomState(EGameType.LandDouDiZhuPvpGoldMatch, roomId,EPlayeModle.MatchMatch);
				var roleItem = await playerGrain.GetRoomRoleItem();
				var isRobot = await this.GrainFactory.GetGrain<IRobotHomeGrain>(0).Contains(playerId);
				if (isRobot)
				{
					roleItem.isOffline = false;
					roleItem.bInRobotHome = true;
				}
				roleItems.Add(roleItem);
			}
			// Shuffles role items so that seat order does not follow arrival order.
			roleItems.Random();

			var config = new RoomConfig
			{
				eRoomType = ERoomType.MatchPvp,
				matchid = matchId
			};

			var matchConfig = StaticData.StaticDataMgr.GetInstance().matchConfig.GetConfig(matchId);
			if (matchConfig != null)
			{
				// Without a match config the room keeps RoomConfig's default bottom gold.
				config.bottomGold = matchConfig.f_bottom_score;
			}

			var roomIGrain = this.GrainFactory.GetGrain<ILandlordPkRoomGrain>(roomId.ToString());
			// The room must be initialized before its info and role infos are read for the
			// notification.
			await roomIGrain.FirstInit(roomId, roleItems, config);

			var ntf = new LandlordGoldMatchSuccessNtf();

			var roomInfo = await roomIGrain.GetRoomInfo();
			ntf.roomInfo = roomInfo;
			ntf.mapRoleInfos = await roomIGrain.GetAllRoleInfosAsync();

			var _ = roomIGrain.SendRoomMsg(ntf);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, $"HandleGoldMatchSuccess failed, matchId={matchId}");
			}
		}
	}
}
