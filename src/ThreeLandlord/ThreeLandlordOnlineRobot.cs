/*
 * Runs a server-side robot for one seat in a room. Notifications queued by SendMsgToRobot are
 * drained on each Update. Each relevant notification arms a flag and a due time, and the matching
 * Check method acts once that time has passed, calling back into the room. All phases share one
 * nextTime, so a newer arming replaces an older pending delay. Init must run before Update,
 * because the handlers read m_role and m_room, and an exception in any tick makes the robot leave
 * the room.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLib;
using Protocols.ThreeLandlord;

namespace ThreeLandlord
{
    /// <summary>
    /// 在线机器人
    /// </summary>
    [ProtoBuf.ProtoContract()]
    public class ThreeLandlordOnlineRobot
    {
        /// <summary>
        /// 所属房间
        /// </summary>
        private ThreeLandlordRoom m_room;
        private ThreeLandlordRole m_role;

        /// <summary>
        /// Holds the rob action built from its notification, so the delayed call still sees that
        /// message's minScore.
        /// </summary>
        private System.Action robLandlordCallback;
        public ThreeLandlordOnlineRobot()
        {

        }

        public void Init(ThreeLandlordRoom room, ThreeLandlordRole role)
        {
            m_room = room;
            m_role = role;
        }

        /// <summary>
        /// Messages wait here between ticks, because SendMsgToRobot only appends and nothing acts
        /// on them until Update.
        /// </summary>
        private List<ProtoMsg> lstMsg = new List<ProtoMsg>();
        public void SendMsgToRobot(ProtoMsg msg)
        {
            lstMsg.Add(msg);
        }

        public void Update()
        {
            try
            {
                InnerUpdate();
            }
            catch (Exception e)
            {
                Log.LogSys.Warn("[ThreeLandlordOnlineRobot][Update],异常错误,机器人离开房间,e.Message={0},e.StackTrace={1}", e.Message, e.StackTrace);
                // An exception from a tick is logged and ends with the robot's role leaving the
                // room, instead of passing out of Update.
                m_room.OnClientLeaveRoom(m_role.roleid);
            }
        }

        private void InnerUpdate()
        {
            // Loops over a snapshot, so a handler that appends can't break the enumeration, but
            // the Clear after it also drops anything appended during the loop.
            foreach (var item in lstMsg.ToList())
            {
                HandleMessage(item);
            }
            lstMsg.Clear();

            // The checks run after the drain. Each one clears its own flag before acting, so it
            // fires at most once per arming.
            CheckLoadFinish();
            CheckCallLandlord();
            CheckRobLandlord();
            CheckDoubleScales();
            CheckHandOutCards();
        }

        /// <summary>
        /// 处理消息
        /// </summary>
        /// <param name="msg"></param>
        private void HandleMessage(ProtoMsg msg)
        {
            // Ids not listed are ignored, and each `as` cast yields null if the body is of another
            // type.
            switch ((MsgId)msg.MsgId)
            {
                case MsgId.EThreeLandlordGoldMatchSuccessNtf:
                    HandleLandlordGoldMatchSuccessNtf(msg.protoBody as ThreeLandlordGoldMatchSuccessNtf);
                    break;
                case MsgId.EThreeLandlordNeedCallLandlordNtf:
                    HandleThreeLandlordNeedCallLandlordNtf(msg.protoBody as ThreeLandlordNeedCallLandlordNtf);
                    break;
                case MsgId.EThreeLandlordNeedRobLandlordNtf:
                    HandleThreeLandlordNeedRobLandlordNtf(msg.protoBody as ThreeLandlordNeedRobLandlordNtf);
                    break;
                case MsgId.EThreeLandlordShowDoubleScalesNtf:
                    HandleThreeLandlordShowDoubleScalesNtf(msg.protoBody as ThreeLandlordShowDoubleScalesNtf);
                    break;
                case MsgId.EThreeLandlordNeedHandOutCardNtf:
                    HandleLandlordNeedHandOutCardNtf(msg.protoBody as ThreeLandlordNeedHandOutCardNtf);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 金币场匹配成功
        /// </summary>
        /// <param name="ntf"></param>
        private void HandleLandlordGoldMatchSuccessNtf(ThreeLandlordGoldMatchSuccessNtf ntf)
        {
            // Load finish is reported one second later, and unlike the call, rob and play
            // handlers, this one doesn't compare role ids.
            nextTime = DateTime.Now.AddSeconds(1);
            canLoadFinish = true;
        }

        private bool canLoadFinish = false;
        private void CheckLoadFinish()
        {
            if (!canLoadFinish)
                return;
            if (DateTime.Now < nextTime)
                return;
            canLoadFinish = false;

            m_room.OnClientLoadFinish(m_role.roleid);
        }

        /// <summary>
        /// 是否能角色能否叫地主（抢地主）
        /// </summary>
        private bool canCallLandlord = false;
        /// <summary>
        /// 处理角色叫(抢)地主通知
        /// </summary>
        /// <param name="ntf"></param>
        private void HandleThreeLandlordNeedCallLandlordNtf(ThreeLandlordNeedCallLandlordNtf ntf)
        {
            if (m_role.roleid != ntf.roleId)
                return;
            // A random delay from RandomInt(2, 4) seconds passes before the robot answers.
            int randomSeconds = Utility.RandomHelp.RandomInt(2, 4);
            nextTime = DateTime.Now.AddSeconds(randomSeconds);
            canCallLandlord = true;
        }

        private void CheckCallLandlord()
        {
            if (!canCallLandlord)
                return;
            if (DateTime.Now < nextTime)
                return;
            canCallLandlord = false;

            // The score from CalCallLordScore2 decides the answer: EScoreType_NONE means decline,
            // and any other value calls with that score.
            EScoreType func = m_role.CalCallLordScore2();
            bool nRet = false;
            if (func != EScoreType.EScoreType_NONE)
                nRet = true;
            m_room.OnClientCallLandlord(m_role.roleid, nRet, func);
        }

        /// <summary>
        /// 处理角色抢地主通知
        /// </summary>
        /// <param name="ntf"></param>
        private void HandleThreeLandlordNeedRobLandlordNtf(ThreeLandlordNeedRobLandlordNtf ntf)
        {
            if (m_role.roleid != ntf.roleId)
                return;
            int randomSeconds = Utility.RandomHelp.RandomInt(2, 4);
            // The closure captures this ntf, so if a newer rob notice arrives first, its callback
            // replaces this one.
            robLandlordCallback = () =>
            {
                CallbackRobLandlord(ntf);
            };
            nextTime = DateTime.Now.AddSeconds(randomSeconds);
            canRobLandlord = true;
        }

        private void CallbackRobLandlord(ThreeLandlordNeedRobLandlordNtf ntf)
        {
            EScoreType func = m_role.CalCallLordScore2();
            bool nRet = false;
            if (func != EScoreType.EScoreType_NONE)
                nRet = true;
            // Compares the enum by underlying value, so a score below the notification's minScore
            // turns into a decline with EScoreType_NONE.
            if (func < ntf.minScore)
            {
                nRet = false;
                func = EScoreType.EScoreType_NONE;
            }
            m_room.OnClientRobLandlord(m_role.roleid, nRet, func);
        }

        /// <summary>
        /// 是否能角色能否抢地主
        /// </summary>
        private bool canRobLandlord = false;
        private void CheckRobLandlord()
        {
            if (!canRobLandlord)
                return;
            if (DateTime.Now < nextTime)
                return;
            canRobLandlord = false;

            // The null-conditional call does nothing if no rob notice has stored a callback yet.
            robLandlordCallback?.Invoke();
        }

        /// <summary>
        /// 处理明倍通知
        /// </summary>
        /// <param name="ntf"></param>
        private void HandleThreeLandlordShowDoubleScalesNtf(ThreeLandlordShowDoubleScalesNtf ntf)
        {
            // There is no role id check here, so every robot in the room arms its double decision
            // on each show-double notice.
            int randomSeconds = Utility.RandomHelp.RandomInt(2, 4);
            nextTime = DateTime.Now.AddSeconds(randomSeconds);
            canDoubleScales = true;
        }

        private bool canDoubleScales = false;
        private void CheckDoubleScales()
        {
            if (!canDoubleScales)
                return;
            if (DateTime.Now < nextTime)
                return;
            canDoubleScales = false;

            bool isDouble = m_role.CalIsDouble();
            m_room.OnClientDoubleScales(m_role.roleid, isDouble);
        }

        /// <summary>
        /// 是否能角色能否出牌
        /// </summary>
        private bool canHandOutCards = false;
        /// <summary>
        /// A single due time shared by all phases. It starts at construction time, so no check is
        /// held back before a handler sets it.
        /// </summary>
        private DateTime nextTime = DateTime.Now;
        /// <summary>
        /// 处理角色出牌通知
        /// </summary>
        /// <param name="ntf"></param>
        private void HandleLandlordNeedHandOutCardNtf(ThreeLandlordNeedHandOutCardNtf ntf)
        {
            if (m_role.roleid != ntf.roleid)
                return;
            int randomSeconds = Utility.RandomHelp.RandomInt(2, 4);
            nextTime = DateTime.Now.AddSeconds(randomSeconds);
            canHandOutCards = true;
        }

        private void CheckHandOutCards()
        {
            if (!canHandOutCards)
                return;
            if (DateTime.Now < nextTime)
                return;
            canHandOutCards = false;

            List<uint> lstCards = new List<uint>();
            bool bFlag = false;
            // The robot leads freely when no one has played yet (roleid 0) or the last play was
            // its own. Otherwise the else branch passes with an empty list.
            if (m_room.roundInfo.lastOutCardItem.roleid == 0 || m_room.roundInfo.lastOutCardItem.roleid == m_role.roleid)
            {
                lstCards = m_role.GetActiveOutCards();
                
                // If the choice fails CanOutTheCards, the robot logs and asks GetActiveOutCards
                // again, and it doesn't check that second result.
                if (!HelpAsset.ThreeLandlord.ThreeLandlordHelp.CanOutTheCards(lstCards))
                {
                    Log.LogSys.Warn("AI判断牌型出错，lstCards.Count={0}", lstCards.Count);
                    lstCards.Clear();
                    lstCards = m_role.GetActiveOutCards();
                }
                // If nothing was chosen but cards remain, the robot plays the first hand card
                // alone and logs the hand as ids each followed by a comma, such as "3,17,".
                if (lstCards.Count() == 0 && m_role.roundInfo.handCards.Count() > 0)
                {
                    lstCards.Add(m_role.roundInfo.handCards[0]);
                    string handCard = "";
                    foreach (var item in m_role.roundInfo.handCards)
                    {
                        handCard += item + ",";
                    }
                    Log.LogSys.Warn("AI判断牌型出错，handCard=" + handCard);


                }
            }
            else
            {
                lstCards = new List<uint>();
            }
            // bFlag true sends lstCards as a play, and false with an empty list is a pass.
            if (lstCards.Count() != 0)
                bFlag = true;
            m_room.OnClientHandOutCards(m_role.roleid, bFlag, lstCards);
        }
    }
}
