/*
 * Drives a server-side robot in a finger-guessing room. Messages queued through SendMsgToRobot are
 * drained on each Update and set flags. A match-success notice leads to reporting load finished,
 * and a need-hand-out notice leads to a random hand, each about one second after its notice. Both
 * paths share one nextTime deadline. Any exception during an update makes the robot leave the
 * room. Init must run before Update so the room and role are set.
 */
using Log;
using System;
using System.Collections.Generic;
using System.Linq;
using GameLib;
using Protocols.FingerOnline;
using Utility;

namespace FingerPk
{
    public class FingerOnlineRobot
    {
        FingerOnlineRoom m_room;
        FingerOnlineRole m_role;

        /// <summary>
        /// Holds messages between updates; they are handled in arrival order on the next Update and
        /// then cleared.
        /// </summary>
        List<ProtoMsg> lstMsg = new List<ProtoMsg>();


        public void Init(FingerOnlineRoom room, FingerOnlineRole role)
        {
            m_room = room;
            m_role = role;
        }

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
                LogSys.Warn("[FingerOnlineRobot][Update],异常错误,机器人离开房间,e.Message=" + e.Message + ",e.StackTrace=" + e.StackTrace);
                // Leaving the room after a failure means a broken robot does not stay seated with
                // no one acting for it.
                m_room.OnClientLeaveRoom(m_role.roleid);
            }
        }

        private void InnerUpdate()
        {
            // A snapshot is iterated so the loop does not enumerate the live list while messages
            // are being handled.
            foreach (ProtoMsg msg in lstMsg.ToList())
            {
                HandleMessage(msg);
            }
            lstMsg.Clear();

            CheckLoadFinish();
            CheckHandOut();
        }

        private void HandleMessage(ProtoMsg msg)
        {
            if (msg.MsgId == (int)ProtoMsgId.ID_S2C_Finger_Online_Match_Success)
            {
                HandleFingerOnlineMatchSuccessNtf(msg.protoBody as FingerOnlineMatchSuccessNtf);
            }
            if (msg.MsgId == (int)ProtoMsgId.ID_S2C_Finger_Online_Need_Hand_Out)
            {
                HandleFingerOnlineNeedHandOutNtf(msg.protoBody as FingerOnlineNeedHandOutNtf);
            }
        }

        /// 匹配成功
        bool canLoadFinish = false;
        /// <summary>
        /// Shared by load-finish and hand-out; a hand-out notice arriving before load-finish fires
        /// pushes the load-finish report back too.
        /// </summary>
        DateTime nextTime = DateTime.Now;
        private void HandleFingerOnlineMatchSuccessNtf(FingerOnlineMatchSuccessNtf nft)
        {
            nextTime = DateTime.Now.AddSeconds(1);
            canLoadFinish = true;
        }

        private void CheckLoadFinish()
        {
            if (!canLoadFinish) return;
            if (DateTime.Now < nextTime) return;
            canLoadFinish = false;
            m_room.OnClientLoadFinish(m_role.roleid);
        }

        /// 出拳
        bool canHandOut = false;
        private void HandleFingerOnlineNeedHandOutNtf(FingerOnlineNeedHandOutNtf nft)
        {
            nextTime = DateTime.Now.AddSeconds(1);
            canHandOut = true;
        }

        private void CheckHandOut()
        {
            if (!canHandOut) return;
            if (DateTime.Now < nextTime) return;
            canHandOut = false;
            // Picks a random value between 1 and 3 and casts it to EFingerType as the hand.
            int type = RandomHelp.RandomInt(1, 3);
            m_room.OnClientHandOut(m_role.roleid, (EFingerType)type);
        }
    }
}
