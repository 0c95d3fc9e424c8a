/*
 * Runs matchmaking for two-seat MJQueShen gold matches. A grain timer fires every second. It asks
 * the shared IGoldMatchGrain (key 0) for expired player ids in each configured match, fills the
 * empty seats with robots and opens a room. HandleMatch handles an arriving account: it queues the
 * account if the match has no ids in the Gaming state, and otherwise pairs it with the listed ids.
 * Both paths end in HandleGoldMatchSuccess, which creates a room grain keyed by a random id, seats
 * the roles in shuffled order and broadcasts the success notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Orleans;
using Orleans.Runtime;
using AdventureGrainInterfaces;
using GameLib;
using Protocols;
using Protocols.MJQueShen;
using AdventureService;
using Microsoft.Extensions.Logging;
using Utility;
using MJQueShen;
using PlayerGrain = AdventureGrainInterfaces.PlayerGrain;

namespace MJQueShen
{
	public class MJQueShenGoldMatchCenterGrain : Orleans.Grain, IMJQueShenGoldMatchCenter
	{
		private readonly ILogger logger;
		public MJQueShenGoldMatchCenterGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
		{
			this.logger = loggerFactory.CreateLogger<MJQueShenGoldMatchCenterGrain>();
		}

		public override async Task OnActivateAsync()
		{
			await base.OnActivateAsync();
			//监听玩家状态变化
			base.RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
		}

		private async Task HanlderTimer(object o)
		{
			//心跳功能，
			//检测机器人数量,如果满足条件,开始开局
			//超时开局
			List<uint> lstMatchIds = StaticData.StaticDataMgr.GetInstance().matchConfig.GetMatchIds((uint)EGameType.MJQueShen);
			// Iterates a copy so matches can be removed from lstMatchIds inside the loop. A match
			// is dropped when either count in the returned pair reaches 20, so its expired players
			// are not filled with robots on this tick.
			foreach (uint matchId in lstMatchIds.ToList())
			{
				var itemCount = await GrainFactory.GetGrain<IGoldMatchGrain>(0).GetGamingRobotCount(matchId);
				if (itemCount.Item2 >= 20)
				{
					lstMatchIds.Remove(matchId);
				}
				if (itemCount.Item1 >= 20)
				{
					lstMatchIds.Remove(matchId);
				}
			}
			// Result maps each remaining matchId to its expired player ids; empty lists and
			// matches without a config are skipped below.
			Dictionary<uint, List<ulong>> lstExpireItems = await GrainFactory.GetGrain<IGoldMatchGrain>(0).GetExpirePlayerIds(lstMatchIds);

			foreach (KeyValuePair<uint, List<ulong>> item in lstExpireItems)
			{
				if (item.Value.Count == 0)
				{
					continue;
				}
				var matchConfig = StaticData.StaticDataMgr.GetInstance().matchConfig.GetConfig(item.Key);
				if (matchConfig == null)
				{
					continue;
				}
				List<ulong> lstPlayerIds = new List<ulong>();
				lstPlayerIds.AddRange(item.Value);
				// Asks for 2 minus the waiting count: one waiting player gets one robot, two get
				// none.
				var lstRobots = await GoldMatchHelp.RandomGoldMatchRobots(GrainFactory, 2 - lstPlayerIds.Count, matchConfig);
				lstPlayerIds.AddRange(lstRobots);
				// A room is opened only when exactly two ids are gathered; a shortfall is logged
				// instead.
				if (lstPlayerIds.Count == 2)
				{
					// HandleGoldMatchSuccess is async void, so the timer does not wait for room
					// creation.
					HandleGoldMatchSuccess(lstPlayerIds, item.Key);
				}
				else
				{
					logger.LogWarning($"二人雀神超时机器人失败,lstPlayerIds.Count={lstPlayerIds.Count}");
				}
			}
		}

		/// <summary>
		/// 输入玩家账号ID,匹配玩家
		/// 输出所有匹配的玩家
		/// </summary>
		/// <param name="accountId"></param>
		/// <param name="matchId"></param>
		/// <returns></returns>
		async Task<List<ulong>> IMJQueShenGoldMatchCenter.HandleMatch(ulong accountId, uint matchId)
		{
			var playerGrain = GrainFactory.GetGrain<PlayerGrain.IPlayerGrain>(accountId.ToString());
			var goldGrain = GrainFactory.GetGrain<IGoldMatchGrain>(0);

			// When no ids are in the Gaming state, the caller is queued and put into match state,
			// and the returned list stays empty.
			List<ulong> lstPlayerId = await goldGrain.GetRoles(matchId, (int)GameLib.EGameMatchState.Gaming);
			if (lstPlayerId.Count < 1)
			{
				//如果没有脚色,把玩家添加进来
				await goldGrain.AddPlayer(accountId, matchId);
				await playerGrain.EnterMatchState(EGameType.MJQueShen, EPlayeModle.Nomal, matchId);
			}
			else
			{
				//如果发现机器人正在对局,让机器人离开
				lstPlayerId.Add(accountId);
				// The check covers the caller's id as well as the listed ones; when it passes,
				// every id is moved to play state before the ids are returned to the robot home.
				bool bContainRobot = await GrainFactory.GetGrain<IRobotHomeGrain>(0).ContainAll(lstPlayerId);
				if (bContainRobot)
				{
					await lstPlayerId.WhenAll(playerId => GrainFactory.GetGrain<PlayerGrain.IPlayerGrain>(playerId.ToString()).EnterPlayState());
					await GrainFactory.GetGrain<IRobotHomeGrain>(0).ReturnRobots(lstPlayerId);
				}
				else
				{
					HandleGoldMatchSuccess(lstPlayerId, matchId);
				}
			}
			// Returns the empty list when the caller was queued, otherwise the listed ids plus the
			// caller.
			return lstPlayerId;
		}

		/// <summary>
		/// 给玩家分配房卡
		/// 给玩家分配桌子
		/// 
		/// 给玩家发送取房卡的ntf
		/// </summary>
		/// <param name="lstPlayerIds"></param>
		/// <param name="matchid"></param>
		private async void HandleGoldMatchSuccess(List<ulong> lstPlayerIds, uint matchid)
		{
			try
			{
			// The random id is both the room number and the room grain key.
			ulong nRoomId = (ulong)UuidHelp.RandomUuidLong();
			List<stRoomRoleItem> lstRobleItems = new List<stRoomRoleItem>();

			foreach (var item in lstPlayerIds)
			{
				var playerPrx = GrainFactory.GetGrain<PlayerGrain.IPlayerGrain>(item.ToString());
				// Returning here ends the method without creating a room.
				if (playerPrx == null)
				{
					return;
				}
				var taskEnter = playerPrx.EnterRoomState(Protocols.EGameType.MJQueShen, nRoomId, EPlayeModle.Nomal);
				var roleItem = await playerPrx.GetRoomRoleItem();
				// Members of the robot home are sent to the room as online and flagged
				// bInRobotHome.
				var isOffline = await GrainFactory.GetGrain<IRobotHomeGrain>(0).Contains(item);
				if (isOffline == true) {
					roleItem.isOffline = false;
					roleItem.bInRobotHome = true;
				}
				lstRobleItems.Add(roleItem);
			}

			var matchConfig = StaticData.StaticDataMgr.GetInstance().matchConfig.GetConfig(matchid);
			if (matchConfig == null)
			{
				return;
			}

			//随机打乱玩家顺序
			lstRobleItems.Random();
			//初始化房间
			RoomConfig roomConfig = new RoomConfig();
			roomConfig.eRoomType = ERoomType.Speed;
			roomConfig.matchid = matchid;
			roomConfig.bottomGold = matchConfig.f_bottom_score;
			var roomPrx = GrainFactory.GetGrain<IMJQueShenRoomGrain>(nRoomId.ToString());
			// FirstInit is awaited before the room info and role infos are read, so the
			// notification carries the seated roles.
			await roomPrx.FirstInit(nRoomId, lstRobleItems, roomConfig);

			MJQueShenGoldMatchSuccessNtf ntf = new MJQueShenGoldMatchSuccessNtf();
			ntf.roomInfo = await roomPrx.GetRoomInfo();
			ntf.mapRoleInfos = await roomPrx.GetAllRoleInfosAsync();

			var taskSend = roomPrx.SendRoomMsg(ntf);
			}
			catch (Exception ex)
			{
				// An async void method gives callers no task to observe, so failures are logged
				// here.
				logger.LogError(ex, $"二人雀神匹配成功处理异常,matchid={matchid}");
			}
		}
	}
}
