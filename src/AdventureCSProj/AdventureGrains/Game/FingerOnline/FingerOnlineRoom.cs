/*
 * Runs one multi-round scissors/paper/stone match between two roles, driven by client calls and a
 * periodic OnTick. Roles are added in Load state. Once every role has reported loading or timed
 * out, the room sends round start, opens a timed hand-out window and records start events. Each
 * tick resolves an expired window: roles that did not choose get a random finger, the first two
 * roles are compared, and two wins, the round limit or a player leaving leads to Settle. Settle
 * runs once, notifies each role, emits a race event for race rooms, returns non-race players to
 * play and flags the room closed.
 */
using System;
using System.Threading.Tasks;
using ProtoBuf;
using Logger;
using Protocols;
using Protocols.FingerOnline;
using Utility;

using System.Linq;
using System.Collections.Generic;
using Event;
using StaticData;
using GameLib;
using Protocols.Rank;

using Orleans;

using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;

namespace FingerPk
{
    /// <summary>
    /// GrainFactory and the untagged fields below (IsClose, bSettle and the next-round timer) are
    /// not part of the protobuf state.
    /// </summary>
    [ProtoContract]
    public class FingerOnlineRoom
    {
        IGrainFactory GrainFactory;

        public FingerOnlineRoom(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        [ProtoMember(1)]
        public ulong roomUuid { get; set; }

        [ProtoMember(2)]
        public List<FingerOnlineRole> lstRoles = new List<FingerOnlineRole>();

        [ProtoMember(3)]
        public RoomConfig config = new RoomConfig();

        [ProtoMember(4)]
        public RoomRoundInfo roundInfo = new RoomRoundInfo();

        [ProtoMember(5)]
        public stSettleInfo settleInfo = new stSettleInfo();

        [ProtoMember(6)]
        public int currentRound = 0;

        /// <summary>
        /// Set only at the end of Settle; nothing in this class reads it.
        /// </summary>
        public bool IsClose = false;

        void RoomClose()
        {
            IsClose = true;
        }

        /// <summary>
        /// A room id of 0 marks an unset room.
        /// </summary>
        public bool IsNull()
        {
            if (roomUuid == 0) return true;
            return false;
        }
      
        /// <summary>
        /// Builds a fresh list each call, so callers can loop over it while roles change.
        /// </summary>
        public List<ulong> RoomRoleIds
        {
            get
            {
                return lstRoles.Select(item => item.roleid).ToList();
            }
        }

        /// <summary>
        /// Adds each listed player as a role in Load state, in list order. That order decides which
        /// role is lstRoles[0] in GetWinnerId, RandomWinner and the round-limit tiebreak.
        /// </summary>
        public void FirstInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var roleitem in lstPlayerItems)
            {
                AddRole(roleitem.playerId, roleitem.nickName, roleitem.isRobot, roleitem.raceTotalPosition);
            }

        }

        /// <summary>
        /// Players already offline cannot report loading, so they are marked loaded at once. Ids
        /// not in the room are skipped.
        /// </summary>
        public void PostInit(List<stRoomRoleItem> lstPlayerItems)
        {
            foreach (var roleitem in lstPlayerItems)
            {
                var role = GetRole(roleitem.playerId);
                if (role == null)
                {
                    continue;
                }
                if (roleitem.isOffline)
                {
                    OnClientLoadFinish(roleitem.playerId);
                }
            }
        }

        /// <summary>
        /// Queries roles one after another; on a duplicate role id only the first result is kept.
        /// </summary>
        public async Task<Dictionary<ulong,stRoleItem>> GetAllRoleInfosAsync()
        {
            var mapResults = new Dictionary<ulong, stRoleItem>();
            foreach (var role in lstRoles)
            {
                var item = await role.GetRoleInfo();
                mapResults.TryAdd(role.roleid, item);
            }

            return mapResults;
        }

        //角色离线状态监听
        public void OnRoleOffline(ulong playerId)
        {
            // The other roles hear of the disconnect even when the id is not in this room.
            var ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = false;
            ntf.clientIp = "";
            SendRoomMsgEx(playerId, ntf);

            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }

            // In race rooms an offline role only stops blocking the load phase. In other rooms, a
            // role that goes offline outside the hand-out states forfeits to the opponent. An
            // offline role that is mid-round stays in the room, and any window that expires while
            // it is still in Handout gives it a random finger.
            if (config.bRace)
            {
                if (role.IsLoadState) OnClientLoadFinish(role.roleid);
            }
            else
            {
                if (!role.IsPlaying) HandleLeaveRoom(playerId);
            }

        }

        public void OnRoleOnline(ulong playerId,string clientIp)
        {
            var ntf = new RoomRoleOnlineOfflineNtf();
            ntf.roleid = playerId;
            ntf.bOnline = true;
            ntf.clientIp = clientIp;
            SendRoomMsgEx(playerId, ntf);
        }

        /// <summary>
        /// Role ticks run over a copy of the list. After them, the hand-out window is resolved
        /// before the delayed next-round notice is checked.
        /// </summary>
        public void OnTick()
        {
            var rolelst = lstRoles.ToList();
            foreach (var role in rolelst)
            {
                role.OnTick();
            }

            CheckHandOut();
            CheckSendNeedHandOutNtf();
        }
     
        /// <summary>
        /// Guards Settle so its work runs only once per room.
        /// </summary>
        bool bSettle = false;

        public RoomInfo GetRoomInfo()
        {
            RoomInfo roomInfo = new RoomInfo();
            roomInfo.roomUuid = roomUuid;
            foreach (var role in lstRoles)
            {
                var info = role.roomRoleInfo;
                roomInfo.mapRoles.TryAdd(info.roleid, info);
            }
            roomInfo.config = config;
            // Is 0 whenever no hand-out window is open.
            roomInfo.remainSecond = RemainSecond;
            return roomInfo;
        }

        public FingerOnlineRole GetRole(ulong roleid)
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
        /// Returns the first role with a different id, which is the opponent in a two-role room, or
        /// null if there is none. An id not in the room yields the first role.
        /// </summary>
        public FingerOnlineRole GetExRole(ulong roleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid != roleid)
                {
                    return role;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetExRole but returns the id, with 0 for none.
        /// </summary>
        public ulong GetExRoleid(ulong roleid)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid != roleid)
                {
                    return role.roleid;
                }
            }
            return 0;
        }

        public List<FingerOnlineRole> playRoles
        {
            get
            {
                return lstRoles.Where(role => role.IsPlaying).ToList();
            }
        }

        /// <summary>
        /// Also true for an empty room, since LINQ All is true on an empty sequence.
        /// </summary>
        public bool IsAllRoleOverLoad
        {
            get
            {
                return lstRoles.All(role => role.IsOverloadState);
            }
        }

        /// <summary>
        /// Init runs before the id is set. The Load state assigned here starts the role's
        /// ten-second load timer.
        /// </summary>
        public void AddRole(ulong roleid,string nickname, bool bRobot , int raceTotalPosition)
        {
            FingerOnlineRole newRole = new FingerOnlineRole(GrainFactory);
            newRole.Init(this);
            newRole.roleid = roleid;
            newRole.nickName = nickname;
            newRole.roleState = ERoomRoleState.Load;
            newRole.bRobot = bRobot;
            newRole.raceTotalPosition = raceTotalPosition;

            lstRoles.Add(newRole);
        }

        public void RemoveRole(ulong roleid)
        {
            var role = GetRole(roleid);
            if (role != null)
            {
                lstRoles.Remove(role);
            }
        }

        public void SendRoomMsg(ProtoBody msg)
        {
            foreach (var role in lstRoles)
            {
                role.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Sends to every role except the given one.
        /// </summary>
        public void SendRoomMsgEx(ulong roleid,ProtoBody msg)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid == roleid)
                {
                    continue;
                }
                role.SendMsgToClient(msg);
            }
        }

        /// <summary>
        /// Awaits each role's settlement in turn, over a copy of the list.
        /// </summary>
        async Task SendSettleNtf()
        {
            var rolelst = lstRoles.ToList();
            foreach (var role in rolelst)
            {
                await role.SendSettleNtf();
            }
        }


        void SendRoundStartNtf()
        {
            var ntf = new FingerOnlineRoundStartNtf();
            ntf.roomInfo = GetRoomInfo();

            SendRoomMsg(ntf);
        }

        void RecordGameStart()
        {
            foreach (var role in lstRoles)
            {
                role.RecordGameStart();
            }

            var eventRecord = new EventGameStartSuccess();
            eventRecord.gameType = EGameType.Finger;

            GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventRecord);
        }

        /// <summary>
        /// The round-start info is built before SendNeedHandOutNtf runs. It therefore shows roles
        /// still in Overload and a remainSecond of 0 on a fresh room.
        /// </summary>
        public void StartNewRound()
        {
            SendRoundStartNtf();
            SendNeedHandOutNtf();
            RecordGameStart();
        }

        /// <summary>
        /// Records the remaining role as winner before settling; with no other role the winner id
        /// is 0.
        /// </summary>
        public void HandleLeaveRoom(ulong roleid)
        {
            settleInfo.winRoleId = GetWinnerIdByLeave(roleid);
            Settle();
        }

        public ulong GetWinnerIdByLeave(ulong leaveRoleId)
        {
            foreach (var role in lstRoles)
            {
                if (role.roleid == leaveRoleId)
                {
                    continue;
                }
                return role.roleid;
            }
            return 0;
        }

        /// <summary>
        /// Race rooms leave players as they are; other rooms restore each player's play state.
        /// </summary>
        public void HandleLeaveRoomInternal(ulong roleid)
        {
            if (config.bRace) return;
            var role = GetRole(roleid);
            if (role != null)
            {
                role.HandleLeaveRoom();
            }
        }

        /// <summary>
        /// bSettle is set before the first await, so a call made while notifications are in flight
        /// returns at once. Roles are moved to Settle first, which makes OnClientHandOut ignore
        /// them, before each role is notified. The race event, player release and the closed flag
        /// follow in that order. Being async void, callers do not wait for it.
        /// </summary>
        public async void Settle()
        {
            if (bSettle)
            {
                return;
            }
            bSettle = true;
            ChangeRoomRoleSettleState();
            await SendSettleNtf();
            RaceSettle();

            foreach (var Id in RoomRoleIds)
            {
                HandleLeaveRoomInternal(Id);
            }
            RoomClose();
        }

        void ChangeRoomRoleSettleState()
        {
            foreach (var role in lstRoles)
            {
                role.roleState = ERoomRoleState.Settle;
            }

        }

        public bool RoleIsPlaying(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }
            return role.IsPlaying;

        }

        public bool RoleIsSettleState(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return false;
            }

            return role.IsSettleState;

        }

        /// <summary>
        /// Only race rooms send this event. Each role is flagged a winner when it matches
        /// winRoleId, so an id of 0 flags none.
        /// </summary>
        void RaceSettle()
        {
            if (!config.bRace) return;

            var eventRace = new EventRaceRoundSettle();
            eventRace.raceType = config.raceType;
            eventRace.raceUuid = config.raceUuid;
            eventRace.roomUuid = roomUuid;

            foreach (var role in lstRoles)
            {
                var playerinfo = new EventRaceRoundSettle.PlayerInfo();
                playerinfo.playerid = role.roleid;
                playerinfo.bWin = role.roleid == settleInfo.winRoleId;
                eventRace.playerInfoLst.Add(playerinfo);
            }

            GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventRace);

        }

        /// <summary>
        /// Unknown roles and roles already past Load are ignored, so a client report and the load
        /// timeout cannot both count. The first round starts when the last role leaves Load.
        /// </summary>
        public void OnClientLoadFinish(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;

            }

            if (!role.IsLoadState)
            {
                return;
            }
            role.roleState = ERoomRoleState.Overload;

            var ntf = new FingerOnlineOverLoadNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);

            if (IsAllRoleOverLoad)
            {
                StartNewRound();
            }
        }

        /// <summary>
        /// Other roles are told first; the leaver then forfeits to the other role.
        /// </summary>
        public void OnClientLeaveRoom(ulong playerId)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;

            }
            var ntf = new FingerOnlineLeaveRoomNtf();
            ntf.roleid = role.roleid;
            SendRoomMsgEx(role.roleid, ntf);

            HandleLeaveRoom(role.roleid);
        }


        /// <summary>
        /// Reads the round limit from static config on every call.
        /// </summary>
        public int MaxRound()
        {
            return StaticDataMgr.GetInstance().xmlData.fingerConfig.MaxRound;
        }

        /// <summary>
        /// Compares only the first two roles; a draw, or fewer than two roles, gives 0.
        /// </summary>
        public ulong GetWinnerId()
        {
            if (lstRoles.Count() < 2)
            {
                return 0;
            }

            var compareResult = GetCompareResult(lstRoles[0].roundInfo.fingerType, lstRoles[1].roundInfo.fingerType);
            if (compareResult == ECompareResult.Win) return lstRoles[0].roleid;
            if (compareResult == ECompareResult.Lose) return lstRoles[1].roleid;
            return 0;
        }

        enum ECompareResult
        {
            Win = 1,
            Lose = 2,
            Draw = 3,
        }

        /// <summary>
        /// Judged from the first argument: Scissors beats Paper, Paper beats Stone and Stone beats
        /// Scissors. Equal fingers or any other value give Draw. For example, (Stone, Scissors)
        /// gives Win and (Scissors, Stone) gives Lose.
        /// </summary>
        ECompareResult GetCompareResult(EFingerType fingerType1, EFingerType fingerType2)
        {
            if (fingerType1 == EFingerType.Scissors && fingerType2 == EFingerType.Paper ||
                fingerType1 == EFingerType.Paper && fingerType2 == EFingerType.Stone ||
                fingerType1 == EFingerType.Stone && fingerType2 == EFingerType.Scissors)
            {
                return ECompareResult.Win;
            }

            if (fingerType2 == EFingerType.Scissors && fingerType1 == EFingerType.Paper ||
                fingerType2 == EFingerType.Paper && fingerType1 == EFingerType.Stone ||
                fingerType2 == EFingerType.Stone && fingerType1 == EFingerType.Scissors)
            {
                return ECompareResult.Lose;
            }

            return ECompareResult.Draw;
        }

        /// <summary>
        /// Resolves the window only after it has fully expired, even if both roles have already
        /// chosen. Clearing startTime first stops later ticks from resolving the same window again.
        /// </summary>
        void CheckHandOut()
        {
            if (roundInfo.startTime == DateTime.MinValue)
            {
                return;
            }
            if (RemainSecond != 0)
            {
                return;
            }

            if (roundInfo.bShowHand)
            {
                return;
            }
         
                

            roundInfo.startTime = DateTime.MinValue;
            var rolelst = lstRoles.ToList();
            foreach (var role in rolelst)
            {
                if (role.roleState == ERoomRoleState.Handout)
                {
                    // Roles still in Handout get a finger from RandomHelp.RandomInt(1, 3) cast to
                    // EFingerType.
                    var rand = RandomHelp.RandomInt(1, 3);
                    role.roundInfo.fingerType = (EFingerType)rand;
                    role.roleState = ERoomRoleState.HandoutOver;
                }
            }
            RoundOver();
        }

        /// <summary>
        /// A draw gives id 0, so no one scores but the round still counts. Two wins settle at once.
        /// Otherwise, reaching MaxRound settles by the higher win count, with a random pick on a
        /// tie. Any other outcome queues the next hand-out six seconds later through
        /// CheckSendNeedHandOutNtf.
        /// </summary>
        void RoundOver()
        {
            var winnerid = GetWinnerId();
            SendShowHandNtf(winnerid);

            var winRole = GetRole(winnerid);
            if (winRole != null)
            {
                winRole.winCount++;
                if (winRole.winCount == 2)
                {
                    settleInfo.winRoleId = winnerid;
                    Settle();
                    return;
                }
            }

            currentRound++;
            if (currentRound == MaxRound())
            {
                // For example, with MaxRound 3, rounds won by A, then drawn, then won by B leave
                // counts of 1 and 1 at currentRound 3, so RandomWinner decides.
                settleInfo.winRoleId = lstRoles.Count() == 2 && lstRoles[0].winCount != lstRoles[1].winCount
                    ? (lstRoles[0].winCount > lstRoles[1].winCount ? lstRoles[0].roleid : lstRoles[1].roleid)
                    : RandomWinner();
                Settle();
            }
            else
            {
                nextTime = DateTime.Now.AddSeconds(6);
                canSendNeedHandOutNtf = true;
            }

        }
        bool canSendNeedHandOutNtf = false;
        DateTime nextTime = DateTime.Now;

        /// <summary>
        /// Fires once per queued round. The flag is cleared before sending, so later ticks do
        /// nothing until RoundOver queues again.
        /// </summary>
        void CheckSendNeedHandOutNtf()
        {
            if (!canSendNeedHandOutNtf) return;
            if (DateTime.Now < nextTime) return;
            canSendNeedHandOutNtf = false;
            SendNeedHandOutNtf();
        }

        /// <summary>
        /// Works only with exactly two roles and returns 0 otherwise. Values below 50 pick the
        /// first role and the rest pick the second.
        /// </summary>
        public ulong RandomWinner()
        {
            if (lstRoles.Count() != 2) return 0;

            var rand = RandomHelp.RandomInt(0, 99);

            if (rand < 50)
            {
                return lstRoles[0].roleid;
            }

            return lstRoles[1].roleid;

        }

        /// <summary>
        /// Gives the whole seconds left in a window of SingleSecond seconds from
        /// roundInfo.startTime, truncated. When startTime is DateTime.MinValue the end has long
        /// passed, so it returns 0.
        /// </summary>
        public int RemainSecond
        {
            get
            {
                long seconds = StaticDataMgr.GetInstance().xmlData.fingerConfig.SingleSecond;
                DateTime maxEndTime = roundInfo.startTime.AddSeconds(seconds);
                if (DateTime.Now < maxEndTime)
                {
                    return (int)(maxEndTime - DateTime.Now).TotalSeconds;
                }
                return 0;
            }
        }


        void SendShowHandNtf(ulong winnerId)
        {
            var ntf = new FingerOnlineShowHandNtf();

            foreach (var role in lstRoles)
            {
                ntf.fingerMap.Add(role.roleid, role.roundInfo.fingerType);
            }

            ntf.winnerId = winnerId;

            SendRoomMsg(ntf);

        }

        /// <summary>
        /// Opens a new window: clears room and role round data, starts the timer and puts every
        /// role in Handout, which also restarts each role's state time.
        /// </summary>
        void SendNeedHandOutNtf()
        {
            roundInfo.Clear();
            roundInfo.startTime = DateTime.Now;
            foreach (var role in lstRoles)
            {
                role.roundInfo.Clear();
                role.roleState = ERoomRoleState.Handout;
            }

            var ntf = new FingerOnlineNeedHandOutNtf();
            ntf.remainSecond = StaticDataMgr.GetInstance().xmlData.fingerConfig.SingleSecond;
            SendRoomMsg(ntf);

        }

        /// <summary>
        /// Accepts one choice per role per window, because a role leaves Handout once it chooses
        /// and later calls are ignored. Any value other than the three fingers is also ignored.
        /// </summary>
        public void OnClientHandOut(ulong playerId,EFingerType fingerType)
        {
            var role = GetRole(playerId);
            if (role == null)
            {
                return;
            }
            if (role.roleState != ERoomRoleState.Handout)
            {
                return;
            }
            if (fingerType != EFingerType.Scissors && fingerType != EFingerType.Paper && fingerType != EFingerType.Stone)
            {
                return;
            }

            role.roundInfo.fingerType = fingerType;
            role.roleState = ERoomRoleState.HandoutOver;
        }

    }

}
