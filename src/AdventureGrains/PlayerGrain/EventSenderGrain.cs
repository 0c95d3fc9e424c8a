/*
 * Routes game events to the grains that keep rankings, statistics, races, invite rewards, match
 * queues and rooms. Each SendEvent overload takes one event type and looks up its target grains.
 * Global grains use the fixed key 0; others are keyed by the player, race or room id as a string.
 * Most overloads await each call in turn, so a failing call ends the handler and the later calls
 * are skipped. The race handler and the reward steps of the win handler instead start calls
 * without awaiting them. The grain keeps no state of its own between events apart from its logger.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Protocols;
using Protocols.GameBox;
using ServerLib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utility;

namespace AdventureGrains.PlayerGrain
{
    /// <summary>
    /// StatelessWorker lets Orleans run several activations of this grain at once, and Reentrant
    /// lets calls interleave at each await. The handlers read and write no fields, so interleaving
    /// does not mix event data; a field added later would be seen by interleaved events on one
    /// activation.
    /// </summary>
    [StatelessWorker]
    [Reentrant]
    public class EventSenderGrain : Grain, IEventSender
    {
        ILogger logger;
        public EventSenderGrain(IGrainActivationContext grainActivationContext, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<EventSenderGrain>();
        }

        #region Race
        /// <summary>
        /// Forwards a settled race round to the race grain that owns it, chosen by raceType and
        /// keyed by raceUuid, and in every case to the global race record grain. The calls are
        /// started but not awaited, so this returns at once and its completed task carries no
        /// result or exception from those grains. A raceType other than InviteRace or GroupRace
        /// reaches only the record grain.
        /// </summary>
        public Task SendEvent(Event.EventRaceRoundSettle ev)
        {
            if(ev.raceType == ERaceType.InviteRace)
            {
                Task pcall = GrainFactory.GetGrain<IInviteRace>(ev.raceUuid.ToString()).HandleEventRaceRoundSettle(ev);
            }
            if (ev.raceType == ERaceType.GroupRace)
            {
                Task pcall = GrainFactory.GetGrain<IGroupRace>(ev.raceUuid.ToString()).HandleEventRaceRoundSettle(ev);
            }

            Task call = GrainFactory.GetGrain<IRaceRecord>(0).HandleEventRaceRoundSettle(ev);
            return Task.CompletedTask;
        }
        #endregion
        #region OnlineData
        /// <summary>
        /// Passes the role id and amount to the help grain's three-level rebate handler, tagging
        /// the change with the TytCTVerifyRebate change type.
        /// </summary>
        public async Task SendEvent(Event.EventRoleGoldThreeRebate ev)
        {
            await GrainFactory.GetGrain<IHelpGrain>(0).OnRoleCurrencyThreeRebate(ev.roleid,ev.money,ETusdChangeType.TytCTVerifyRebate);
        }
        /// <summary>
        /// The rank update comes first and uses the role's gold total after the change
        /// (currentGold). The data center then gets the delta (changeGold), the new total, and
        /// whether the gold came through an invite.
        /// </summary>
        public async Task SendEvent(Event.EventRoleAddGold ev)
        {
            await GrainFactory.GetGrain<IRank>(0).ChangeScore(ERankid.RankJeton, ev.roleid, ev.currentGold);
            await GrainFactory.GetGrain<IDataCenter>(0).OnRoleAddGold(ev.roleid, ev.bInvite, ev.changeGold, ev.currentGold);        
        }
        /// <summary>
        /// Same order as the add-gold handler: the rank takes the new total, then the data center
        /// records the removed amount and new total; no invite flag is passed.
        /// </summary>
        public async Task SendEvent(Event.EventRoleDelGold ev)
        {
            await GrainFactory.GetGrain<IRank>(0).ChangeScore(ERankid.RankJeton, ev.roleid, ev.currentGold);
            await GrainFactory.GetGrain<IDataCenter>(0).OnRoleDelGold(ev.roleid, ev.changeGold, ev.currentGold);

        }
        public async Task SendEvent(Event.EventSystemBackWaterGold ev)
        {
            await GrainFactory.GetGrain<IDataCenter>(0).OnSystemBackWaterGold(ev.type,ev.gold);
        }
        
        public async Task SendEvent(Event.EventGameStartSuccess ev)
        {
            await GrainFactory.GetGrain<IDataCenter>(0).OnGameStartSuccess(ev.gameType);
        }
        /// <summary>
        /// A new role is counted in the daily, weekly and all-time registration sets, then given a
        /// maximum score of 0 in eight PK game rankings. Calls run one after another; if one
        /// throws, the remaining ones are not made.
        /// </summary>
        public async Task SendEvent(Event.EventCreateRole ev)
        {
            await GrainFactory.GetGrain<IDataCenter>(0).AddDayRegRoleId(ev.roleid);
            await GrainFactory.GetGrain<IDataCenter>(0).AddWeekRegRoleId(ev.roleid);
            await GrainFactory.GetGrain<IDataCenter>(0).AddTotalRegRoleId(ev.roleid);

            // Only the eight game types below are seeded; games such as MJQueShen or
            // RedpacketDemining get no entry here.
            await GrainFactory.GetGrain<IRank>(0).ChangeMaxScore(EGameType.FlyBirdPk, ev.roleid, 0);
            await GrainFactory.GetGrain<IRank>(0).ChangeMaxScore(EGameType.GobangPk, ev.roleid, 0);
            await GrainFactory.GetGrain<IRank>(0).ChangeMaxScore(EGameType.TetrisPk, ev.roleid, 0);
            await GrainFactory.GetGrain<IRank>(0).ChangeMaxScore(EGameType.ChineseChessPk, ev.roleid, 0);


            await GrainFactory.GetGrain<IRank>(0).ChangeMaxScore(EGameType.LandlordPk, ev.roleid, 0);
            await GrainFactory.GetGrain<IRank>(0).ChangeMaxScore(EGameType.StarlistPk, ev.roleid, 0);

            await GrainFactory.GetGrain<IRank>(0).ChangeMaxScore(EGameType.LinkPk, ev.roleid, 0);
            await GrainFactory.GetGrain<IRank>(0).ChangeMaxScore(EGameType.FingerPk, ev.roleid, 0);

        }
        #endregion
        #region OneDayActiveRoles
        public async Task SendEvent(Event.EventOneDayActiveRoles ev)
        {
            #region 用户数量统计
            // For every role in setRoles the data center gets three calls (day, week and total),
            // so a set of 100 roles makes 300 sequential awaited calls; an empty set makes none.
            foreach (var roleId in ev.setRoles)
            {
                await GrainFactory.GetGrain<IDataCenter>(0).AddDayActiveRoleId(roleId);
                await GrainFactory.GetGrain<IDataCenter>(0).AddWeekActiveRoleId(roleId);
                await GrainFactory.GetGrain<IDataCenter>(0).AddTotalActiveRoleId(roleId);
            }
            #endregion
        }
        #endregion 
        #region 对战匹配次数
        /// <summary>
        /// Rewards the inviter of a player who has won enough gold-match games. The player's win
        /// counter is raised first, so every call counts a win even when no reward follows. The
        /// reward needs three things: a nonzero inviter, a clear "inviter already paid" flag on the
        /// player, and a win count at or above the configured threshold.
        /// </summary>
        public async Task SendEvent(EventWinGoldMatchGame ev)
        {
            Task task;
            IPlayerAttributeGrain playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(ev.playerId.ToString());
            // The returned count is the value compared against the configured threshold below.
            int count = await GrainFactory.GetGrain<IPlayerMineGrain>(ev.playerId.ToString()).AddFreeWinCount();

            // An inviter id of 0 is treated as no inviter, and the handler ends after only the win
            // count was raised.
            ulong directlyInviterid = await GrainFactory.GetGrain<IPlayerInviteGrain>(ev.playerId.ToString()).GetInviteSelfRoleId();
            if (directlyInviterid == 0)
                return;
            if (await GrainFactory.GetGrain<IPlayerMineGrain>(ev.playerId.ToString()).IsInviterRecvRmbRedPackage())
                return;
            // With a configured InviteRedPackageRmbWinCount of 3, counts 1 and 2 return here and
            // the third win goes on to pay the reward.
            if (count < StaticData.StaticDataMgr.GetInstance().xmlData.awardConfig.InviteRedPackageRmbWinCount)
                return;

            // Setting the flag, adding the 50-unit red package and recording the output are all
            // started without awaiting. Because task is overwritten each time, failures of these
            // calls are not seen by this method, and nothing here waits for the flag to be stored.
            task = GrainFactory.GetGrain<IPlayerMineGrain>(ev.playerId.ToString()).SetInviterRecvRmbRedPackage();
            task = GrainFactory.GetGrain<IPlayerActivityGrain>(directlyInviterid.ToString()).AddRmbRedPackage(50);
            task = GrainFactory.GetGrain<IDataCenter>(0).RecordOutputRedpacketRMB(50);

            // An online inviter gets the notification pushed at once. An offline one gets an item
            // stored through the activity grain instead, flagged as the inviter side (true), with
            // the same amount and the player's nickname.
            if (await GrainFactory.GetGrain<IPlayerGrain>(directlyInviterid.ToString()).IsOnine())
            {
                GameBoxRmbRedPackageNtf ntf = new GameBoxRmbRedPackageNtf();
                ntf.bInvitor = true;
                ntf.awardCount = 50;
                ntf.nickName = await playerAttribute.GetNickName();
                task = GrainFactory.GetGrain<IPlayerGrain>(directlyInviterid.ToString()).SendMsgToPlayer(ntf);
            }
            else
            {
                task = GrainFactory.GetGrain<IPlayerActivityGrain>(directlyInviterid.ToString()).AddRmbNtfItem(true, 50, await playerAttribute.GetNickName());
            }
            //通知
            string InviterName = await GrainFactory.GetGrain<IPlayerAttributeGrain>(directlyInviterid.ToString()).GetNickName();
            // Both names are read for the broadcast notice; the player's nickname is fetched again
            // even though it may have been read above.
            string playerName = await playerAttribute.GetNickName();
            // Formats 0.5 with two decimals and appends the yuan sign, giving the text "0.50元";
            // this text is fixed and does not follow the 50 passed above.
            string awardRmb = (0.5f).ToString("f2")+"元";
            // The friend-invite notice to the message center is also started without awaiting; the
            // last text argument is an empty string.
            task = GrainFactory.GetGrain<IMsgCenter>(0).SendNotice(ENoticeType.ENT_FriendRmbInvite, InviterName, playerName,awardRmb, "");
            
        }
        #endregion
        #region 玩家游戏
        /// <summary>
        /// 开始游戏
        /// </summary>
        /// <returns></returns>
        public async Task SendEvent(EventPlayGameRoles ev)
        {
            // The game name is resolved once and used as the key for both the player count and the
            // per-player play record. For each role in setTotalRoles the steps are awaited in
            // order. First the role is added to the game's player set in the data center. The
            // player count is raised when GetFirstPlay returns false for this game, and the play
            // is recorded on the attribute grain. Finally the direct inviter, if any, is told.
            var gameName = ev.gameType.GetGameName();
            foreach (var playerId in ev.setTotalRoles)
            {
                var player = GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString());
                await GrainFactory.GetGrain<IDataCenter>(0).AddGamePlayRoles(ev.gameType, playerId);
                if (!await GrainFactory.GetGrain<IPlayerRankRaceGrain>(playerId.ToString()).GetFirstPlay(ev.gameType))
                {
                    await GrainFactory.GetGrain<IPlayerCountGrain>(0).AddPlayerCount(gameName,ev.playeModle);
                }
                //修改游戏次数
                await GrainFactory.GetGrain<IPlayerAttributeGrain>(playerId.ToString()).RecordPlayGame(gameName);

                //直接邀请人玩游戏了
                ulong directlyInviterid = await GrainFactory.GetGrain<IPlayerInviteGrain>(playerId.ToString()).GetInviteSelfRoleId();
                // Players without an inviter skip only the last step, and the loop moves on to the
                // next player.
                if (directlyInviterid == 0)
                    continue;
                // The call goes to the inviter's invite grain with the invited player's id, so one
                // game can reach several inviters when several invited players start it together.
                await GrainFactory.GetGrain<IPlayerInviteGrain>(directlyInviterid.ToString()).DirectlyRolePlayHandler(playerId);
            }
        }
        #endregion

        #region 在线离线
        /// <summary>
        /// Marks the account online with the online-players grain and the data center. If the
        /// player grain reports a room state, the reconnect and client IP are forwarded to the room
        /// grain for the event's game type. Each game type has its own room interface, so the type
        /// picks the interface and roomUuid is the key. A roomUuid of 0, or a game type not listed
        /// below such as HundredCattle, results in no room call.
        /// </summary>
        public async Task SendEvent(Event.EventRoleOnline ev)
        {
            await GrainFactory.GetGrain<IOnlinePlayersGrain>(0).OnPlayerOnline(ev.accountId);
            await GrainFactory.GetGrain<IDataCenter>(0).OnRoleOnline();
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(ev.accountId.ToString());
            // The room state is read from the player grain, not taken from the event, so an event
            // carrying a roomUuid for a player not in a room only updates the online counters.
            if (await player.IsInRoomState())
            {
                if (ev.gameType == EGameType.FlyBirdPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        IFlyBirdPkRoomGrain room = GrainFactory.GetGrain<IFlyBirdPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
	            if (ev.gameType == EGameType.TetrisPk)
	            {
		            if (ev.roomUuid != 0)
		            {
			            var room = GrainFactory.GetGrain<ITetrisPkRoomGrain>(ev.roomUuid.ToString());
			            await room.OnRoleOnline(ev.accountId, ev.clientIp);
		            }
	            }
				if (ev.gameType == EGameType.GobangPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IGobangPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
                if (ev.gameType == EGameType.LandlordPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<ILandlordPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
                if (ev.gameType == EGameType.ChineseChessPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IChineseChessPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
                if (ev.gameType == EGameType.LinkPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<ILinkPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
                if (ev.gameType == EGameType.StarlistPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IStarlistPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
                if (ev.gameType == EGameType.FingerPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IFingerPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
                if (ev.gameType == EGameType.MJQueShen)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IMJQueShenRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
                if (ev.gameType == EGameType.MJXueLiu)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IMJXueLiuRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
                if (ev.gameType == EGameType.ThreeLandlordPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IThreeLandlordRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
                if (ev.gameType == EGameType.RedpacketDemining)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IRedpacketDeminingRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOnline(ev.accountId, ev.clientIp);
                    }
                }
            }

        }

        /// <summary>
        /// Handles a disconnect the way the online handler handles a reconnect. The account leaves
        /// the online-players set, is removed from the match queues if still matching, and its room
        /// is told by game type and roomUuid. Unlike the online handler, the data center is not
        /// called and HundredCattle rooms are handled.
        /// </summary>
        public async Task SendEvent(Event.EventRoleOffline ev)
        {
            await GrainFactory.GetGrain<IOnlinePlayersGrain>(0).OnPlayerOffline(ev.accountId);
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(ev.accountId.ToString());
            // Removal runs on both the PK and gold match grains without checking which queue holds
            // the player.
            if (await player.IsInMatchState())
            {
                IPkMatchGrain pkMatchGrain = GrainFactory.GetGrain<IPkMatchGrain>(0);
                await pkMatchGrain.RemovePlayer(ev.accountId);
                IGoldMatchGrain goldMatchGrain = GrainFactory.GetGrain<IGoldMatchGrain>(0);
                // The returned list is used as the set of players to notify, and its count becomes
                // currentRoleCount; a list of three ids sends three notices, each carrying 3.
                List<ulong> players = await goldMatchGrain.RemovePlayer(ev.accountId);
                GoldMatchRoleChangeNtf ntf = new GoldMatchRoleChangeNtf();
                ntf.currentRoleCount = players.Count;
                // The WhenAll result is awaited before the room check below runs; every id
                // receives the same notice object.
                await players.WhenAll(async playerId =>
                {
                    await GrainFactory.GetGrain<IPlayerGrain>(playerId.ToString()).SendMsgToPlayer(ntf);
                });
            }
            // Match and room checks are independent, so a player in both states is handled by both
            // blocks, match first.
            if (await player.IsInRoomState())
            {
                if (ev.gameType == EGameType.FlyBirdPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IFlyBirdPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if ( ev.gameType == EGameType.TetrisPk)
	            {
		            if (ev.roomUuid != 0)
		            {
                        var room = GrainFactory.GetGrain<ITetrisPkRoomGrain>(ev.roomUuid.ToString());
			            await room.OnRoleOffline(ev.accountId);
		            }
	            }
				if (ev.gameType == EGameType.GobangPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<IGobangPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if (ev.gameType == EGameType.LandlordPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        var room = GrainFactory.GetGrain<ILandlordPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if (ev.gameType == EGameType.ChineseChessPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        IChineseChessPkRoomGrain room = GrainFactory.GetGrain<IChineseChessPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if (ev.gameType == EGameType.LinkPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        ILinkPkRoomGrain room = GrainFactory.GetGrain<ILinkPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if (ev.gameType == EGameType.StarlistPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        IStarlistPkRoomGrain room = GrainFactory.GetGrain<IStarlistPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if (ev.gameType == EGameType.FingerPk)
                {
                    if (ev.roomUuid != 0)
                    {
                        IFingerPkRoomGrain room = GrainFactory.GetGrain<IFingerPkRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if (ev.gameType == EGameType.MJQueShen)
                {
                    if (ev.roomUuid != 0)
                    {
                        IMJQueShenRoomGrain room = GrainFactory.GetGrain<IMJQueShenRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if (ev.gameType == EGameType.MJXueLiu)
                {
                    if (ev.roomUuid != 0)
                    {
                        IMJXueLiuRoomGrain room = GrainFactory.GetGrain<IMJXueLiuRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if (ev.gameType == EGameType.ThreeLandlordPk)
                {
                    if (ev.roomUuid != 0)
                    {
	                    IThreeLandlordRoomGrain room = GrainFactory.GetGrain<IThreeLandlordRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                // HundredCattle rooms get only an offline call; the online handler has no branch
                // for them.
                if (ev.gameType == EGameType.HundredCattle)
                {
                    if (ev.roomUuid != 0)
                    {
                        IHundredCattleRoomGrain room = GrainFactory.GetGrain<IHundredCattleRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
                if (ev.gameType == EGameType.RedpacketDemining)
                {
                    if (ev.roomUuid != 0)
                    {
                        IRedpacketDeminingRoomGrain room = GrainFactory.GetGrain<IRedpacketDeminingRoomGrain>(ev.roomUuid.ToString());
                        await room.OnRoleOffline(ev.accountId);
                    }
                }
            }

        }
        #endregion
    }
}
