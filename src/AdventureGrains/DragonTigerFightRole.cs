/*
 * Models one participant in a dragon-tiger room, which is either a robot or a real player, and can
 * be serialized with protobuf. Each outward action branches on bRobot: robots are handled
 * in-process through the attached robot object and the robot home grain, while players go through
 * their player and attribute grains, keyed by roleid as a string. Init must run before OnTick or
 * SendSettleNtf, because those use m_room and the initialized robot. Robot gold is kept only in
 * this object, while player gold is reread from the attribute grain after each change.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Orleans;
using Protocols;
using Protocols.DragonTigerFight;
using Protocols.gm;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utility;

namespace DragonTigerFight
{
    [ProtoContract]
    public class DragonTigerFightRole
    {
        [ProtoMember(1)]
        public ulong roleid { get; set; }
        [ProtoMember(2)]
        public string nickName = "";
        [ProtoMember(3)]
        public string weixinHeadImgUrl = "";
        [ProtoMember(4)]
        public ESeatPosition seat = Protocols.DragonTigerFight.ESeatPosition.None;
        [ProtoMember(5)]
        public RoleLastRoundInfo lastRoundInfo = new RoleLastRoundInfo();
        [ProtoMember(6)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();
        [ProtoMember(7)]
        public bool bRobot = false;
        [ProtoMember(8)]
        public DragonTigerFightRobot robot = new DragonTigerFightRobot();
        [ProtoMember(9)]
        public uint buffLevel = 0;
        [ProtoMember(10)]
        public Protocols.DragonTigerFight.stGoldPool continueBetGold = new Protocols.DragonTigerFight.stGoldPool();
        [ProtoMember(11)]
        public double gold = 0;
        [ProtoMember(12)]
        public ERoleSex sex = ERoleSex.ERoleSex_Male;
        [ProtoMember(13)]
        public double ropGold = 0;
        [ProtoMember(14)]
        public eRobotType robotType = eRobotType.None;
        [ProtoMember(15)]
        public int joinRoundCount = 0;
        [ProtoMember(16)]
        public bool isAutoRob = false;

        /// <summary>
        /// Has no ProtoMember tag, so this count is not carried through protobuf serialization.
        /// </summary>
        public int remainBankCount = 0;

        /// <summary>
        /// Not serialized either; it comes only from the constructor, so every grain call below
        /// depends on this instance having been constructed rather than only deserialized.
        /// </summary>
        private IGrainFactory GrainFactory;

        public DragonTigerFightRole(IGrainFactory GrainFactory)
        {
            this.GrainFactory = GrainFactory;
        }

        public DragonTigerFightRoom m_room;
        /// <summary>
        /// Both the room reference and the robot's back-reference are set here; the robot gets this
        /// role so it can act on its behalf.
        /// </summary>
        public void Init(DragonTigerFightRoom room)
        {
            m_room = room;
            robot.Init(room, this);
        }

        public void OnTick()
        {
            robot.Update();
        }

        /// <summary>
        /// Builds a new snapshot on every read, so editing the returned item never changes this
        /// role.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get
            {
                stRoomRoleInfo item = new stRoomRoleInfo();
                item.roleid = roleid;
                item.direction = seat;
                item.bottomGold = roundInfo.bottomGold;
                item.bRobBanker = roundInfo.bRobBanker;
                item.nickName = nickName;
                item.weixinHeadImgUrl = weixinHeadImgUrl;
                item.gold = gold;
                item.sex = sex;
                item.ropGold = ropGold;
                return item;
            }
        }

        /// <summary>
        /// The same protocol body reaches either the in-process robot or the player's grain, so
        /// callers never need to check bRobot themselves.
        /// </summary>
        public void SendMsgToClient(ProtoBody proto)
        {
            if (bRobot)
            {
                robot.SendMsgToRobot((GameLib.ProtoMsg)proto);
            }
            else
            {
                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                player.SendMsgToPlayer((GameLib.ProtoMsg)proto);
            }
        }

        /// <summary>
        /// Robots go back to the shared robot home grain with key 0, while players are moved back
        /// to their play state.
        /// </summary>
        public async void HandleLeaveRoom()
        {
            if(bRobot)
            {
                List<ulong> lstRoleId = new List<ulong>();
                lstRoleId.Add(roleid);
                IRobotHomeGrain robotGrain = GrainFactory.GetGrain<IRobotHomeGrain>(0);
                robotGrain.ReturnRobots(lstRoleId);
            }
            else
            {
                IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
                await player.EnterPlayState();
            }
        }

        /// <summary>
        /// Starts from the room's base notice, copies the fields shared by everyone from ntfCopy,
        /// then sets selfRoleid and selfWinGold for this recipient; selfWinGold is only overwritten
        /// when this role has an entry in the round's settle map.
        /// </summary>
        public void SendSettleNtf(DragonTigerFightRoundSettleNtf ntfCopy)
        {
            DragonTigerFightRoundSettleNtf ntf = m_room.GetSettleNtf();
            ntf.cardInfo = ntfCopy.cardInfo;
            ntf.maxWinRoleItem = ntfCopy.maxWinRoleItem;
            ntf.maxWinGold = ntfCopy.maxWinGold;
            ntf.lastCardDetailInfoLst = ntfCopy.lastCardDetailInfoLst;
            ntf.bankerWinGold = ntfCopy.bankerWinGold;
            ntf.mapRoles = ntfCopy.mapRoles;
            ntf.historyInfo = ntfCopy.historyInfo;
            ntf.selfRoleid = roleid;
            if (m_room.roundInfo.mapSettleGold.ContainsKey(roleid))
            {
                ntf.selfWinGold = m_room.roundInfo.mapSettleGold[roleid];
            }
            SendMsgToClient(ntf);
            // A broadcast notice is sent only above 1000; for example 1200.5 is sent as the text
            // 1200.50, because of the f2 format.
            if(ntf.selfWinGold >1000)
            {
                GrainFactory.GetGrain<IMsgCenter>(0).SendNotice(Protocols.ENoticeType.DragonTigerFightNoticeType, nickName, "龙虎斗", ntf.selfWinGold.ToString("f2") + "USDT", "");
            }
        }

        /// <summary>
        /// Returns the amount actually applied, which can be smaller in size than the amount
        /// requested, so callers should use the return value rather than their input.
        /// </summary>
        public async Task<double> ChangeGold(double gold, ETusdChangeType changeType,bool bBankChange = false)
        {
            if (bRobot)
            {
                // Robot losses are clamped to the current balance: with gold 30 and a request of
                // -50, the applied value becomes -30 and the balance ends at 0. The event then
                // reports the clamped value.
                if (gold < 0 && this.gold < -gold)
                {
                    gold = -this.gold;
                }

                Event.EventSystemBackWaterGold ev = new Event.EventSystemBackWaterGold();
                ev.gold = gold;
                ev.type = EBackWaterType.DragonTigerFight;
                GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                this.gold = this.gold + gold;
            }
            else
            {
                IPlayerAttributeGrain playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                if (gold >= 0)
                {
                    playerAttribute.AddTusd(gold, changeType);
                }
                else
                {
                    // Players who cannot cover a loss lose their whole balance instead: with a
                    // balance of 20 and a request of -50, loseGold is 20 and the method returns
                    // -20.
                    bool enough = await playerAttribute.HasEnoughTusd(-gold);
                    double loseGold;
                    if (enough)
                        loseGold = -gold;
                    else
                        loseGold = await playerAttribute.GetTusd();

                    playerAttribute.CheckDelTusd(loseGold, changeType);
                    gold = -loseGold;
                }
                //get self gold
                this.gold = await playerAttribute.GetTusd();
            }

            //stop OneKeyRob if has not enough gold
            if (this.gold < ropGold && !bBankChange)
            {
                // With gold 80 and ropGold 100, auto-rob is switched off; changes made for the
                // bank keep it on.
                isAutoRob = false;
            }
            return gold;
        }

        /// <summary>
        /// Skips robots and zero amounts, so only nonzero player changes are recorded.
        /// </summary>
        public void RecordGoldChange(double gold, Protocols.ETusdChangeType type)
        {
            if (bRobot) return;
            if (gold == 0) return;
            IPlayerAttributeGrain playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
            playerAttribute.RecordGoldChange(gold, type);
        }

        /// <summary>
        /// Fetches role info from the player grain even for robots; only the online flag is forced
        /// to true for robots.
        /// </summary>
        public async Task<Protocols.stRoleItem> GetRoleInfo()
        {
            IPlayerGrain player = GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            Protocols.stRoleItem roleInfo = await player.GetRoleInfo();
            //DragonTiger not see robot, so make robot as Online
            if (bRobot)  roleInfo.isOnline = true;
            return roleInfo;
        }
    }
}
