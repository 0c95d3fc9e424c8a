/*
 * Holds the room-wide state of one round as a protobuf-net contract: banker, dice, winners, the
 * discarder, the last operation and kong, leftover wall cards, and the settlement records. Scores
 * build up per role id through RecordRoleSettleScore, and each kong settlement is appended as its
 * own RoundSettleItem. Clear empties all of this and stamps a new start time for the next round.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Protocols;
using Protocols.Majiang;
using Protocols.MJXueLiu;

namespace MJXueLiu
{
    [ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoMember(1)]
        public stRoomLastOperationInfo lastHandCardInfo = new stRoomLastOperationInfo();//最近一次操作的卡牌信息
        [ProtoMember(2)]
        public List<ulong> huRoleId = new List<ulong>();       //已经胡牌的人
        [ProtoMember(3)]
        public System.DateTime playStartTime = System.DateTime.MinValue;    //这一局开始的时间
        [ProtoMember(4)]
        public List<uint> poolRemainCards = new List<uint>();     //这一局玩完剩下的牌
        [ProtoMember(5)]
        public ulong bankerRoleId = 0;          //庄的id
        [ProtoMember(6)]
        public int huRoleCount = 0;            //记录这一局胡牌的次数
        [ProtoMember(7)]
        public ulong fireHoleRoleId = 0;            //放炮的人id
        [ProtoMember(8)]
        public uint diceOne = 0;                //骰子
        [ProtoMember(9)]
        public uint diceTwo = 0;                //骰子
        [ProtoMember(10)]
        public ulong lastGangRoleId = 0;        //最近一次杠的人
        [ProtoMember(11)]
        public Dictionary<ulong, long> mapRoleScores = new Dictionary<ulong, long>();           //每个玩家这一局的得分
        [ProtoMember(12)]
        public List<RoundSettleItem> lstSettleItems = new List<RoundSettleItem>();              //玩家结算的条目

        public void Clear()
        {
            lastHandCardInfo.Clear();
            huRoleId.Clear();
            // Set to the current local time rather than back to MinValue, so calling Clear marks
            // the moment the new round begins.
            playStartTime = System.DateTime.Now;
            poolRemainCards.Clear();
            bankerRoleId = 0;
            diceOne = 0;
            diceTwo = 0;
            lastGangRoleId = 0;
            fireHoleRoleId = 0;
            mapRoleScores.Clear();
            lstSettleItems.Clear();
            huRoleCount = 0;
        }

        /// <summary>
        /// Adds to the role's running total, and the first call for a role creates its entry; calls
        /// with 3 and then -1 leave 2.
        /// </summary>
        public void RecordRoleSettleScore(ulong roleid, long score)
        {
            if (mapRoleScores.ContainsKey(roleid))
            {
                mapRoleScores[roleid] += score;
            }
            else
                mapRoleScores.Add(roleid, score);
        }

        /// <summary>
        /// Appends a new item on every call without checking for duplicates, so the list holds
        /// every kong settlement in the order it was recorded.
        /// </summary>
        public void RecordGangSettleItem(Protocols.MJXueLiu.EGangCardType gangType, ulong roleid, ulong otherRoleid, uint cardid)
        {
            RoundSettleItem item = new RoundSettleItem();
            item.gangType = gangType;
            item.roleid = roleid;
            item.otherRoleId = otherRoleid;
            item.cardid = cardid;
            lstSettleItems.Add(item);
        }


    }
}
