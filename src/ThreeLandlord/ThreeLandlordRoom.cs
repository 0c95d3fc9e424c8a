/*
 * Runs one three-player landlord card game room. It seats the players, waits for every client to
 * finish loading, then deals, runs the calling and robbing for the landlord, the doubling, and the
 * turn-by-turn card play. Client actions arrive through the OnClient methods, which look up the
 * role, update its roleState and the shared roundInfo, notify the other roles and pass the turn to
 * NextRole. Settle runs in a fixed order: mark roles settled, compute and cap scores, send
 * results, report race and gold outcomes, then let every role leave and set IsClose. Grains from
 * GrainFactory handle gold balances, matchmaking, events and notices outside the room.
 */
using GameLib;
using Protocols;
using Protocols.GameBox;
using Protocols.ThreeLandlord;
using StaticData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using HelpAsset.ThreeLandlord;
using Log;
using Orleans;
using ProtoBuf;
using Utility;
using Microsoft.Extensions.Logging;

namespace ThreeLandlord
{
    /// <summary>
    /// Only members tagged with ProtoMember are serialized with the room; GrainFactory, logger and
    /// IsClose are not, and the first two come only from the constructor.
    /// </summary>
    [ProtoContract]
    public class ThreeLandlordRoom
    {
        IGrainFactory GrainFactory;
        ILogger logger;

        /// <summary>
        /// A value of zero is what IsNull treats as "no room".
        /// </summary>
        [ProtoMember(1)]
        public ulong roomUuid { get; set; } = 0;
        /// <summary>
        /// Roles are kept in the order they were added, which follows the shuffled player list in
        /// FirstInit; the first entry is always the one asked to call the landlord after each deal.
        /// </summary>
        [ProtoMember(2)]
        public List<ThreeLandlordRole> lstRoles = new List<ThreeLandlordRole>();
        [ProtoMember(3)]
        public RoomConfig config = new RoomConfig();
        [ProtoMember(4)]
        public stDismissInfo dismissInfo = new stDismissInfo();
        [ProtoMember(5)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();
        /// <summary>
        /// Free seats, filled by InitSeats and drawn one at a time by GetOneSeat as roles are
        /// added.
        /// </summary>
        [ProtoMember(6)]
        public List<ESeatPosition> poolSeats = new List<ESeatPosition>();
        /// <summary>
        /// Reset in FirstInit; CollectGameData measures the game's length in seconds from this
        /// value.
        /// </summary>
        [ProtoMember(7)]
        public DateTime startTime = DateTime.Now;

        /// <summary>
        /// Set only at the end of RoomClose, after every role has been sent through the leave
        /// handling.
        /// </summary>
        public bool IsClose = false;

        public ThreeLandlordRoom(IGrainFactory GrainFactory, ILogger logger)
        {
            this.GrainFactory = GrainFactory;
            this.logger = logger;
        }

        /// <summary>
        /// Takes the players off the gold match gaming list, runs the per-role leave handling, then
        /// marks the room closed. RoomRoleIds builds a new list, so the loop walks a snapshot even
        /// if a role's leave handling changes lstRoles.
        /// </summary>
        async Task RoomClose()
        {
            GrainFactory.GetGrain<IGoldMatchGrain>(0).DelGamingPlayers(RoomRoleIds);
            foreach (var VARIABLE in RoomRoleIds)
            {
                // HandleLeaveRoomInternal returns at once in race rooms, so there the loop only
                // ends in IsClose being set.
                await HandleLeaveRoomInternal(VARIABLE);
            }
            IsClose = true;
        }
        /// <summary>
        /// True only while roomUuid still has its default of zero.
        /// </summary>
        public bool IsNull()
        {
            if (roomUuid == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a new list on every read, so callers can iterate it while roles are removed.
        /// </summary>
        public List<ulong> RoomRoleIds
        {
            get
            {
                return lstRoles.Select(item => item.roleid).ToList();
            }
        }

        /// <summary>
        /// Seats must exist before any AddRole, because each AddRole draws from poolSeats; the
        /// player first in the list after Random() gets the lowest seat. The robot card-change
        /// chance is then loaded: gold matches take Item4 of the global gold info, races take the
        /// difficulty row whose level equals config.robotDifficulty. If no row matches,
        /// robotChangeCardPercent keeps its value.
        /// </summary>
        public async Task FirstInit(List<stRoomRoleItem> lstPlayerItems)
        {
            lstPlayerItems.Random();
            startTime = DateTime.Now;
            ///确定三个座位的位置
            InitSeats();
            
            ///依次把玩家放入房间
            foreach (var item in lstPlayerItems)
            {
                AddRole(item.playerId, item.nickName, item.isRobot, item.raceTotalPosition, item.bInRobotHome);
                // Registers each player with the gold match grain under the room's match id,
                // including whether they are in the robot home.
                var task = GrainFactory.GetGrain<IGoldMatchGrain>(0).AddGamingPlayer(item.playerId,config.matchid, item.bInRobotHome);
            }

            if (config.bGoldMatch)
            {
                var data = await GrainFactory.GetGrain<IGlobalThingsGrain>(0).GetThreeLandlordGoldInfo();
                roundInfo.robotChangeCardPercent = data.Item4;
            }else if (config.bRace)
            {
                var lstDifficulty = await GrainFactory.GetGrain<IGlobalThingsGrain>(0).GetThreeLandlordDifficultyItems();
                var item= lstDifficulty.Find(difficulty => difficulty.level == config.robotDifficulty);
                if (item != null)
                {
                    roundInfo.robotChangeCardPercent = item.changeCardPercent;
                }
            }
        }

        ///玩家加入成功处理完之后
        public void PostInit(List<stRoomRoleItem> lstPlayerItems)
        {
            // Offline players are put under management, and their load is marked finished right
            // away, so the round can start without their client. Players with no role in the room
            // are skipped.
            foreach (var item in lstPlayerItems)
            {
                var role = GetRole(item.playerId);
                if(role == null)
                    continue;
                role.isOffline = item.isOffline;
                if (item.isOffline)
                {
                    role.bManaged = true;
                    OnClientLoadFinish(item.playerId);
                }
            }
        }

        /// <summary>
        /// Awaits the roles one after another; TryAdd keeps the first entry if two roles share a
        /// roleid.
        /// </summary>
        public async Task<Dictionary<ulong, stRoleItem>> GetAllRoleInfosAsync()
        {
            Dictionary<ulong, stRoleItem> mapResults = new Dictionary<ulong, stRoleItem>();
            foreach (var role in lstRoles)
            {
                
                var item = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid, item);
            }
            return mapResults;
        }

        public void OnRoleOffline(ulong playerId)
        {
            ///向房间里的所有玩家发送一个某人下线的消息
            var ntf = new RoomRoleOnlineOfflineNtf()
            {
                roleid = playerId,
                bOnline = false,
                clientIp = "",
            };
            // The notice goes to everyone except the player who dropped.
            SendRoomMsgEx(playerId, ntf);

            ///修改斗地主的机器人状态
            var role = GetRole(playerId);
            if (role == null)
                return;
            // An offline role is always put under management. In race or gold rooms a role still
            // loading is counted as loaded, so IsAllRoleOverLoad can become true. If both flags
            // were set, the second call returns early because the role is no longer in the load
            // state.
            role.isOffline = true;
            role.bManaged = true;
            if(config.bRace)
            {
                if (role.IsLoadState)
                    OnClientLoadFinish(role.roleid);
            }
            if(config.bGoldMatch)
            {
                if (role.IsLoadState)
                    OnClientLoadFinish(role.roleid);
            }
        }

        /// <summary>
        /// Clears the offline and managed flags but leaves roleState as it is; the other players
        /// get the client's IP in the notice.
        /// </summary>
        public void OnRoleOnline(ulong playerId, string clientIp)
        {
            ///向房间里的所有玩家发送一个某人上线的消息
            var ntf = new RoomRoleOnlineOfflineNtf()
            {
                roleid = playerId,
                bOnline = true,
                clientIp = clientIp,
            };
            SendRoomMsgEx(playerId, ntf);

            ///修改斗地主的机器人状态
            var role = GetRole(playerId);
            if (role == null)
                return;
            role.isOffline = false;
            role.bManaged = false;
        }

        /// <summary>
        /// The dismiss countdown is checked first, then each role ticks on a copy of lstRoles, so a
        /// tick that changes the list does not break the loop.
        /// </summary>
        public void OnTick()
        {
            CheckTimerDismiss();
            var lstTempRoles = lstRoles.ToList();
            foreach (var role in lstTempRoles)
            {
                role.OnTick();
            }
        }

        /// <summary>
        /// A vote that is still running when its countdown reaches zero ends as a successful
        /// dismissal, the same result as three agreeing votes.
        /// </summary>
        void CheckTimerDismiss()
        {
            ///需要倒计时投票解散
            if (dismissInfo.bStart)
            {
                if (dismissInfo.RemainSecond() == 0)
                {
                    DismissSuccess();
                }
            }

        }

        /// <summary>
        /// Builds a snapshot from the current state, so it is also valid mid-game (GetRoomInfo uses
        /// it): winRoleId is zero until someone wins. changeGT carries the role's roundInfo.score,
        /// and every role's bottomScore is config.bottomGold.
        /// </summary>
        public stSettleInfo GetSettleInfo()
        {
            stSettleInfo settleInfo = new stSettleInfo();
            settleInfo.winRoleId = roundInfo.winRoleId;

            settleInfo.bSpring = isSpring;
            settleInfo.bRSpring = isRSpring;

            foreach (var role in lstRoles)
            {
                stRoleSettleInfo roleSettleInfo = new stRoleSettleInfo();
                roleSettleInfo.roleid = role.roleid;
                roleSettleInfo.nickName = role.nickName;
                roleSettleInfo.totalScales = role.totalScales;
                roleSettleInfo.bLandlord = role.IsLandlord;
                roleSettleInfo.changeGT = role.roundInfo.score;
                roleSettleInfo.handCards = role.roundInfo.handCards;
                roleSettleInfo.bottomScore = config.bottomGold;
                settleInfo.lstSettleRoles.Add(roleSettleInfo);
            }
            return settleInfo;
        }

        /// <summary>
        /// Sends the current settle snapshot to all roles and closes the room without running
        /// Settle, so no scores are computed and no gold moves on this path.
        /// </summary>
        public void DismissSuccess()
        {
            ThreeLandlordDismissGameSuccessNtf ntf = new ThreeLandlordDismissGameSuccessNtf();
            ntf.bSuccess = true;
            ntf.settleInfo = GetSettleInfo();
            SendRoomMsg(ntf);
            RoomClose();
        }

        /// <summary>
        /// Gives a full picture of the room for a client: all role infos keyed by roleid, config,
        /// bottom cards, the last play, the lord and the seconds left on any dismiss vote.
        /// </summary>
        public RoomInfo GetRoomInfo()
        {
            RoomInfo info = new RoomInfo();
            info.roomUuid = roomUuid;
            foreach (var role in lstRoles)
            {
                var roleInfo = role.roomRoleInfo;
                info.mapRoles.TryAdd(roleInfo.roleid, roleInfo);
            }
            info.config = config;
            info.bottomCards = roundInfo.bottomCards;

            info.settleInfo = GetSettleInfo();
            info.lastOutCardItem = roundInfo.lastOutCardItem;
            info.dismissInfo.remainSecond = dismissInfo.RemainSecond();
            info.lordRoleId = roundInfo.lordRoleId;
            return info;
        }

        /// <summary>
        /// Linear search by player id; returns null for a player not in the room.
        /// </summary>
        public ThreeLandlordRole GetRole(ulong roleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid == roleid)
                {
                    return role;
                }
            }
            return null;
        }

        /// <summary>
        /// All() is true on an empty list, so a room with no roles counts as fully loaded.
        /// </summary>
        public bool IsAllRoleOverLoad
        {
            get
            {
                return lstRoles.All((role) => role.IsOverloadState);
            }
        }

        /// <summary>
        /// Passed as the description text in the spring-win notice sent by SendSettleNotice.
        /// </summary>
        const string str_spring = "春天";
        ///把一号和二号和三号座位分别扔进去
        public void InitSeats()
        {
            // Adds the three seats; calling it again before they are drawn would put duplicate
            // seats in the pool.
            poolSeats.Add(ESeatPosition.first);
            poolSeats.Add(ESeatPosition.second);
            poolSeats.Add(ESeatPosition.third);
        }

        /// <summary>
        /// Always hands out the lowest remaining seat. For example, from a pool of first, second
        /// and third, three calls return first, second and third in turn; a fourth call returns
        /// invalid.
        /// </summary>
        public ESeatPosition GetOneSeat()
        {
            if(poolSeats==null)
                return ESeatPosition.invalid;

            if (poolSeats.Count < 1)
            {
                return ESeatPosition.invalid;
            }
            poolSeats.Sort();
            var pos = poolSeats[0];
            poolSeats.Remove(pos);
            return pos;
        }

        /// <summary>
        /// Init(this) links the role to the room before its fields are set. Every new role starts
        /// in the login state and takes the next free seat, which may be invalid if all three are
        /// taken.
        /// </summary>
        public void AddRole(ulong roleid, string nickname, bool bRobot, int raceTotalPosition, bool bInRobotHome)
        {
            ThreeLandlordRole role = new ThreeLandlordRole(GrainFactory);
            role.Init(this);
            role.roleid = roleid;
            role.nickName = nickname;
            role.roleState = ERoomRoleState.login;
            role.bRobot = bRobot;
            role.direction = GetOneSeat();
            role.bInRobotHome = bInRobotHome;
            lstRoles.Add(role);
        }

        /// <summary>
        /// Sends to every role, including the one whose action caused the message.
        /// </summary>
        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (var role in lstRoles)
            {
                role.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Sends to every role except roleid, used to echo a player's own action to the others
        /// only.
        /// </summary>
        public void SendRoomMsgEx(ulong roleid, ProtoBody msg)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid == roleid)
                    continue;
                role.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Each role first gets its raw score from CalChangeScore. In gold matches a loser can lose
        /// at most their current Tusd, and winners share what was really collected in proportion to
        /// their raw scores. Example: landlord +20, peasants −10 each, one peasant holding 4:
        /// losses are 4 and 10, so realWinGold is 14 and the landlord gets 20/20×14 = 14.
        /// </summary>
        private async Task SettleCalScore()
        {
            foreach (var role in lstRoles)
            {
                role.roundInfo.score = role.CalChangeScore();
            }

            if (config.bGoldMatch)
            {
                double realWinGold = 0;
                var lstLoseRoles =
                    lstRoles.Where(role => role.roundInfo.score < 0);
                foreach (var role in lstLoseRoles)
                {
                    double delGold = -role.roundInfo.score;
                    var currentGold = await GrainFactory
                        .GetGrain<IPlayerAttributeGrain>(role.roleid.ToString()).GetTusd();
                    // Caps the loss at the player's balance, so no one is charged more than they
                    // hold.
                    if (currentGold < delGold)
                    {
                        delGold = currentGold;
                    }
                    role.roundInfo.score = -delGold;
                    realWinGold += delGold;
                }

                var lstWinRoles =
                    lstRoles.Where(role => role.roundInfo.score > 0);

                // Summed from the raw winning scores before any are changed; if no one won, this
                // is zero and the loop below has nothing to run.
                double needWinGold = lstWinRoles.Select(role => role.roundInfo.score).Sum();

                foreach (var role in lstWinRoles)
                {
                    // Second example: two peasants at +10 each and a landlord at −20 who holds 8
                    // gives each peasant 10/20×8 = 4.
                    double gold = role.roundInfo.score / needWinGold * realWinGold;
                    role.roundInfo.score = (gold);
                }
            }
        }

        /// <summary>
        /// Sends the same settle snapshot to each role over a copy of the list, then passes it on
        /// for the gold-match notices.
        /// </summary>
        void SendSettleNtf()
        {
            ThreeLandlordRoundSettleNtf ntf = new ThreeLandlordRoundSettleNtf();
            ntf.settleInfo = GetSettleInfo();
            var lstTempRoles = lstRoles.ToList();
            foreach (var role in lstTempRoles)
            {
                role.SendMsgToClient(ntf);
            }

            SendSettleNotice(ntf.settleInfo);
        }

        /// <summary>
        /// Sends notices only in gold matches. In a spring round only the landlord's entry produces
        /// a notice; otherwise a notice goes out for each winner whose totalScales is 12 or more.
        /// The amount is changeGT with two decimals followed by USDT.
        /// </summary>
        void SendSettleNotice(stSettleInfo settleInfo)
        {
            if(!config.bGoldMatch)
                return;
            foreach (var roleInfo in settleInfo.lstSettleRoles)
            {
                if (settleInfo.bSpring)
                {
                    if (roleInfo.bLandlord)
                    {
                        t_match match = StaticDataMgr.GetInstance().matchConfig.GetConfig(config.matchid);
                        var amout = roleInfo.changeGT.ToString("f2") + "USDT";
                        GrainFactory.GetGrain<IMsgCenter>(0)
                            .SendNotice(ENoticeType.TLandlordSpringWin, roleInfo.nickName, match.f_gamename, str_spring, amout);
                    }
                }
                else
                {
                    if (roleInfo.changeGT > 0 && roleInfo.totalScales >= 12)
                    {
                        t_match match = StaticDataMgr.GetInstance().matchConfig.GetConfig(config.matchid);
                        var amout = roleInfo.changeGT.ToString("f2") + "USDT";
                        GrainFactory.GetGrain<IMsgCenter>(0)
                            .SendNotice(ENoticeType.TLandlordTotalScore, roleInfo.nickName, match.f_gamename, roleInfo.totalScales.ToString(), amout);
                    }
                }
            }
        }

        /// <summary>
        /// Records the start on each role, then sends one game-start event for the landlord game
        /// type.
        /// </summary>
        void RecordGameStart()
        {
            foreach (var role in lstRoles)
            {
                role.RecordGameStart();
            }
            var evt = new Event.EventGameStartSuccess();
            evt.gameType = EGameType.ethreeLandlord;
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
        }

        /// <summary>
        /// The room cost is charged before the deal, and the start is recorded after it.
        /// </summary>
        public void StartNewRound()
        {
            DelRoomCost();
            RefreshShowCard();
            RecordGameStart();
        }

        /// <summary>
        /// Gold matches only: each human is charged bottomGold times the match's backwater
        /// percentage. For example, f_backwater 5 and bottomGold 100 give a charge of 5. Robots are
        /// skipped, and an event records each charge.
        /// </summary>
        void DelRoomCost()
        {
            if (!config.bGoldMatch)
                return;
            var match = StaticDataMgr.GetInstance().matchConfig.GetConfig(config.matchid);
            if (match == null)
                return;
            double backRate = match.f_backwater * 1f / 100f;
            double delGold = config.bottomGold * backRate;
            foreach (var role in lstRoles)
            {
                if (role.bRobot)
                    continue;
                var playerAttributeGrain = GrainFactory.GetGrain<IPlayerAttributeGrain>(role.roleid.ToString());
                playerAttributeGrain.CheckDelTusd(delGold, ETusdChangeType.ThreeLandlordRondRebate);
                Event.EventRoleGoldThreeRebate evt = new Event.EventRoleGoldThreeRebate();
                evt.roleid = role.roleid;
                evt.money = delGold;
                GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
            }
        }

        /// <summary>
        /// The roleid is not used: in race or rank-match rooms any leave settles the whole room at
        /// once; in other rooms the leave does nothing here.
        /// </summary>
        public void HandleLeaveRoom(ulong roleid)
        {
            if (config.bRace || config.bRankMatch)
            {
                Settle();
            }
        }

        /// <summary>
        /// Race rooms return early, so race roles are never sent through the role-level leave
        /// handling.
        /// </summary>
        public async Task HandleLeaveRoomInternal(ulong roleid)
        {
            if (config.bRace)
                return;
            var role = GetRole(roleid);
            if (role != null)
            {
                await role.HandleLeaveRoom();
            }
        }

        /// <summary>
        /// The order matters: roles enter the settle state first, scores are finalized before the
        /// notice that shows them, race and gold results use those scores, and the room closes
        /// last.
        /// </summary>
        public async Task Settle()
        {
            ChangeRoomRoleSettleState();
            await SettleCalScore();
            SendSettleNtf();
            RaceSettle();
            
            await GoldSettle();
            CollectGameData();
            await RoomClose();
        }

        /// <summary>
        /// Race rooms only: reports the landlord's, the lord-up role's and the remaining role's
        /// scores, cut to whole numbers, together with the game's length in whole seconds since
        /// startTime.
        /// </summary>
        void CollectGameData()
        {
            if (!config.bRace)
                return;

            
            int second = (int)(DateTime.Now - startTime).TotalSeconds;

            int landlordScore = 0;
            int landlordUpScore = 0;
            int landlordDownScore = 0;
            foreach (var role in lstRoles)
            {
                if (role.IsLandlord)
                {
                    landlordScore = (int)role.roundInfo.score;
                }
                else if (role.IsLandLordUp)
                {
                    landlordUpScore = (int)role.roundInfo.score;
                }
                else
                {
                    landlordDownScore = (int)role.roundInfo.score;
                }
            }
            GrainFactory.GetGrain<IGameDataCollectGrain>(0).AddThreeLandlordData(landlordScore, landlordUpScore, landlordDownScore, second);
        }

        /// <summary>
        /// Moves every role to the settle state, which RoleIsSettleState then reports as true.
        /// </summary>
        void ChangeRoomRoleSettleState()
        {
            foreach (var role in lstRoles)
            {
                role.roleState = ERoomRoleState.settle;
            }
        }

        /// <summary>
        /// Returns false for a player not in the room.
        /// </summary>
        public bool RoleIsSettleState(ulong playerId)
        {
            var role = GetRole(playerId);
            if(role == null)
                return false;
            return role.IsSettleState;
        }

        /// <summary>
        /// Race rooms only: one event per round, listing each role's score (cut to an int) and
        /// whether that role is the recorded winner.
        /// </summary>
        void RaceSettle()
        {
            if (!config.bRace)
                return;
            Event.EventRaceRoundSettle evt = new Event.EventRaceRoundSettle();
            evt.raceType = config.raceType;
            evt.raceUuid = config.raceUuid;
            evt.roomUuid = this.roomUuid;
            foreach (var role in lstRoles)
            {
                Event.EventRaceRoundSettle.PlayerInfo info = new Event.EventRaceRoundSettle.PlayerInfo();
                info.playerid = role.roleid;
                info.bWin = role.roleid == roundInfo.winRoleId;
                info.score = (int)role.roundInfo.score;
                evt.playerInfoLst.Add(info);
            }
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(evt);
        }

        /// <summary>
        /// Acts only on a role still in the load state, so repeated or late calls do nothing. The
        /// call that moves the last role out of loading starts the round; for example, with three
        /// roles the third finished load triggers the deal.
        /// </summary>
        public void OnClientLoadFinish(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            if (role.IsLoadState == false)
            {
                return;
            }
            role.roleState = ERoomRoleState.overload;
            ///一个人load成功了,向房间里的所有玩家告诉一声
            ThreeLandlordOverLoadNtf ntf = new ThreeLandlordOverLoadNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);
            if (IsAllRoleOverLoad)
            {
                ///所有的玩家都准备就绪了,游戏开始了,
                ///发牌
                StartNewRound();
            }

        }


        /// <summary>
        /// Unknown players are ignored; known ones go through HandleLeaveRoom.
        /// </summary>
        public void OnClientLeaveRoom(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            HandleLeaveRoom(role.roleid);
        }

        /// <summary>
        /// 以下是斗地主的业务逻辑
        /// </summary>

        public ThreeLandlordRole lordRole
        {
            // Looked up from roundInfo.lordRoleId on each read, so it is null until a landlord has
            // been decided.
            get
            {
                var role = GetRole(roundInfo.lordRoleId);
                return role;
            }
        }

        /// <summary>
        /// Zero while there is no landlord.
        /// </summary>
        public int lordScales
        {
            get
            {
                if (lordRole == null)
                    return 0;
                return lordRole.roundInfo.scales;
            }
        }

        /// <summary>
        /// Sums the scales of every role that is not the landlord.
        /// </summary>
        public int peasantScales
        {
            get
            {
                int scales = 0;
                foreach (var role in lstRoles)
                {
                    if (role.IsLandlord == false)
                    {
                        scales += role.roundInfo.scales;
                    }
                }
                return scales;
            }
        }

        /// <summary>
        /// Asks every role to push its total scales to its client.
        /// </summary>
        public void RefreshAllRoleTotalScales()
        {
            foreach (var role in lstRoles)
            {
                role.NotifyTotalScales();
            }
        }

        /// <summary>
        /// Records the choice, idles the role and echoes it to the others, then asks roundInfo for
        /// the outcome. Success: everyone learns the lord and the rob score, the lord takes the
        /// bottom cards, and every role gets the doubling prompt and the remaining card counts.
        /// Fail: the cards are dealt again. Otherwise the next seat is prompted with the bottom
        /// score plus one. Totals are refreshed at the end in every case.
        /// </summary>
        public void OnClientRobLandlord(ulong playerId, bool bRob, EScoreType score)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            roundInfo.AddRobRole(playerId, bRob, score);
            role.roleState = ERoomRoleState.idle;

            ThreeLandlordRobLandlordNtf ntf = new ThreeLandlordRobLandlordNtf();
            ntf.roleid = playerId;
            ntf.bRob = bRob;
            ntf.score = score;
            SendRoomMsgEx(playerId, ntf);
            // The ref argument lets the result check write the landlord's id straight into
            // roundInfo.lordRoleId, which lordRole reads just below.
            var ret = roundInfo.RobLordResultClassis(ref roundInfo.lordRoleId);
            if (ret == ERobLordResult.success)
            {
                ///明确了出现了地主角色
                ///设置倍数
                ThreeLandlordRobLandlordResultNtf ntfRet = new ThreeLandlordRobLandlordResultNtf();
                ntfRet.lordRoleId = roundInfo.lordRoleId;
                ntfRet.bottomScore = roundInfo.robScore;
                SendRoomMsg(ntfRet);
                if (lordRole != null)
                {
                    lordRole.roundInfo.AddHandCards(roundInfo.bottomCards);
                }
                ///倍数广播
                foreach (var end in lstRoles)
                {
                    end.NotifyDoubleScales();
                    end.NotifyRemainCardInfo();
                }
                RefreshAllRoleTotalScales();
                PrintCards();
            }
            else if (ret == ERobLordResult.fail)
            {
                //没有产生地主,需要重新发牌
                RefreshShowCard();
            }
            else
            {
                //继续其他人抢地主
                if (role.NextRole != null)
                    role.NextRole.NotifyRobLandlord(roundInfo.GetBottomScore() + 1);
            }
            RefreshAllRoleTotalScales();
        }

        /// <summary>
        /// Logs each hand at warning level, labelled as robot or human.
        /// </summary>
        void PrintCards()
        {
            foreach (var role in lstRoles)
            {
                if (role.bRobot)
                {
                    LogSys.Warn($"[PrintCards],机器人手牌:" + role.roundInfo.handCards.MembersString());
                }
                else
                {
                    LogSys.Warn($"[PrintCards],真人手牌:" + role.roundInfo.handCards.MembersString());
                }
            }
        }

        /// <summary>
        /// Works like OnClientRobLandlord, but here the choice is echoed before the role is idled,
        /// and any result other than success goes to the next seat. If there is no next seat the
        /// method returns before the decline is counted. Each decline is added to setNotCallLords,
        /// and once that set holds as many players as the room has roles, the cards are dealt
        /// again.
        /// </summary>
        public void OnClientCallLandlord(ulong playerId, bool bCall, EScoreType score)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            ThreeLandlordCallLandlordNtf ntf = new ThreeLandlordCallLandlordNtf();
            ntf.roleid = playerId;
            ntf.bCall = bCall;
            ntf.score = score;
            SendRoomMsgEx(playerId, ntf);
            role.roleState = ERoomRoleState.idle;
            roundInfo.AddRobRole(playerId, bCall, score);

            var ret = roundInfo.RobLordResultClassis(ref roundInfo.lordRoleId);
            if (ret == ERobLordResult.success)
            {
                ///明确了出现了地主角色
                ///设置倍数
                ThreeLandlordRobLandlordResultNtf ntfRet = new ThreeLandlordRobLandlordResultNtf();
                ntfRet.lordRoleId = roundInfo.lordRoleId;
                ntfRet.bottomScore = roundInfo.robScore;
                SendRoomMsg(ntfRet);
                if (lordRole != null)
                {
                    lordRole.roundInfo.AddHandCards(roundInfo.bottomCards);
                }
                ///倍数广播
                foreach (var end in lstRoles)
                {
                    end.NotifyDoubleScales();
                    end.NotifyRemainCardInfo();
                }
                RefreshAllRoleTotalScales();
                PrintCards();
            }
            else
            {
                //继续其他人抢地主
                if (role.NextRole == null)
                    return;
                role.NextRole.NotifyRobLandlord(roundInfo.GetBottomScore() + 1);
            }

            if (!bCall)
            {
                roundInfo.setNotCallLords.Add(playerId);
                if (roundInfo.setNotCallLords.Count >= lstRoles.Count)
                {
                    RefreshShowCard();
                }
            }
        }


        /// <summary>
        /// Counts as finished only when every role is idle, the state each role enters after its
        /// doubling choice.
        /// </summary>
        bool IsAllRoleDoubleScalesFinish()
        {
            foreach (var role in lstRoles)
            {
                if (role.roleState != ERoomRoleState.idle)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Doubling sets the role's scales to 2, declining sets them to 1. When the third doubling
        /// choice is recorded, totals are refreshed and the full list is broadcast. Once every role
        /// is idle the landlord is told to play first.
        /// </summary>
        public void OnClientDoubleScales(ulong playerId, bool bDouble)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            if (bDouble)
            {
                role.roundInfo.bDouble = true;
                role.roundInfo.scales = 2; //翻倍!
            }
            else
            {
                role.roundInfo.bDouble = false;
                role.roundInfo.scales = 1;
            }
            role.roleState = ERoomRoleState.idle;
            roundInfo.AddDoubleScalesOperation(playerId, bDouble);
            if (roundInfo.lstDoubleScales.Count == 3)
            {
                RefreshAllRoleTotalScales();
                ThreeLandlordDoubleScalesNtf ntf = new ThreeLandlordDoubleScalesNtf();
                ntf.info = roundInfo.lstDoubleScales;
                SendRoomMsg(ntf);
            }
            if (IsAllRoleDoubleScalesFinish())
            {
                ///通知地主开始出牌
                if (lordRole != null)
                {
                    lordRole.NotifyNeedHandOutCard();
                }
            }
        }

        /// <summary>
        /// Passing is always valid for a known role. A play must be non-empty, made of cards the
        /// role holds and of a valid form. It must also beat the last play, unless nothing has been
        /// played yet (roleid 0) or the last play was the player's own, meaning the others passed
        /// back to them.
        /// </summary>
        public bool CheckCardsValid(ulong playerId, bool bHandOut, List<uint> lstCards)
        {
            var role = GetRole(playerId);
            if (role == null)
                return false;
            if (bHandOut)
            {
                if (lstCards.Count == 0)
                    return false;
                //检查是否真的有这些牌
                foreach (var card in lstCards)
                {
                    if (!role.roundInfo.HasHandCard(card))
                    {
                        return false;
                    }
                }
                var formType = ThreeLandlordHelp.GetCardFormType(lstCards);
                if (formType == ECardFormType.invalid)
                {
                    return false;
                }
                if (roundInfo.lastOutCardItem.roleid != 0)
                {
                    if (roundInfo.lastOutCardItem.roleid != playerId)
                    {
                        bool bFind = ThreeLandlordHelp.IsGreaterCards(lstCards, roundInfo.lastOutCardItem.lstCards);
                        if (!bFind)
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 检查是否为春天
        /// </summary>
        public bool isSpring
        {
            // True only when the landlord has emptied their hand and every farmer has played no
            // cards at all; false while there is no landlord.
            get
            {
                if (lordRole == null)
                    return false;
                if (lordRole.roundInfo.handCards.Count != 0)
                    return false;
                foreach (var role in lstRoles)
                {
                    if (role.IsFarmer)
                    {
                        if (role.roundInfo.handOutCardTimes >= 1)
                            return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 检查是否为倒春
        /// </summary>
        public bool isRSpring
        {
            // True when the landlord has played at most once and some farmer has run out of cards.
            // For example, the landlord plays one hand and a farmer then plays out: true.
            get
            {
                if (lordRole == null)
                    return false;
                if (lordRole.roundInfo.handOutCardTimes >= 2)
                    return false;
                foreach (var role in lstRoles)
                {
                    if (role.IsFarmer)
                    {
                        if (role.roundInfo.handCards.Count == 0)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Only the role whose state is handout may act; it is idled at once, so a repeat of the
        /// same request is ignored. The form is worked out even for a pass. Either of the two forms
        /// named in the comment below doubles the bomb scales.
        /// </summary>
        public void OnClientHandOutCards(ulong playerId, bool bHandOut, List<uint> lstCards)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            ///检查下是不是轮到他出牌
            if (role.roleState != ERoomRoleState.handout)
            {
                ///轮不到他出牌
                return;
            }
            role.roleState =ERoomRoleState.idle;
            ///天炸 / 地炸
            var cardFormType = ThreeLandlordHelp.GetCardFormType(lstCards);
            if (bHandOut && (cardFormType == ECardFormType.cardForm1J1G || cardFormType == ECardFormType.cardForm1J1W))
            {
                roundInfo.publicScales.bombScales *= 2;
                RefreshAllRoleTotalScales();
            }
            ThreeLandlordHandOutCardNtf ntf = new ThreeLandlordHandOutCardNtf();
            ntf.roleid = playerId;
            ntf.bHandOut = bHandOut;
            ntf.cardForm = cardFormType;
            ntf.lstCards = lstCards;
            SendRoomMsgEx(playerId, ntf);
            // A play counts toward handOutCardTimes and removes the cards. If it empties the hand,
            // a spring or reverse spring doubles the spring scales, the play and winner are
            // recorded, and Settle runs, so the method returns without the remaining-card
            // broadcast. Otherwise the turn passes on.
            if (bHandOut)
            {
                role.roundInfo.handOutCardTimes += 1;

                /// 出牌
                role.roundInfo.RemoveHandCards(lstCards);
                if (role.roundInfo.handCards.Count == 0)
                {
                    //角色胜利
                    if (isSpring || isRSpring)
                    {
                        roundInfo.publicScales.springScales *= 2;
                        RefreshAllRoleTotalScales();
                    }

                    roundInfo.lastOutCardItem.RecordOutCard(playerId, lstCards);
                    roundInfo.winRoleId = playerId;
                    Settle();
                    return;
                }
                else
                {
                    roundInfo.lastOutCardItem.RecordOutCard(playerId, lstCards);
                    role.NextRole.NotifyNeedHandOutCard();
                }
            }
            else
            {
                // A pass leaves lastOutCardItem untouched; when the turn comes back round to that
                // last player, CheckCardsValid lets them play freely.
                role.NextRole.NotifyNeedHandOutCard();
            }
            foreach (var item in lstRoles)
            {
                item.NotifyRemainCardInfo();
            }
        }

        /// <summary>
        /// Takes every card id from _3J up to but not including max, shuffles them, and gives 17 in
        /// a row to each role in list order. Whatever is left becomes the bottom cards. GetRange
        /// throws if fewer than 17 ids remain for a role.
        /// </summary>
        void InitCards()
        {
            List<uint> lstAll = new List<uint>();
            for (int i = (int)ECardId._3J; i < (int)ECardId.max; ++i)
            {
                lstAll.Add((uint)(int)i);
            }
            lstAll.Random();
            foreach (var role in lstRoles)
            {
                var lst1 = lstAll.GetRange(0, 17);
                lstAll.RemoveRange(0, 17);
                role.roundInfo.SetHandCards(lst1);
                role.roleState = ERoomRoleState.idle;
            }
            roundInfo.bottomCards = lstAll;
            //检查是否要需要机器人换牌
            if (RandomHelp.IsHit(roundInfo.robotChangeCardPercent))
            {
                LogSys.Warn($"[ThreeLandlordRoom][ChangeCards],换牌成功,roundInfo.robotChangeCardPercent={roundInfo.robotChangeCardPercent}");
                ChangeCards();
            }
        }

        /// <summary>
        /// With exactly two robots: take the first human not in the robot home, choose their next
        /// role, or with a 30% chance the role after that. The hand with the highest
        /// CalCardFormsScore is then swapped with the chosen role's hand, unless that role already
        /// holds it. Otherwise the first such human's hand is swapped with the first robot's (or
        /// robot-home player's) hand when the robot's scores lower. Either branch returns without
        /// change when a needed role is missing.
        /// </summary>
        void ChangeCards()
        {
            if (lstRoles.Where(item => item.bRobot).Count() == 2)
            {
                var lstSelfs = lstRoles.Where(item => !item.bRobot && !item.bInRobotHome).ToList();
                if(lstSelfs.Count == 0)
                    return;
                var first = lstSelfs[0];
                var second = first.NextRole;
                if (RandomHelp.IsHit(30))
                {
                    second = second.NextRole;
                }
                // Sorted ascending by hand score, so the last entry holds the highest-scoring
                // hand.
                var lstSort = lstRoles.OrderBy(item => HandCardHelp.CalCardFormsScore(item.roundInfo.handCards))
                    .ToList();
                if (lstSort[lstSort.Count - 1].roleid == second.roleid)
                    return;
                var lst1 = (second.roundInfo.handCards);
                second.roundInfo.SetHandCards(lstSort[lstSort.Count - 1].roundInfo.handCards);
                lstSort[lstSort.Count - 1].roundInfo.SetHandCards(lst1);
            }
            else
            {
                var lstSelfs = lstRoles.Where(item => !item.bRobot && !item.bInRobotHome).ToList();
                if (lstSelfs.Count == 0)
                    return;
                var lstRobots = lstRoles.Where(item => item.bRobot || item.bInRobotHome).ToList();
                if (lstRobots.Count == 0)
                    return;
                var selfRole = lstSelfs[0];
                var robot = lstRobots[0];
                if (HandCardHelp.CalCardFormsScore(robot.roundInfo.handCards) < HandCardHelp.CalCardFormsScore(selfRole.roundInfo.handCards))
                {
                    var lst1 = selfRole.roundInfo.handCards;
                    selfRole.roundInfo.SetHandCards(robot.roundInfo.handCards);
                    robot.roundInfo.SetHandCards(lst1);
                }
            }
        }

        void InitTestCards()
        {
            List<uint> lstAll = new List<uint>();
            for (int i = (int)ECardId._3J; i < (int)ECardId.max; ++i)
            {
                lstAll.Add((uint)(int)i);
            }
            lstAll.Random();
            List<uint> list1 = new List<uint>()
            {
                29,15,11,1,47,50,30,39,27,49,31,32,40,7,10,4,16
            };
            List<uint> list2 = new List<uint>()
            {
                25,41,5,19,37,48,20,23,18,21,8,43,14,13,52,22,45
            };
            List<uint> list3 = new List<uint>()
            {
                36,26,51,2,54,44,24,12,6,35,3,28,9,53,38,34,17,42,33,46
            };
            lstAll.RemoveRange(list1).RemoveRange(list2).RemoveRange(list3);
            var lstSelfs = lstRoles.Where(item => item.bRobot).ToList();
            lstSelfs[0].roundInfo.SetHandCards(list1);
            lstSelfs[1].roundInfo.SetHandCards(list2);

            var lstRobots = lstRoles.Where(item => !item.bRobot).ToList();
            lstRobots[0].roundInfo.SetHandCards(list3);
            roundInfo.bottomCards = lstAll;
        }

        ///刷新发牌
        public void RefreshShowCard()
        {
            // Used for the first deal and for every redeal after a failed rob or all declines: the
            // round state is cleared, new cards are dealt, the full room info goes to everyone,
            // and the first role in lstRoles is asked to call.
            roundInfo.Clear();
            InitCards();
            ThreeLandlordNeedShowNewCardsNtf ntf = new ThreeLandlordNeedShowNewCardsNtf();
            ntf.roomInfo = GetRoomInfo();
            SendRoomMsg(ntf);
            if (lstRoles.Count != 0)
            {
                lstRoles.First().NotifyCallLandlord();
            }

            foreach (var roomRole in lstRoles)
            {
                roomRole.NotifyRemainCardInfo();
            }
        }

        /// <summary>
        /// Returns the role in the seat after position, or null if that seat has no role.
        /// </summary>
        public ThreeLandlordRole NextRole(ESeatPosition position)
        {
            var direction = position.NextPostion();
            return GetRole(direction);
        }

        /// <summary>
        /// Finds a role by seat; null if the seat is empty or invalid.
        /// </summary>
        public ThreeLandlordRole GetRole(ESeatPosition direction)
        {
            foreach (var role in lstRoles)
            {
                if (role.direction == direction)
                {
                    return role;
                }
            }
            return null;
        }

        /// <summary>
        /// 以下是玩家在房间里的操作的转播
        /// </summary>
        public void OnClientChat(ulong playerId, uint chatId)
        {
            // Chat, emoticon and effect requests are only relayed: unknown players are ignored,
            // and the sender is left out of the notice.
            var role = GetRole(playerId);
            if (role == null)
                return;
            ThreeLandlordChatNtf ntf = new ThreeLandlordChatNtf();
            ntf.roleid = playerId;
            ntf.chatid = chatId;
            SendRoomMsgEx(playerId, ntf);
        }

        public void OnClientEmoticon(ulong playerId, uint iconId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            ThreeLandlordEmoticonNtf ntf = new ThreeLandlordEmoticonNtf();
            ntf.roleid = playerId;
            ntf.iconid = iconId;
            SendRoomMsgEx(playerId, ntf);
        }

        /// <summary>
        /// Passes on the target player id as given, without checking that the target is in the
        /// room.
        /// </summary>
        public void OnClientEffect(ulong playerId, uint itemId, ulong objRoleId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            ThreeLandlordSpecialEffectsNtf ntf = new ThreeLandlordSpecialEffectsNtf();
            ntf.roleid = playerId;
            ntf.itemId = itemId;
            ntf.objplayerID = objRoleId;
            SendRoomMsgEx(playerId, ntf);
        }

        /// <summary>
        /// Each call starts a new vote: earlier votes are cleared, the proposer counts as agreeing,
        /// and the vote expires after one minute. Returns the seconds left, or 0 for a player not
        /// in the room.
        /// </summary>
        public int OnClientDismissGame(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
                return 0;
            ///投票解散游戏
            role.roundInfo.dismissTimes += 1;
            dismissInfo.Clear();
            dismissInfo.bStart = true;
            dismissInfo.expireTime = DateTime.Now.AddMinutes(1);
            dismissInfo.firstRoleId = playerId;
            dismissInfo.setAgreeRoles.Add(playerId);
            ThreeLandlordDismissGameNtf ntf = new ThreeLandlordDismissGameNtf();
            ntf.roleid = role.roleid;
            ntf.remainSecond = dismissInfo.RemainSecond();
            SendRoomMsgEx(role.roleid, ntf);
            return dismissInfo.RemainSecond();
        }

        /// <summary>
        /// Ignored unless a vote has been started. Three agreeing votes, the proposer's included,
        /// dismiss the room; otherwise any single refusal ends the vote, tells everyone it failed
        /// and clears it. Example: the proposer plus two agreeing players make 3, which triggers
        /// DismissSuccess.
        /// </summary>
        public void OnClientDismissAgree(ulong playerId, bool bAgree)
        {
            var role = GetRole(playerId);
            if (role == null)
                return;
            if (dismissInfo.firstRoleId == 0)
            {
                return;
            }
            ThreeLandlordDismissAgreeNtf ntf = new ThreeLandlordDismissAgreeNtf();
            ntf.roleid = playerId;
            ntf.bAgree = bAgree;
            SendRoomMsgEx(playerId, ntf);
            if (bAgree)
            {
                dismissInfo.setAgreeRoles.Add(playerId);
            }
            else
            {
                dismissInfo.setNotRoles.Add(playerId);
            }
            if (dismissInfo.setAgreeRoles.Count >= 3)
            {
                DismissSuccess();
            }
            else if (dismissInfo.setNotRoles.Count >= 1)
            {
                ThreeLandlordDismissGameSuccessNtf success = new ThreeLandlordDismissGameSuccessNtf();
                success.bSuccess = false;
                SendRoomMsg(success);
                dismissInfo.Clear();
            }
        }

        //获取指定玩家 下家|对家 手牌的牌数
        public Dictionary<ECardNumberType, int> GetNumTypeCountInfo(ulong roleid)
        {
            // Pools the hands of every other role into a set, then counts how many cards share
            // each CardNumber, skipping invalid ones. For example, if others hold two cards with
            // the same number, that number maps to 2. With no other roles the result is empty.
            Dictionary<ECardNumberType, int> info = new Dictionary<ECardNumberType, int>();
            HashSet<uint> set = new HashSet<uint>();
            foreach (var item in lstRoles)
            {
                if (item.roleid == roleid)
                {
                    continue;
                }
                set.AddRange(item.roundInfo.handCards);
            }
            ECardNumberType cardNum = ECardNumberType.invalid;
            foreach (var item in set)
            {
                cardNum = item.CardNumber();
                if (cardNum == ECardNumberType.invalid)
                {
                    continue;
                }
                if (info.ContainsKey(cardNum))
                {
                    info[cardNum] += 1;
                }
                else
                {
                    info.Add(cardNum, 1);
                }
            }
            return info;
        }

        /// <summary>
        /// Gold matches only: positive scores are credited and negative scores debited by their
        /// size, using the already capped values from SettleCalScore; a zero score moves nothing.
        /// </summary>
        async Task GoldSettle()
        {
            if (!config.bGoldMatch)
                return;
            foreach (var role in lstRoles)
            {
                if (role.roundInfo.score > 0)
                {
                    role.AddGold(role.roundInfo.score);
                }
                else if (role.roundInfo.score < 0)
                {
                    await role.DelGold(-role.roundInfo.score);
                }
            }
        }
        /// <summary>
        /// Builds the AI's view of the round: the landlord's hand, the lord-up hand (the role whose
        /// next seat is the landlord) and the lord-down hand, and marks which one selfRoleId holds.
        /// Non-landlord roles use NextRole, so all three seats must be filled.
        /// </summary>
        public AIConfig.AIRoomInfo GetGameInfo(ulong selfRoleId)
        {
            AIConfig.AIRoomInfo aiRoomInfo = new AIConfig.AIRoomInfo();
            foreach (var role in lstRoles)
            {
                if (role.IsLandlord)
                {
                    aiRoomInfo.lordRole.SetHandCards(role.roundInfo.handCards);
                    if (selfRoleId == role.roleid)
                    {
                        aiRoomInfo.selfPosition = AIConfig.ERolePostion.Landlord;
                    }
                }
                else
                {
                    if (role.NextRole.IsLandlord)
                    {
                        aiRoomInfo.lordUpRole.SetHandCards(role.roundInfo.handCards);
                        if (selfRoleId == role.roleid)
                        {
                            aiRoomInfo.selfPosition = AIConfig.ERolePostion.LandlordUp;
                        }
                    }
                    else
                    {
                        aiRoomInfo.lordDownRole.SetHandCards(role.roundInfo.handCards);
                        if (selfRoleId == role.roleid)
                        {
                            aiRoomInfo.selfPosition = AIConfig.ERolePostion.LandlordDown;
                        }
                    }
                }
            }

            aiRoomInfo.lordRole.SetRoleState(AIConfig.ERoleStateID.Lord);
            // The farmer whose hand FinalValue is strictly higher gets the Fly state and the other
            // gets Support; on a tie the lord-up role supports and the lord-down role flies.
            if (aiRoomInfo.lordUpRole.GetHandCardValue().FinalValue > aiRoomInfo.lordDownRole.GetHandCardValue().FinalValue)
            {
                aiRoomInfo.lordUpRole.SetRoleState(AIConfig.ERoleStateID.LordUpFly);
                aiRoomInfo.lordDownRole.SetRoleState(AIConfig.ERoleStateID.LordDownSupport);
            }
            else
            {
                aiRoomInfo.lordUpRole.SetRoleState(AIConfig.ERoleStateID.LordUpSupport);
                aiRoomInfo.lordDownRole.SetRoleState(AIConfig.ERoleStateID.LordDownFly);
            }

            // Null while nothing has been played, in which case no previous play is added for the
            // AI.
            var lastRole = GetRole(roundInfo.lastOutCardItem.roleid);
            if (lastRole != null)
            {
                AIConfig.ERolePostion rolePos = AIConfig.ERolePostion.Landlord;
                HelpAsset.ThreeLandlord.stCardFormInfo info = new HelpAsset.ThreeLandlord.stCardFormInfo(roundInfo.lastOutCardItem.lstCards);
                //标识最后出牌的是谁，以及上一个出牌的人出的什么牌
                if (lastRole.IsLandlord)
                {
                    rolePos = AIConfig.ERolePostion.Landlord;
                }
                else
                {
                    if (lastRole.NextRole.IsLandlord)
                    {
                        rolePos = AIConfig.ERolePostion.LandlordUp;
                    }
                    else
                    {
                        rolePos = AIConfig.ERolePostion.LandlordDown;
                    }
                }

                aiRoomInfo.handOutCardForms.Add(new KeyValuePair<AIConfig.ERolePostion, HelpAsset.ThreeLandlord.stCardFormInfo>(rolePos, info));
            }

            return aiRoomInfo;
        }
    }
}
