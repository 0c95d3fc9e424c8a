/*
 * Holds one round's state for a landlord card game room and is serialized with protobuf-net. Bids
 * are appended through AddRobRole. RobLordResultClassis reads those bids to choose the landlord
 * and set robScore. GetBottomScore reads the same bid list. Clear resets most round fields so the
 * instance can be reused.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Protocols.ThreeLandlord;

using ProtoBuf;

namespace ThreeLandlord
{
    /// <summary>
    /// The ProtoMember numbers are the wire tags, so renumbering them makes previously serialized
    /// data load into the wrong fields.
    /// </summary>
    [ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoMember(1)]
        public List<UInt32> bottomCards = new List<UInt32>();
        [ProtoMember(2)]
        public UInt64 lordRoleId = 0;
        [ProtoMember(3)]
        public UInt64 winRoleId = 0;
        [ProtoMember(4)]
        public stPublicScales publicScales = new stPublicScales();
        [ProtoMember(5)]
        public List<stRobLordItem> lstRobLordRoles = new List<stRobLordItem>();
        [ProtoMember(6)]
        public stOutCardItem lastOutCardItem = new stOutCardItem();
        [ProtoMember(7)]
        public HashSet<UInt64> setNotCallLords = new HashSet<UInt64>();
        [ProtoMember(8)]
        public UInt64 callRoleId = 0;
        [ProtoMember(9)]
        public List<DoubleScalesInfo> lstDoubleScales = new List<DoubleScalesInfo>();
        /// <summary>
        /// Starts at 1 and Clear puts it back to 1; RobLordResultClassis overwrites it once a
        /// landlord is chosen.
        /// </summary>
        [ProtoMember(10)]
        public int robScore = 1;
        [ProtoMember(11)]
        public Double robotChangeCardPercent = 0;

        // 清理掉一些对象引用
        public void Clear()
        {
            bottomCards.Clear();
            lordRoleId = 0;
            winRoleId = 0;
            lstRobLordRoles.Clear();
            lastOutCardItem.Clear();
            setNotCallLords.Clear();
            lstDoubleScales.Clear();
            robScore = 1;
        }

        public void AddDoubleScalesOperation(UInt64 roleid, bool bDouble)
        {
            // Records are appended in call order, and repeated calls for the same role are all
            // kept.
            DoubleScalesInfo doubleOp = new DoubleScalesInfo();
            doubleOp.bDoubleScales = bDouble;
            doubleOp.roleid = roleid;
            lstDoubleScales.Add(doubleOp);
        }

        // 添加抢地主操作信息
        public void AddRobRole(UInt64 roleid, bool bRob, Protocols.ThreeLandlord.EScoreType score)
        {
            // Returns without recording anything when the list is null.
            if (lstRobLordRoles == null)
                return;

            stRobLordItem item = new stRobLordItem();
            item.roleid = roleid;
            item.bRob = bRob;
            item.score = score;
            lstRobLordRoles.Add(item);
        }
        public Protocols.ThreeLandlord.ERobLordResult RobLordResultClassis(ref UInt64 outRoleId)
        {
            Protocols.ThreeLandlord.ERobLordResult erobResult = Protocols.ThreeLandlord.ERobLordResult.invalid;
            if (lstRobLordRoles == null)
                erobResult = Protocols.ThreeLandlord.ERobLordResult.restart;//直接重发牌
            else if (lstRobLordRoles.Count > 4)//出错判定
            {
                erobResult = Protocols.ThreeLandlord.ERobLordResult.restart;
            }
            else
            {
                // A robbing bid of eScore3 ends bidding at once, wherever it sits in the list, and
                // the first such record wins.
                foreach (stRobLordItem item in lstRobLordRoles)
                {
                    if (item.bRob && item.score == Protocols.ThreeLandlord.EScoreType.eScore3)        // 直接选定抢3分的角色，地主
                    {
                        outRoleId = item.roleid;
                        robScore = 3;
                        erobResult = Protocols.ThreeLandlord.ERobLordResult.done;
                        return erobResult;
                    }
                }
                // With no eScore3 bid, a decision is made only once there are exactly three
                // records. Any other count up to four returns next, so bidding continues.
                if(lstRobLordRoles.Count == 3)
                {
                    var lstValid = from item in lstRobLordRoles
                                   where item.bRob == true
                                   select item;

                    if (lstValid.Count() == 0)
                        erobResult = Protocols.ThreeLandlord.ERobLordResult.restart;
                    else if (lstValid.Count() == 1)
                    {
                        outRoleId = lstValid.First().roleid;
                        robScore = (int)lstValid.First().score;
                        erobResult = Protocols.ThreeLandlord.ERobLordResult.done;
                    }
                    else
                    {
                        // With several robbers, the last one in list order wins. For example, if A
                        // robs with eScore1, B passes and C robs with eScore2, then C is landlord
                        // and robScore becomes eScore2's integer value.
                        outRoleId = lstValid.Last().roleid;
                        robScore = (int)lstValid.Last().score;
                        erobResult = Protocols.ThreeLandlord.ERobLordResult.done;
                    }
                }
                else
                    erobResult = Protocols.ThreeLandlord.ERobLordResult.next;
            }
            return erobResult;
        }

        public Protocols.ThreeLandlord.EScoreType GetBottomScore()
        {
            Protocols.ThreeLandlord.EScoreType Score = EScoreType.eScore0;
            foreach (var it in lstRobLordRoles)
            {
                // Keeps the highest robbing score, compared by the enum's integer values, and
                // ignores passes.
                if (it.bRob && (int)it.score > (int)Score)
                    Score = it.score;
            }
            // An eScore3 result is reported as eScore0, the same value returned when nobody
            // robbed.
            if (Score == EScoreType.eScore3)
                return EScoreType.eScore0;
            return Score;
        }
    }
}
