/*
 * Acts as a computer-controlled player in a majiang room: the server pushes notifications into a
 * queue, and each Update drains that queue and runs any timed callbacks that are due. Most
 * handlers don't answer at once. They schedule a callback a few seconds ahead, which then reports
 * back to MJXueLiuRoom (load finished, card played, cards exchanged, que type chosen). Hand
 * tracking and card choice are delegated to MJXueLiuAI, which the round-start notification
 * initializes. Init must run before Update, because the error path and every callback use the
 * stored room and role.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Protocols.Role;
using Protocols.MJXueLiu;
using BaseData;
using Protocols.Majiang;
using Utility;
using ProtoBuf;
using GameLib;


namespace MJXueLiu
{
    [ProtoContract]
    public class MJXueLiuRobot
    {
        MJXueLiuRoom m_room;
        MJXueLiuRole m_role;

        /// <summary>
        /// Filled by SendMsgToRobot and emptied as a whole on each InnerUpdate.
        /// </summary>
        List<ProtoMsg> lstMsg = new List<ProtoMsg>();
        /// <summary>
        /// Pairs of due time and action. An action runs on the first Update at or after its due
        /// time, so the real delay is the scheduled one plus up to one update interval.
        /// </summary>
        List<(DateTime,Action)> callbacks = new List<(DateTime, Action)>();
        MJXueLiuAI ai = new MJXueLiuAI();


        public MJXueLiuRobot()
        {
        }

        public void Init(MJXueLiuRoom room, MJXueLiuRole role)
        {
            this.m_room = room;
            this.m_role = role;
        }

        public void SendMsgToRobot(ProtoMsg msg)
        {                     
            lstMsg.Add(msg);            
        }

        /// <summary>
        /// An exception anywhere in processing is logged and makes this robot leave the room
        /// through OnClientLeaveRoom. The rest of that update's work is skipped.
        /// </summary>
        public void Update()
        {
            try
            {
                InnerUpdate();
            }
            catch (Exception e)
            {
                Log.LogSys.Warn("[MJXueLiuRobot][Update],异常错误,机器人离开房间,e.Message=" + e.Message + ",e.StackTrace=" + e.StackTrace);
                this.m_room.OnClientLeaveRoom(m_role.roleid);
            }            
        }

        void InnerUpdate()
        {

            // Iterates over a snapshot so the handlers never enumerate lstMsg itself.
            ProtoMsg[] aryTmp = lstMsg.ToList().ToArray();
            foreach (ProtoMsg m in aryTmp)
            {
                HandleMessage(m);
            }
            lstMsg.Clear();

            // Due callbacks are collected and removed before any of them runs. A callback that
            // schedules another therefore doesn't disturb this loop, and the new entry waits for a
            // later Update.
            var finishsCallbacks = callbacks.Where((item) => item.Item1 <= DateTime.Now).ToList();
            callbacks.RemoveRange(finishsCallbacks);
            foreach(var item in finishsCallbacks)
            {
                item.Item2();
            }
        }

        /// <summary>
        /// Every branch is checked for each message, and ids that match no branch are ignored.
        /// Bodies are cast with "as", so a body of an unexpected type reaches its handler as null.
        /// </summary>
        void HandleMessage( ProtoMsg msg)
        {
            if(msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CGoldMatchSuccessNtf)
            {
                HandleMJXueLiuMatchSuccessNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuGoldMatchSuccessNtf);
            }

            if(msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CStartPlayNtf)
            {
                HandleMJXueLiuMJXueLiuRoundStartNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuRoundStartNtf);
            }

            if(msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CGetNewCardNtf)
            {
                HandleMJXueLiuGetNewCardNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuGetNewCardNtf);
            }                      

            if(msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CNeedHandCardNtf)
            {
                HandleMJXueLiuNeedHandCardNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuNeedHandCardNtf);
            }

            if(msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CPengHuCardNtf)
            {
                HandleMJXueLiuPengHuCardNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuPengHuCardNtf);
            }

            if(msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CSendRobotOtherReadyInfoNtf)
            {
                HandleMJRobotNotifyReadyInfoNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuRobotNotifyReadyInfoNtf);
            }

            if(msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CNewCardNtf)
            {
                HandleMJXueLiuHandOutCardNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuHandOutCardNtf);
            }

            if (msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CLeftTimeOutCardNtf)
            {
                HandleMJXueLiuTimerOutCardNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuTimerOutCardNtf);
            }
            if (msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CNeedExchangeCardsNtf)
            {
                HandleMJXueLiuNeedExchangeCardsNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuNeedExchangeCardsNtf);
            }
            if (msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CExchangeCardsCompletedNtf)
            {
                HandleMJXueLiuExchangeCardsCompletedNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuExchangeCardsCompletedNtf);
            }
            if(msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CNeedDingQueNtf)
            {
                HandleMJXueLiuNeedDingQueNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuNeedDingQueNtf);
            }
            if (msg.MsgId == (int)Protocols.MsgId.MIDMJXueLiuS2CDingQueCompletedNtf)
            {
                HandleMJXueLiuDingQueCompletedNtf(msg.protoBody as Protocols.MJXueLiu.MJXueLiuDingQueCompletedNtf);
            }
        }

        void HandleMJXueLiuMatchSuccessNtf(MJXueLiuGoldMatchSuccessNtf nft)
        {
            // Loading is reported as finished one second after the match succeeds.
            DateTime time = DateTime.Now.AddSeconds(1);
            Action callback = () => CallbackLoadFinish();
            callbacks.Add((time, callback));
        }

        void CallbackLoadFinish()
        {
            this.m_room.OnClientLoadFinish(m_role.roleid);
        }

        void HandleMJXueLiuMJXueLiuRoundStartNtf(MJXueLiuRoundStartNtf nft)
        {
            // The AI is reset with this room and role at each round start, before any draw or
            // discard notification for that round is handled.
            this.ai.Init(m_room, m_role);
        }

        void HandleMJXueLiuGetNewCardNtf(MJXueLiuGetNewCardNtf ntf)
        {
            // Forwarded for every player's draw; the AI receives the drawing role id along with
            // the card.
            ai.DrawNewCardNtf(ntf.cardid, ntf.cardRoleId);           
        }

        void HandleMJXueLiuNeedHandCardNtf(MJXueLiuNeedHandCardNtf ntf)
        {
            // Acts only on this robot's own turn, and never once the AI has already won
            // (bAlreadyHu).
            if(ntf.cardRoleId != m_role.roleid)
            {
                return;
            }
            if(this.ai.bAlreadyHu == true)
            {
                return;
            }

            // Delay in seconds from RandomHelp.RandomInt(2, 4), so the robot's reply comes after a
            // pause instead of at once.
            int randomTime = RandomHelp.RandomInt(2, 4);

            DateTime time = DateTime.Now.AddSeconds(randomTime);
            Action callback = () => CallbackHandOutCard();
            callbacks.Add((time, callback));            
            
        }

        void CallbackHandOutCard()
        {
            // The AI picks the card, the room is told, and only then is the card removed from the
            // AI's hand and its first-out state reset.
            uint selectCard = ai.SelectBestCard();
            m_room.OnClientHandOutCard(m_role.roleid, selectCard);
            ai.RemoveHandCard(selectCard);
            ai.ResetFistOutCard();
        }

        void HandleMJXueLiuPengHuCardNtf(MJXueLiuPengHuCardNtf ntf)
        {
            // Peng/hu offers meant for other players are ignored.
            if (ntf.roleId != m_role.roleid)
            {
                return;
            }

            int randomTime = RandomHelp.RandomInt(2, 4);
            DateTime time = DateTime.Now.AddSeconds(randomTime);
            // The notification is captured so the delayed callback sees the readyInfo that was
            // offered.
            Action callback = () => CallbackPengHuCard(ntf);
            callbacks.Add((time, callback));
        }

       
        void CallbackPengHuCard(MJXueLiuPengHuCardNtf ntf)
        {
            // Only one action is taken, in priority order: hu, then gang, then peng or eat, then
            // ready card. For example, readyInfo with both bGang and bPeng true leads only to
            // HandleGang.
            if (ntf.readyInfo.bHuPai)
            {
                // Checked when the callback runs, not when it was scheduled, so a win during the
                // delay suppresses this one.
                if (this.ai.bAlreadyHu == true)
                {
                    return;
                }

                this.ai.HandleHuCard(ntf.readyInfo);
            }
            else if (ntf.readyInfo.bGang)
            {
                ai.HandleGang(ntf.readyInfo);
            }
            else if (ntf.readyInfo.bPeng || ntf.readyInfo.bEat)
            {
                ai.HandlePengEat(ntf.readyInfo);
            }
            else if (ntf.readyInfo.bReadyCard)
            {
                ai.HandleReadyCard(ntf.readyInfo);
            }
        }

        void HandleMJRobotNotifyReadyInfoNtf(MJXueLiuRobotNotifyReadyInfoNtf ntf)
        {
            ai.SetOtherReadyInfo(ntf.roleid, ntf.lstHuInfo);
        }

        void HandleMJXueLiuHandOutCardNtf(MJXueLiuHandOutCardNtf ntf)
        {
            // A played-card notification only resets the AI's first-out state; the hand itself is
            // unchanged here.
            this.ai.ResetFistOutCard();
        }

        void HandleMJXueLiuTimerOutCardNtf(MJXueLiuTimerOutCardNtf ntf)
        {
            // The room played a card for this robot when its time ran out, so the AI drops that
            // card to keep its hand in step.
            ai.RemoveHandCard(ntf.cardid);
            ai.ResetFistOutCard();
        }

        void HandleMJXueLiuNeedExchangeCardsNtf(MJXueLiuNeedExchangeCardsNtf ntf)
        {
            int randomTime = RandomHelp.RandomInt(2, 4);
            DateTime time = DateTime.Now.AddSeconds(randomTime);
            Action callback = () => CallbackExchangeCards(ntf);
            callbacks.Add((time, callback));
        }

        void CallbackExchangeCards(MJXueLiuNeedExchangeCardsNtf ntf)
        {
            // Sends the server's recommended card list back unchanged.
            this.m_room.OnClientExchangeCard(m_role.roleid, ntf.recommendCardList);
        }

        void HandleMJXueLiuExchangeCardsCompletedNtf(MJXueLiuExchangeCardsCompletedNtf ntf)
        {
            // newHandCard is keyed by role id, and only this robot's entry is applied. If there is
            // no entry, the AI's hand stays as it was.
            foreach(var item in ntf.newHandCard)
            {
                if(item.Key == m_role.roleid)
                {
                    ai.UpdateHandCards(item.Value);
                    break;
                }
            }
        }

        void HandleMJXueLiuNeedDingQueNtf(MJXueLiuNeedDingQueNtf ntf)
        {
            int randomTime = RandomHelp.RandomInt(2, 4);
            DateTime time = DateTime.Now.AddSeconds(randomTime);
            Action callback = () => CallbackDingQue(ntf);
            callbacks.Add((time, callback));
        }

        void CallbackDingQue(MJXueLiuNeedDingQueNtf ntf)
        {
            // Answers with the que type supplied in the request.
            this.m_room.OnClientDingQue(m_role.roleid, ntf.queType);
        }

        void HandleMJXueLiuDingQueCompletedNtf(MJXueLiuDingQueCompletedNtf ntf)
        {
            // Same lookup as the exchange result: only this robot's entry in playerQueTypeDic
            // reaches the AI.
            foreach(var item in ntf.playerQueTypeDic)
            {
                if(item.Key == m_role.roleid)
                {
                    ai.SetPlayerQueType(item.Value);
                    break;
                }
            }
        }
    }
}
