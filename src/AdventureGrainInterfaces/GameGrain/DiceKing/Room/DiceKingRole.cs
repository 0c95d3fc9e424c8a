/*
 * Holds the serialized per-player data of a dice room and routes each role's side effects by
 * whether it is a robot. Messages go to the robot grain or the player grain. Leaving returns a
 * robot to the robot home, or puts a player back into play state. Gold changes are applied locally
 * for robots but through the player attribute grain for real players. RoleRoundInfo carries the
 * current round's banker bid and stakes, RoleLastRoundInfo the previous round's flags, and
 * roomRoleInfo builds the summary sent to clients.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using GameLib;
using Protocols;
using Protocols.DiceKing;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utility;

namespace DiceKing
{
    [ProtoContract]
    public class RoleRoundInfo
    {
        [ProtoMember(1)]
        public bool bRobBanker = false;
        [ProtoMember(2)]
        public stGoldPool bottomGold = new stGoldPool();
        [ProtoMember(3)]
        public bool bBottomChip = false;
        [ProtoMember(4)]
        public bool XiaZhuang = false;
        /// <summary>
        /// Adds to the big or small pool by dice type; any other type leaves both pools unchanged.
        /// </summary>
        public void AddBottomGold(EDiceResultType chipType, double gold)
        {
            if (chipType == EDiceResultType.BigDice)
            {
                bottomGold.bigPoolGold += gold;
            }
            else if (chipType == EDiceResultType.SmallDice)
            {
                bottomGold.smallPoolGold += gold;
            }
        }
    }
    [ProtoContract]
    public class RoleLastRoundInfo
    {
        [ProtoMember(1)]
        public bool bRobBanker = false;
        [ProtoMember(2)]
        public bool XiaZhuang = false;
    }

    [ProtoContract]
    public class DiceKingRole
    {
        [ProtoMember(1)]
        public ulong roleid { get; set; }

        [ProtoMember(2)]
        public string nickName = "";
        [ProtoMember(3)]
        public string weixinHeadImgUrl = "";

        [ProtoMember(4)]
        public ESeatPosition seat = ESeatPosition.None;
        [ProtoMember(5)]
        public RoleLastRoundInfo lastRoundInfo = new RoleLastRoundInfo();
        [ProtoMember(6)]
        public RoleRoundInfo roundInfo = new RoleRoundInfo();

        [ProtoMember(7)]
        public bool bRobot = false;
        [ProtoMember(8)]
        public int robotType = 0;
        [ProtoMember(9)]
        public uint buffLevel = 0;
        [ProtoMember(10)]
        public stGoldPool continueBetGold = new stGoldPool();
        [ProtoMember(11)]
        public double ropGold = 0;
        [ProtoMember(12)]
        public double gold = 0;
        [ProtoMember(13)]
        public ERoleSex sex = ERoleSex.Male;
        [ProtoMember(14)]
        public int joinRoundCount = 0;
        [ProtoMember(15)]
        public ulong roomUuid = 0;
        [ProtoMember(16)]
        public bool isAutoRob = false;
        /// <summary>
        /// Has no ProtoMember attribute, so protobuf-net leaves it out when the role is serialized.
        /// </summary>
        public int remainBankCount = 0; //当庄庄主还剩余的当庄轮数
        /// <summary>
        /// Builds a new stRoomRoleInfo on every read from the seat, the current round's stake and
        /// bid flag, the bid gold, the balance and profile fields.
        /// </summary>
        public stRoomRoleInfo roomRoleInfo
        {
            get 
            {
                stRoomRoleInfo stInfo = new stRoomRoleInfo();
                stInfo.roleid = roleid;
                stInfo.direction = seat;
                stInfo.bottomGold = roundInfo.bottomGold;
                stInfo.bRobBanker = roundInfo.bRobBanker;
                stInfo.ropGold = ropGold;
                stInfo.nickName = nickName;
                stInfo.weixinHeadImgUrl = weixinHeadImgUrl;
                stInfo.gold = gold;
                stInfo.sex = sex;
                return stInfo;
            }
        }


        public void SendMsgToClient(ProtoBody proto)
        {
            // Robot messages carry roomUuid so the robot grain resets itself when this role is in
            // a different room than its last message.
            if (bRobot)
            {
                GrainHelp.GrainFactory.GetGrain<IDiceKingRobot>(roleid.ToString())
                    .SendMsgToRobot(roleid, roomUuid, proto);
                return;
            }
            IPlayerGrain playerGrain = GrainHelp.GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            playerGrain.SendMsgToPlayer(proto);
        }

        public void HandleLeaveRoom()
        {
            if (bRobot)
            {
                List<ulong> robots = new List<ulong>();
                robots.Add(roleid);
                // The robot is handed back as a one-item list to the robot home grain with key 0.
                IRobotHomeGrain robotHomeGrain = GrainHelp.GrainFactory.GetGrain<IRobotHomeGrain>(0);
                robotHomeGrain.ReturnRobots(robots);
                return;
            }
            IPlayerGrain playerGrain = GrainHelp.GrainFactory.GetGrain<IPlayerGrain>(roleid.ToString());
            playerGrain.EnterPlayState();
        }

        public void SendSettleNtf(DiceKingRoundSettleNtf ntf)
        {
            SendMsgToClient(ntf);
            // Wins above 1000 also raise a broadcast notice. The amount is formatted to two
            // decimals with a USDT suffix, so 1234.5 becomes 1234.50USDT.
            if(ntf.selfWinGold > 1000)
            {
                ENoticeType eNoticeType = ENoticeType.EDiceKingBigAward;
                string nickName = this.nickName;
                string gameName = "欢乐摇骰";
                string goldStr = ntf.selfWinGold.ToString("f2") + "USDT";
                GrainHelp.GrainFactory.GetGrain<IMsgCenter>(0).SendNotice(eNoticeType, nickName, gameName, goldStr, "");
            }
        }

        /// <summary>
        /// Applies a signed gold change and returns the amount actually applied, which for a loss
        /// can be smaller than requested when the balance is short. bBankChange keeps automatic
        /// banker bidding on even if the balance drops below ropGold.
        /// </summary>
        public async Task<double> ChangeGold(double gold, ETusdChangeType eTusdChangeType, bool bBankChange = false)
        {
            if (bRobot)
            {
                // A robot cannot lose more than it holds. With 30 gold, a change of -50 is cut to
                // -30, and that clamped amount is what the backwater event reports and what is
                // returned.
                if (gold < 0 && this.gold < -gold)
                {
                    gold = -this.gold;
                }
                Event.EventSystemBackWaterGold ev = new Event.EventSystemBackWaterGold();
                ev.gold = gold;
                ev.type = Protocols.gm.EBackWaterType.摇摆神手机器人;
                _ = GrainHelp.GrainFactory.GetGrain<IEventSender>(0).SendEvent(ev);
                this.gold += gold;
            }
            else
            {
                IPlayerAttributeGrain playerAttribute = GrainHelp.GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
                if (gold >= 0)
                {
                    _ = playerAttribute.AddTusd(gold, eTusdChangeType);
                }
                else
                {
                    // If the balance is short, the whole current balance is taken instead. For
                    // example, a -50 change against 30 held deducts 30 and returns -30.
                    bool enough = await playerAttribute.HasEnoughTusd(- gold);
                    double loseGold = enough? -gold : await playerAttribute.GetTusd();
                    _ = playerAttribute.CheckDelTusd(loseGold, eTusdChangeType);
                    gold = - loseGold;
                }
                // The cached gold is reloaded from the attribute grain rather than adjusted
                // locally.
                this.gold = await playerAttribute.GetTusd();
            }
            // After an ordinary change, a balance below the banker bid turns automatic bidding
            // off.
            if((this.gold < ropGold) && !bBankChange)
            {
                isAutoRob = false;
            }
            return gold;
        }

        public void RecordGoldChange(double gold, ETusdChangeType type)
        {
            // Robots and zero amounts record nothing.
            if (bRobot) return;
            if(gold == 0) return;
            IPlayerAttributeGrain g = GrainHelp.GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
            g.RecordGoldChange(gold, type);
        }
    }
}
