/*
 * Holds one player's stored and session state, and provides the queries and state changes the
 * player grain uses. The constructor creates every component and passes most of them a
 * back-reference to this object, so components can reach shared data and the client sender through
 * it. protobuf-net serializes only the members tagged with ProtoMember. The session fields
 * clientIp, gateSessionId and isOnline, and the cached account key, live only in memory. Online
 * and Offline update the session fields and publish events to the event-sender grain. The
 * Enter…State methods reset the room part before recording a new play state, which the IsIn…State
 * methods read back.
 */
using AdventureGrainInterfaces;
using static AdventureGrainInterfaces.GrainHelp;
using AdventureGrainInterfaces.PlayerGrain;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Protocols;
using Protocols.gm;
using ProtoBuf;
using StaticData;
using System;
using Utility;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerGrainState
    {
        /// <summary>
        /// Built lazily by the AccountKey getter and then cached; null means it has not been
        /// computed yet.
        /// </summary>
        private AccountKey accountKey = null;
        public string clientIp = "";
        public string gateSessionId = "";
        public bool isOnline = false;

        /// <summary>
        /// Tags 1 to 17 identify each component in stored data. Changing or reusing a tag would
        /// make earlier serialized state load into the wrong member.
        /// </summary>
        [ProtoMember(1)]
        public PlayerAccount mAccount;
        [ProtoMember(2)]
        public PlayerAttribute Attribute;
        [ProtoMember(3)]
        public PlayerRoom mRoom;
        [ProtoMember(4)]
        public PlayerAgent Agent;
        [ProtoMember(5)]
        public Counter Counter;
        [ProtoMember(6)]
        public PlayerInviteInfo mInvite;
        [ProtoMember(7)]
        public PlayerMsg mMsg;
        [ProtoMember(8)]
        public PlayerComment mComment;
        [ProtoMember(9)]
        public PlayerRace mRace;
        [ProtoMember(10)]
        public PlayerGuild mGuild;
        [ProtoMember(11)]
        public PlayerActivity mActivity;
        [ProtoMember(12)]
        public PlayerVip mVip;
        [ProtoMember(13)]
        public PlayerRankRace rankRace;
        [ProtoMember(14)]
        public PlayerMine mMine;
        [ProtoMember(15)]
        public PlayerRedpacketDemining redpacketDemining;
        [ProtoMember(16)]
        public PlayerQueShen playerQueShen;
        [ProtoMember(17)]
        public PlayerXueLiu playerXueLiu;

        /// <summary>
        /// Outgoing client channel behind SendMsgToClient, which components such as PlayerRace call
        /// through their back-reference.
        /// </summary>
        private IMsgSender msgSender;
        private ILogger logger;


        /// <summary>
        /// Every component except Counter receives this object as its owner. The logger is assigned
        /// last and is not passed to any component.
        /// </summary>
        public PlayerGrainState(IMsgSender msgSender,ILogger logger)
        {
            this.msgSender = msgSender;
            this.mAccount = new PlayerAccount(this);
            this.Attribute = new PlayerAttribute(this);
            this.mRoom = new PlayerRoom(this);
            this.Agent = new PlayerAgent(this);
            this.Counter = new Counter();
            this.mInvite = new PlayerInviteInfo(this);
            this.mMine = new PlayerMine(this);
            this.mMsg = new PlayerMsg(this);
            this.mComment = new PlayerComment(this);
            this.mRace = new PlayerRace(this);
            this.mGuild = new PlayerGuild(this);
            this.mActivity = new PlayerActivity(this);
            this.mVip = new PlayerVip(this);
            this.rankRace = new PlayerRankRace(this);
            this.redpacketDemining = new PlayerRedpacketDemining(this);
            this.playerQueShen = new PlayerQueShen(this);
            this.playerXueLiu = new PlayerXueLiu(this);

            this.logger = logger;
        }

        public ulong GetAccountId()
        {
            return this.mAccount.GetAccountId();
        }

        /// <summary>
        /// On first read, builds the key from the account's platform type and account, then returns
        /// that instance until the setter replaces it. A key set to null is rebuilt on the next
        /// read.
        /// </summary>
        public AccountKey AccountKey {
            get {
                if (accountKey == null)
                {
                    accountKey = new AccountKey(mAccount.GetPlatformType(), mAccount.GetAccount());
                }
                return accountKey;
            }
            set => accountKey = value;
        }

        /// <summary>
        /// Marks the session online and sends two events to the IEventSender grain with key 0. The
        /// first is a role-online event with the account id, client IP and current room uuid and
        /// game type. The second is a one-day-active event whose role set holds only this account
        /// id. The online timestamp uses local time and is set after both events are sent.
        /// </summary>
        public void Online(string clientIp)
        {
            this.isOnline = true;
            this.isOnline = true;
            this.clientIp = clientIp;

            Event.EventRoleOnline eventData = new Event.EventRoleOnline();
            eventData.accountId = GetAccountId();
            eventData.clientIp = clientIp;
            eventData.roomUuid = this.mRoom.GetRoomUuid();
            eventData.gameType = this.mRoom.GetGameType();
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventData);

            Event.EventOneDayActiveRoles eventData1 = new Event.EventOneDayActiveRoles();
            eventData1.setRoles.Add(GetAccountId());
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventData1);

            this.Attribute.onlineTime = DateTime.Now;
        }

        /// <summary>
        /// Clears the session fields before publishing the offline event. The event therefore
        /// carries the room uuid and game type, which are kept, but no IP.
        /// </summary>
        public void Offline()
        {
            this.isOnline = false;
            this.clientIp = "";
            this.gateSessionId = "";

            Event.EventRoleOffline eventData = new Event.EventRoleOffline();
            eventData.accountId = GetAccountId();
            eventData.roomUuid = this.mRoom.GetRoomUuid();
            eventData.gameType = this.mRoom.GetGameType();
            GrainFactory.GetGrain<IEventSender>(0).SendEvent(eventData);

            this.Attribute.offlineTime = DateTime.Now;
        }

        public void SendMsgToClient(ProtoBody proto)
        {
            msgSender.SendMsgToClient(proto);
        }

        /// <summary>
        /// Compares enum values, so every level whose underlying value is at or above Junior's
        /// counts as an agent.
        /// </summary>
        public bool IsAgent()
        {
            bool ret = this.Agent.GetAgentLevel() >= Protocols.gm.EAgentLevel.Junior;

            return ret;
        }

        /// <summary>
        /// Leaders are exactly the Senior, Master and ViceMaster levels.
        /// </summary>
        public bool IsAgentLeader()
        {
            if (!IsAgent())
            {
                return false;
            }

            bool ret = this.Agent.GetAgentLevel() == Protocols.gm.EAgentLevel.Senior || this.Agent.GetAgentLevel() == Protocols.gm.EAgentLevel.Master || this.Agent.GetAgentLevel() == Protocols.gm.EAgentLevel.ViceMaster;

            return ret;
        }

        /// <summary>
        /// Only ViceMaster qualifies, so every second leader is also a leader.
        /// </summary>
        public bool IsAgentSecondLeader()
        {
            if (!IsAgent())
            {
                return false;
            }

            bool ret = this.Agent.GetAgentLevel() == Protocols.gm.EAgentLevel.ViceMaster;

            return ret;
        }

        //玩家权限，经纪人权限
        public bool IsPlayer()
        {
            // Uses equality with one level, so this is not simply the negation of IsAgent.
            return this.Agent.GetAgentLevel() == Protocols.gm.EAgentLevel.玩家;
        }

        /// <summary>
        /// Resets room data first so values from an earlier room or match cannot survive; setting
        /// the values before the reset would wipe them. Then stores the room uuid, game type and
        /// mode, and switches the play state to Room.
        /// </summary>
        public void EnterRoomState(EGameType gameType, ulong roomUuid, EPlayeModle playeModle = EPlayeModle.MN_PLAY_MODLE_NORMAL)
        {
            this.ResetState();

            this.mRoom.SetRoomUuid(roomUuid);
            this.mRoom.SetGameType(gameType);
            this.mRoom.SetPlayModle(playeModle);

            this.Attribute.SetPlayState(EPlayerState.Room);
        }

        /// <summary>
        /// Leaves the room uuid and game type as the room reset left them before switching to Play.
        /// </summary>
        public void EnterPlayState()
        {
            this.ResetState();
            this.Attribute.SetPlayState(EPlayerState.Play);
        }

        public void SetRoomUuid(ulong roomUuid)
        {
            this.mRoom.SetRoomUuid(roomUuid);
        }

        /// <summary>
        /// Only the room component is reset; attributes, race and the other components keep their
        /// values.
        /// </summary>
        private void ResetState()
        {
            this.mRoom.ResetState();
        }

        /// <summary>
        /// Keeps the game type being matched for but, unlike EnterRoomState, sets no room uuid.
        /// </summary>
        public void EnterMatchState(EGameType gameType)
        {
            this.ResetState();
            this.mRoom.SetGameType(gameType);
            this.Attribute.SetPlayState(EPlayerState.Matching);
        }


        /// <summary>
        /// Race state counts as being in a room only while a room uuid is set. For example, Race
        /// with room 42 returns true and Race with room 0 returns false.
        /// </summary>
        public bool IsInRoomState()
        {
            return this.Attribute.GetPlayState() == EPlayerState.Room || (this.Attribute.GetPlayState() == EPlayerState.Race && this.mRoom.GetRoomUuid() != 0);
        }

        public bool IsInPlayState()
        {
            return this.Attribute.GetPlayState() == EPlayerState.Play;
        }

        public bool IsInMatchState()
        {
            return this.Attribute.GetPlayState() == EPlayerState.Matching;
        }

        public bool IsInRaceState()
        {
            return this.Attribute.GetPlayState() == EPlayerState.Race;
        }

        /// <summary>
        /// The gold field is filled from the TUSD balance; the address fields come from one tuple
        /// returned by the account.
        /// </summary>
        public stRoleItem GetRoleInfo()
        {
            stRoleItem roleItem = new stRoleItem();
            roleItem.roleid = GetAccountId();
            roleItem.nickName = this.Attribute.NickName;
            roleItem.sex = this.Attribute.Sex;
            roleItem.clientIp = this.clientIp;
            roleItem.weixinHeadImgUrl = this.mAccount.GetWeixinHeadImgUrl();
            roleItem.isOnline = this.isOnline;
            roleItem.gold = this.Attribute.GetTusd();
            (string province, float lng, float lat) = this.mAccount.GetAddressInfo();
            roleItem.address = province;
            roleItem.longitude = lng;
            roleItem.latitude = lat;

            return roleItem;
        }

        /// <summary>
        /// Builds the login snapshot, with gold and tusd both carrying the TUSD balance. The invite
        /// count is mapped through the static invite table to a level, and that level's record
        /// supplies the next invite target and the room-card award. If no record exists, those two
        /// fields keep their defaults.
        /// </summary>
        public PlayerData GetPlayerData()
        {
            PlayerData loginData = new PlayerData();
            loginData.accountId = this.GetAccountId();
            loginData.nickName = this.Attribute.NickName;
            loginData.inviteSelfRoleId = this.mInvite.GetInviteSelfRoleId();
            loginData.selfIp = this.clientIp;
            loginData.sex = this.Attribute.Sex;
            loginData.weixinHeadImgUrl = this.mAccount.GetWeixinHeadImgUrl();
            loginData.gold = this.Attribute.GetTusd();
            loginData.tusd = this.Attribute.GetTusd();
            loginData.ethereumAddr = this.Attribute.GetEthereumAddr();
            (string phone, string IdNumber, string name) = this.mAccount.GetIdInfo();
            loginData.telehphone = phone;
            loginData.identityNumber = IdNumber;
            loginData.name = name;
            loginData.inviteRoleCount = (uint)this.mInvite.GetInviteRoles().Count;
            uint level = StaticDataMgr.GetInstance().invitData.GetLevel((uint)this.mInvite.GetInviteRoles().Count);
            t_invite_count record = StaticDataMgr.GetInstance().invitData.GetLevelItem(level);
            if (record != null)
            {
                loginData.nextInviteRoleCount = record.f_invite_count;
                loginData.nextInviteAwardRoomCard = record.f_room_card;
            }
            // Both lists are assigned by reference, so the snapshot shares them with this state.
            loginData.lstRaceItems = this.mRace.lstRaceItems;
            loginData.lstItems = this.Attribute.lstItems;

            // Runs the VIP expiry check before reading VIP info so the snapshot reflects its
            // result.
            mVip.CheckVipExp();
            loginData.vipInfo = this.mVip.GetVipInfo();
            loginData.bNeedBigvGuildSign = mGuild.bNeedBigvGuildSign;

            return loginData;
        }

        /// <summary>
        /// Reports the play state with room and race identifiers; roomUuid is whatever the last
        /// room reset or set left.
        /// </summary>
        public stPlayerStatus GetPlayerStatus()
        {
            stPlayerStatus status = new stPlayerStatus();
            status.playerState = this.Attribute.GetPlayState();
            status.roomUuid = this.mRoom.GetRoomUuid();
            status.gameType = this.mRoom.GetGameType();
            status.raceUuid = this.mRace.raceUuid;
            return status;
        }

        /// <summary>
        /// gold and currency both carry the TUSD balance. downRoleCount is the number of invite
        /// records, duplicates included.
        /// </summary>
        public stUserData GetstUserData()
        {
            stUserData data = new stUserData();
            data.accountId = this.mAccount.GetAccountId();
            data.nickName = this.Attribute.NickName;
            data.strAgentLevel = this.Agent.GetAgentStrLevel();
            data.gold = this.Attribute.GetTusd();
            data.currency = this.Attribute.GetTusd();
            data.accountState = this.mAccount.GetAccountState();
            data.agentState = this.Agent.GetAgencyState();
            data.downRoleCount = this.mInvite.GetInviteRoles().Count;
            data.createTime = this.mAccount.GetCreateTime();
            data.offlineTime = this.Attribute.offlineTime;
            data.inviteRole = this.mInvite.GetInviteSelfRoleId();
            data.agentName = this.Agent.GetName();
            data.phone = this.Agent.GetPhone();
            data.Region = this.Agent.GetArea();

            data.isv = this.mGuild.bBigV;
            data.bigVGuildPrefix = this.mGuild.bigVGuildPrefix;
            return data;
        }

        /// <summary>
        /// Combines agent profile fields with the player's nickname; createTime is the agent's, not
        /// the account's.
        /// </summary>
        public stAgentData GetstAgentData()
        {
            stAgentData oData = new stAgentData();
            oData.accountId = this.mAccount.GetAccountId();
            oData.name = this.Agent.GetName();
            oData.phone = this.Agent.GetPhone();
            oData.Region = this.Agent.GetArea();
            oData.agencyState = this.Agent.GetAgencyState();
            oData.strAgentLevel = this.Agent.GetAgentStrLevel();
            oData.playerNiceName = this.Attribute.NickName;
            oData.createTime = this.Agent.GetCreatTime();

            return oData;
        }
    }
}
