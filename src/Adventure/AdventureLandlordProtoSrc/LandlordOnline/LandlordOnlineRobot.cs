/*
 * Runs a server-side bot seat in an online landlord room. The room queues messages with
 * SendMsgToRobot, and each Update drains the queue and then acts on timers. A match-success notice
 * arms a 0.1 s delay before the bot reports that loading is finished. A hand-out-card notice
 * naming this role arms a random delay of RandomHelp.RandomInt(2, 4) seconds, after which
 * LandlordOnlineAI chooses the cards to report to the room. Init must run before Update, and any
 * exception during an update makes the room treat the bot as having left.
 */
using GameLib;
using Protocols;
using Protocols.LandlordOnline;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace LandlordPk
{
    [ProtoContract]
    public class LandlordOnlineRobot
    {
        private LandlordOnlineRoom m_room;
        private LandlordOnlineRole m_role;

        /// <summary>
        /// Messages are queued here by SendMsgToRobot and are only read when the next Update drains
        /// the queue.
        /// </summary>
        private List<ProtoMsg> lstMsg = new List<ProtoMsg>();
        private bool canLoadFinish = false;
        private bool canHandOutCard = false;

        /// <summary>
        /// Both pending actions share this one deadline, so a later notice overwrites the delay set
        /// by an earlier one.
        /// </summary>
        private DateTime nextTime = DateTime.Now;

        public LandlordOnlineRobot()
        {

        }

        public void Init(LandlordOnlineRoom room, LandlordOnlineRole role)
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
                Log.LogSys.Warn("[LandlordOnlineRobot][Update],异常错误,机器人离开房间,e.Message=" + e.Message + ",e.StackTrace=" + e.StackTrace);
                // Any exception from handling messages or choosing cards is logged, and the role
                // is reported to the room's leave handler.
                m_room.OnClientLeaveRoom(m_role.roleid);
            }
        }

        private void InnerUpdate()
        {
            // This loops over a snapshot of the queue, and Clear then empties the whole list,
            // including anything added while handling.
            foreach (var msg in lstMsg.ToList())
            {
                HandleMessage(msg);
            }
            lstMsg.Clear();

            // The checks run after the queue is drained, so a flag armed this tick is tested at
            // once but still waits for nextTime.
            CheckLoadFinish();
            CheckHandOutCard();
        }

        private void HandleMessage(ProtoMsg msg)
        {
            // Other message ids are ignored. Because the body is cast with as, a body of the wrong
            // type arrives as null.
            if (msg.MsgId == (UInt16)ProtoMID.LandlordMatchSuccessNtf)
            {
                HandleLandlordMatchSuccessNtf(msg.protoBody as LandlordMatchSuccessNtf);
            }
            else if (msg.MsgId == (UInt16)ProtoMID.LandlordNeedHandOutCardNtf)
            {
                HandleLandlordNeedHandOutCardNtf(msg.protoBody as LandlordNeedHandOutCardNtf);
            }
        }
         

        private void HandleLandlordMatchSuccessNtf(LandlordMatchSuccessNtf nft)
        {
            nextTime = DateTime.Now.AddSeconds(0.1);
            canLoadFinish = true;
        }

        private void CheckLoadFinish()
        {
            if (!canLoadFinish) return;
            if (DateTime.Now < nextTime) return;
            // The flag is cleared before the call, so each match notice produces at most one
            // load-finish report.
            canLoadFinish = false;

            m_room.OnClientLoadFinish(m_role.roleid);
        }

        private void HandleLandlordNeedHandOutCardNtf(LandlordNeedHandOutCardNtf nft)
        {
            // Notices that name a different role do nothing to this bot.
            if (m_role.roleid != nft.roleid)
                return;
                
            int sec = RandomHelp.RandomInt(2, 4);
            nextTime = DateTime.Now.AddSeconds(sec);
            canHandOutCard = true;
        }

        private void CheckHandOutCard()
        {
            if (!canHandOutCard) return;
            if (DateTime.Now < nextTime) return;
            canHandOutCard = false;

            List<UInt32> outCards = new List<uint>();
            bool canOurOut = false;
            // A roleid of 0 means no cards are on the table, and the bot's own id means its last
            // play stood. In both cases the bot leads freely; otherwise it must answer
            // lastOutCardItem.lstCards.
            if (m_room.roundInfo.lastOutCardItem.roleid == 0 || m_room.roundInfo.lastOutCardItem.roleid == m_role.roleid)
            {
                // Both branches give the AI the hand of the role that GetExRole returns for this
                // robot, along with the robot's own hand.
                Landlord.stHandCard ex_handCard = new Landlord.stHandCard();
                ex_handCard.SetHandCards(m_room.GetExRole(m_role.roleid).roundInfo.handCards.ToList());

                outCards = Landlord.LandlordOnlineAI.HandOutCardActive(m_role.roundInfo.handCards.ToList(), ex_handCard);
                // If LandlordHelp rejects the AI's choice, the choice is dropped and the first
                // hand card is played instead. For example, hand 3,7,9 plays 3 and logs "3,7,9,".
                if(!HelpAsset.Landlord.LandlordHelp.CanOutTheCards(outCards))
                {
                    outCards.Clear();
                }

                if (outCards.Count() == 0 && m_role.roundInfo.handCards.Count() > 0)
                {
                    outCards.Add(m_role.roundInfo.handCards[0]);

                    string cardval = "";
                    foreach(var card in m_role.roundInfo.handCards)
                    {
                        cardval += card + ",";
                    }
                    Log.LogSys.Warn("AI判断牌型出错，handCard=" + cardval);
                }
            }
            else
            {
                Landlord.stHandCard ai_handCard = new Landlord.stHandCard();
                ai_handCard.SetHandCards(m_room.GetExRole(m_role.roleid).roundInfo.handCards.ToList());
                outCards = Landlord.LandlordOnlineAI.HandOutCardPressCard(
                     m_role.roundInfo.handCards.ToList(),
                    m_room.roundInfo.lastOutCardItem.lstCards.ToList(), ai_handCard);
            }
            // An empty list means a pass, so canOurOut is true only when cards are played. When
            // leading, the list is empty only if the hand is empty.
            if (outCards.Count() != 0)
            {
                canOurOut = true;
            }
            m_room.OnClientHandOutCard(m_role.roleid, outCards, canOurOut);
          
        }
    }
}
