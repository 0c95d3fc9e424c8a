/*
 * Drives a computer opponent in an online Gobang room by reacting to the server notices the room
 * sends it. SendMsgToRobot only queues messages; each Update drains the queue, and each handled
 * notice arms a one-shot flag together with a due time. The Check methods then perform the
 * matching room action once its due time has passed, and they clear the flag first. Loading and
 * chess placement share nextTime, while regret and draw replies share waitTime. Any exception
 * during an update makes the robot leave the room.
 */
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using Gobang;
using System;
using System.Collections.Generic;
using Orleans;
using Log;
using Protocols.Gobang;
using Protocols.GobangOnline;
using StaticData;
using System.Linq;
using GameLib;
using AdventureGrainInterfaces;
using ProtoBuf;

namespace GobangPk
{
    [ProtoContract]
    public class GobangOnlineRobot
    {
        private GobangOnlineRoom m_room;
        private GobangOnlineRole m_role;
        /// <summary>
        /// White until a round-start notice decides the colour, which is then passed to GobangAI
        /// when choosing a move.
        /// </summary>
        EChessType chessType;
        /// <summary>
        /// Filled by SendMsgToRobot and emptied at the start of every InnerUpdate.
        /// </summary>
        List<ProtoMsg> lstMsg = new List<ProtoMsg>();

        /// <summary>
        /// Shared by load-finish and set-chess, so a later notice overwrites the due time of an
        /// earlier one that is still pending.
        /// </summary>
        DateTime nextTime = DateTime.Now;
        /// <summary>
        /// Shared by the regret and draw replies in the same way that nextTime is shared.
        /// </summary>
        DateTime waitTime = DateTime.Now;

        bool canLoadFinish = false;
        bool canSetChess = false;
        bool canAgreeRegret = false;
        bool canAgreeDrawn = false;

        public GobangOnlineRobot()
        {
            chessType = EChessType.White;
        }

        public void Init(GobangOnlineRoom room, GobangOnlineRole role)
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
                // The robot recovers by leaving the room under its own roleid, whether the
                // exception came from handling a message or from a room call.
                LogSys.Warn($"[GobangOnlineRobot][Update],异常错误,机器人离开房间,e.Message={e.Message},e.StackTrace={e.StackTrace}");
                m_room.OnClientLeaveRoom(m_role.roleid);
            }
        }

        private void InnerUpdate()
        {
            // Iterates over a copy, so adding to lstMsg while handling does not break the loop;
            // the Clear that follows also removes anything added during the loop.
            foreach (var item in lstMsg.ToList())
            {
                HandleMessage(item);
            }
            lstMsg.Clear();

            // The checks run after the messages are handled, so a due time set in this update is
            // checked at once but only fires after it has passed.
            CheckLoadFinish();
            CheckSetChess();
            CheckAgreeRegret();
            CheckAgreeDrawn();
        }

        /// <summary>
        /// Message ids not listed here are ignored; the `as` casts give null if a body has a
        /// different type.
        /// </summary>
        private void HandleMessage(ProtoMsg msg)
        {
            if(msg.MsgId == (int)ProtoMsgId.ID_S2C_Gobang_Online_Match_Success)
            {
                HandleGobangOnlineMatchSuccessNtf(msg.protoBody as GobangOnlineMatchSuccessNtf);
            }
            else if(msg.MsgId == (int)ProtoMsgId.ID_S2C_Gobang_Online_Round_Start)
            {
                HandleGobangOnlineRoundStartNtf(msg.protoBody as GobangOnlineRoundStartNtf);
            }
            else if (msg.MsgId == (int)ProtoMsgId.ID_S2C_Gobang_Online_Need_Set_Chess)
            {
                HandleGobangOnlineNeedSetChessNtf(msg.protoBody as GobangOnlineNeedSetChessNtf);
            }
            else if (msg.MsgId == (int)ProtoMsgId.ID_S2C_Gobang_Online_Regret)
            {
                HandleGobangOnlineRegretNtf(msg.protoBody as GobangOnlineRegretNtf);
            }
            else if (msg.MsgId == (int)ProtoMsgId.ID_S2C_Gobang_Online_Drawn)
            {
                HandleGobangOnlineDrawnNtf(msg.protoBody as GobangOnlineDrawnNtf);
            }
        }

        private void HandleGobangOnlineMatchSuccessNtf(GobangOnlineMatchSuccessNtf nft)
        {
            // The robot reports loading finished one second after the match-success notice
            // arrives.
            nextTime = DateTime.Now.AddSeconds(1);
            canLoadFinish = true;
        }

        private void CheckLoadFinish()
        {
            if (canLoadFinish == false) return;

            if (DateTime.Now < nextTime) return;

            canLoadFinish = false;

            m_room.OnClientLoadFinish(m_role.roleid);
        }

        private void HandleGobangOnlineRoundStartNtf(GobangOnlineRoundStartNtf ntf)
        {
            // The robot whose roleid moves first plays Black; every other robot plays White.
            if(ntf.firstRoleid == m_role.roleid)
            {
                chessType = EChessType.Black;
            }
            else
            {
                chessType = EChessType.White;
            }
        }

        private void HandleGobangOnlineNeedSetChessNtf(GobangOnlineNeedSetChessNtf ntf)
        {
            // Need-set-chess notices are broadcast, so those addressed to the other player are
            // ignored.
            if (ntf.roleid != m_role.roleid)
            {
                return;
            }
            // A random delay in seconds from RandomInt(4, 6) before moving.
            int delaySecond = Utility.RandomHelp.RandomInt(4,6);
            nextTime = DateTime.Now.AddSeconds(delaySecond);
            canSetChess = true;
        }

        private void CheckSetChess()
        {
            if (canSetChess == false) return;

            if (DateTime.Now < nextTime) return;

            canSetChess = false;

            // The error rate comes from the race robot config keyed by robotRaceRank and is scaled
            // from a percentage, so 20 becomes 0.2; it stays 0 when no config exists.
            double errorPercent = 0;
            var raceRobotGobangCfg = StaticDataMgr.GetInstance().raceRobotGobangConfig.GetConfig((uint)m_role.robotRaceRank);
            if(raceRobotGobangCfg != null)
            {
                errorPercent = raceRobotGobangCfg.f_errorPercent / 100f;
            }

            var pos = GobangAI.GetPosition(m_room.roundInfo.ChessTypes, chessType, errorPercent);
            var result = m_role.SetChess(pos.x, pos.y);
            // The flag is already cleared, so a failed placement is not retried until another
            // need-set-chess notice arrives.
            if (result.SetSuccess == false) return;

            // The room hears about the move only after the role has accepted the placement, and it
            // receives the win flag and score from that result.
            m_room.OnClientRoleSetChess(m_role.roleid, pos, result.IsWin, result.score);
        }

        private void HandleGobangOnlineRegretNtf(GobangOnlineRegretNtf ntf)
        {
            int delaySecond = Utility.RandomHelp.RandomInt(4, 6);
            waitTime = DateTime.Now.AddSeconds(delaySecond);
            canAgreeRegret = true;
        }

        private void CheckAgreeRegret()
        {
            if (canAgreeRegret == false) return;

            if (DateTime.Now < waitTime) return;

            canAgreeRegret = false;
            var regretPosLst = new List<stChessPosition>();
            // Each regret request is answered with a refusal (false) and an empty position list.
            m_room.OnClientAgreeRegret(m_role.roleid, false, regretPosLst);
        }

        private void HandleGobangOnlineDrawnNtf(GobangOnlineDrawnNtf ntf)
        {
            int delaySecond = Utility.RandomHelp.RandomInt(4, 6);
            waitTime = DateTime.Now.AddSeconds(delaySecond);
            canAgreeDrawn = true;
        }

        private void CheckAgreeDrawn()
        {
            if (canAgreeDrawn == false) return;

            if (DateTime.Now < waitTime) return;

            canAgreeDrawn = false;
            // Each draw offer is answered with a refusal.
            m_room.OnClientAgreeDrawn(m_role.roleid , false);
        }
    }
}
