/*
 * Drives a server-side chess opponent from queued room messages. The owning role's SendMsgToClient
 * feeds SendMsgToRobot, and each Update drains that queue, lets the handlers set a flag and a due
 * time, and then runs four checks that make the matching room call once the time has passed. A
 * match success sets up a load-finish report one second later. An AI move notification sets up
 * OnClientSetChess with the received move after a RandomInt(4,6)-second delay, and regret and draw
 * requests set up a reply of false after a similar delay. The load and move timers share nextTime
 * and the regret and draw timers share regretTime, so setting one moves the due time of the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Orleans;
using Orleans.Core;
using Orleans.Runtime;
using System.Diagnostics;
using ProtoBuf;
using System.Collections.Concurrent;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Log;
using StaticData;
using Protocols.ChineseChess;
using Protocols.ChineseChessOnline;
using Protocols;
using Utility;
using GameLib;

namespace ChineseChessPk
{
    [ProtoContract]
    public class ChineseChessOnlineRobot
    {
        ChineseChessOnlineRoom m_room = null;
        ChineseChessOnlineRole m_role = null;
        /// <summary>
        /// Inbox of room messages, filled by SendMsgToRobot and emptied once per Update.
        /// </summary>
        List<ProtoMsg> lstMsg = new List<ProtoMsg>();

        public ChineseChessOnlineRobot()
        {
        }

        /// <summary>
        /// Must run before Update, because every handler and check uses m_room and m_role; the role
        /// calls it from its own Init.
        /// </summary>
        public void Init(ChineseChessOnlineRoom room, ChineseChessOnlineRole role)
        {
            m_room = room;
            m_role = role;
        }

        public void SendMsgToRobot(ProtoMsg msg)
        {
            lstMsg.Add(msg);
        }

        /// <summary>
        /// An exception from message handling or from a check is logged, and the robot then leaves
        /// the room through OnClientLeaveRoom, so the caller's tick keeps running.
        /// </summary>
        public void Update()
        {
            try
            {
                InnerUpdate();
            }
            catch (Exception ex)
            {
                LogSys.Warn($"[ChineseChessOnlineRobot][Update],异常错误,机器人离开房间,e.Message={ex.Message},e.StackTrace={ex.StackTrace}");
                m_room.OnClientLeaveRoom(m_role.roleid);
            }
        }

        void InnerUpdate()
        {
            // Handlers run over a copy of the queue, and afterwards the whole queue is cleared, so
            // each message is handled at most once.
            List<ProtoMsg> lstTestMsg = lstMsg.ToList();
            foreach (ProtoMsg msg in lstTestMsg)
            {
                HandleMessage(msg);
            }
            lstMsg.Clear();

            // The checks run after the handlers, so a flag set in this pass still waits for its
            // due time.
            CheckLoadFinish();
            CheckAISetChess();
            CheckAgreeRegret();
            CheckAgreeDrawn();
        }

        /// <summary>
        /// Message ids other than these four are ignored; the body is cast with as, so a body of
        /// another type reaches the handler as null.
        /// </summary>
        void HandleMessage(ProtoMsg msg)
        {
            switch ((int)msg.MsgId)
            {
                case ChineseChessOnlineMatchSuccessNtf.MsgID:
                    {
                        HandleChineseChessOnlineMatchSuccessNtf(msg.protoBody as ChineseChessOnlineMatchSuccessNtf);
                    }
                    break;
                case ChineseChessOnlineAIMoveMethodNtf.MsgID:
                    {
                        HandleChineseChessOnlineAIMoveMethodNtf(msg.protoBody as ChineseChessOnlineAIMoveMethodNtf);
                    }
                    break;
                case ChineseChessOnlineRegretNtf.MsgID:
                    {
                        HandleChineseChessOnlineRegretNtf(msg.protoBody as ChineseChessOnlineRegretNtf);
                    }
                    break;
                case ChineseChessOnlineDrawnNtf.MsgID:
                    {
                        HandleChineseChessOnlineDrawnNtf(msg.protoBody as ChineseChessOnlineDrawnNtf);
                    }
                    break;
            }
        }

        //ChineseChessOnlineMatchSuccessNtf
        bool canLoadFinish = false;
        DateTime nextTime = DateTime.Now;
        void HandleChineseChessOnlineMatchSuccessNtf(ChineseChessOnlineMatchSuccessNtf nft)
        {
            canLoadFinish = true;
            nextTime = DateTime.Now.AddSeconds(1);
        }

        void CheckLoadFinish()
        {
            if (!canLoadFinish)
                return;
            if (DateTime.Now < nextTime)
                return;

            canLoadFinish = false;
            m_room.OnClientLoadFinish(m_role.roleid);
        }

        //ChineseChessOnlineAIMoveMethodNtf
        bool canAISetChess = false;
        Action AISetChessCallback;
        void HandleChineseChessOnlineAIMoveMethodNtf(ChineseChessOnlineAIMoveMethodNtf ntf)
        {
            // The room's aiSet flag is cleared as soon as the move arrives, before the delayed
            // submission.
            m_room.aiSet = false;

            int random = RandomHelp.RandomInt(4,6);
            // The closure keeps this notification, so ntf.mv is the move submitted when the delay
            // ends; a second notification before then replaces it.
            AISetChessCallback = () => CallbackAISetChess(ntf);

            canAISetChess = true;
            nextTime = DateTime.Now.AddSeconds(random);
        }
        void CallbackAISetChess(ChineseChessOnlineAIMoveMethodNtf ntf)
        {            
            m_room.OnClientSetChess(m_role.roleid,ntf.mv);
        }
        void CheckAISetChess()
        {
            if (!canAISetChess)
                return;
            if (DateTime.Now < nextTime)
                return;

            canAISetChess = false;
            AISetChessCallback?.Invoke();
        }

        //ChineseChessOnlineRegretNtf
        bool canAgreeRegret = false;
        DateTime regretTime = DateTime.Now;
        void HandleChineseChessOnlineRegretNtf(ChineseChessOnlineRegretNtf ntf)
        {
            int random = RandomHelp.RandomInt(4, 6);
            canAgreeRegret = true;
            regretTime = DateTime.Now.AddSeconds(random);
        }
        void CheckAgreeRegret()
        {
            if (!canAgreeRegret)
                return;
            if (DateTime.Now < regretTime)
                return;

            canAgreeRegret = false;
            // Answers the regret request with false once the delay has passed.
            m_room.OnClientAgreeRegret(m_role.roleid, false);
        }

        //ChineseChessOnlineDrawnNtf
        bool canAgreeDrawn = false;
        void HandleChineseChessOnlineDrawnNtf(ChineseChessOnlineDrawnNtf ntf)
        {
            int random = RandomHelp.RandomInt(4, 6);
            regretTime = DateTime.Now.AddSeconds(random);
            canAgreeDrawn = true;
        }
        void CheckAgreeDrawn()
        {
            if (!canAgreeDrawn)
                return;
            if (DateTime.Now < regretTime)
                return;

            canAgreeDrawn = false;
            // Answers the draw request with false once regretTime has passed.
            m_room.OnClientAgreeDrawn(m_role.roleid, false);
        }
    }
}
