/*
 * Drives a bot player in an online link-match room. Notifications pushed through SendMsgToRobot
 * are queued, and each Update drains the queue and then advances a timed sequence. A match-success
 * notice schedules a load-finish report one second later. A round-start notice starts play two
 * seconds later. Once playing, the bot clears two tile positions per step, waiting between steps
 * for an interval read from static config by its race rank. An exception during a tick makes the
 * bot leave the room, and Init must run before Update because every step reads the stored room and
 * role.
 */
using Protocols;
using System.Collections.Generic;
using Orleans;
using GameLib;
using Log;
using StaticData;
using System;
using ProtoBuf;
using System.Linq;
using Protocols.LinkOnline;

namespace LinkPk
{
    [ProtoContract]
    public class LinkOnlineRobot
    {
        private LinkOnlineRoom m_room;
        private LinkOnlineRole m_role;

        /// <summary>
        /// Filled by SendMsgToRobot between ticks and emptied on each Update.
        /// </summary>
        private List<ProtoMsg> lstMsg = new List<ProtoMsg>();

        private bool canLoadFinish = false; // 加载
        private bool canRoundStart = false; // 进入游戏开始

        /// <summary>
        /// One deadline shared by both pending actions, so a later notice overwrites the deadline
        /// set by an earlier one.
        /// </summary>
        private DateTime nextTime = DateTime.Now;

        private int currentIndex = 0;               //当前索引

        //专用于判断两次消除连连看间隔时间的属性
        private DateTime lastTime = DateTime.MinValue;
        /// <summary>
        /// With lastTime at MinValue and a zero interval, RemainSecond is 0, so the first removal
        /// is sent as soon as play starts.
        /// </summary>
        private int intervalMilliseconds = 0;

        private bool bStart = false;

        public LinkOnlineRobot()
        {
        }

        public void Init(LinkOnlineRoom room, LinkOnlineRole role)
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
                // The exception is logged and the bot leaves the room instead of passing the error
                // back to the room's tick.
                LogSys.Warn("[LinkOnlineRobot][Update],异常错误,机器人离开房间,e.Message=" + e.Message + ",e.StackTrace=" + e.StackTrace);
                m_room.OnClientLeaveRoom(m_role.roleid);
            }
        }

        private void InnerUpdate()
        {
            //处理消息
            foreach (var item in lstMsg.ToList())
            {
                HandleMessage(item);
            }
            lstMsg.Clear();

            // Removal runs before the timed checks, so when play starts during this tick the first
            // removal is sent on the next Update.
            HandleRemove();

            CheckLoadFinish();
            CheckRoundStart();
        }

        private void HandleMessage(ProtoMsg msg)
        {
            //收到房间初始化
            if (msg.MsgId == MsgDefine.LinkOnlineMatchSuccessNtf)
            {
                HandleLinkOnlineMatchSuccessNtf(msg.protoBody as LinkOnlineMatchSuccessNtf);
            }
            if(msg.MsgId == MsgDefine.LinkOnlineRoundStartNtf)
            {
                HandleLinkOnlineRoundStartNtf(msg.protoBody as LinkOnlineRoundStartNtf);
            }
        }

        private void HandleLinkOnlineMatchSuccessNtf(LinkOnlineMatchSuccessNtf nft)
        {
            nextTime = DateTime.Now.AddSeconds(1);
            canLoadFinish = true;
        }

        private void CheckLoadFinish()
        {
            if (!canLoadFinish) return;
            // Example: a notice at 10:00:00.2 sets nextTime to 10:00:01.2, and the first Update at
            // or after that moment reports load finish once.
            if (DateTime.Now < nextTime) return;
            canLoadFinish = false;
            m_room.OnClientLoadFinish(m_role.roleid);
        }

        private void HandleLinkOnlineRoundStartNtf(LinkOnlineRoundStartNtf nft)
        {
            nextTime = DateTime.Now.AddSeconds(2);
            canRoundStart = true;
        }

        private void CheckRoundStart()
        {
            if (!canRoundStart) return;
            if (DateTime.Now < nextTime) return;
            canRoundStart = false;
            bStart = true;
        }

        private void HandleRemove()
        {
            // The robot object exists on every role, so this check keeps human roles from removing
            // tiles.
            if (!m_role.bRobot) return;
            if(!bStart) { return; }
            if (RemainSecond != 0) { return; }   

            // Indices 0 to 55 are consumed two at a time in order, so at most 28 pairs are sent,
            // each made of two consecutive positions.
            if (currentIndex < 56)
            {
                //数据初始化
                lastTime = DateTime.Now;
                // Starts the wait before the next pair; RemainSecond stays above 0 until this
                // interval has passed.
                intervalMilliseconds = GetIntervalMilliseconds();

                List<int> indexLst = new List<int>();
                for (int i = 0; i < 2; i++)
                {
                    indexLst.Add(currentIndex);
                    currentIndex++;
                }
                m_room.OnClientRemove(m_role.roleid, indexLst);
            }
        }

        //本次进度条剩余时间
        public int RemainSecond
        {
            get
            {
                DateTime end = lastTime.AddMilliseconds(intervalMilliseconds);
                if (DateTime.Now < end)
                {
                    // Despite the name, the result is the remaining milliseconds, truncated; for
                    // example, 1500.7 ms left returns 1500.
                    return (int)(end - DateTime.Now).TotalMilliseconds;
                }
                return 0;
            }
        }

        public int GetIntervalMilliseconds()
        {
            // The rank passed in is the role's robotRaceRank, which is capped at 30.
            return StaticDataMgr.GetInstance().raceRobotLinkConfig.GetIntervalMilliseconds((uint)m_role.robotRaceRank);
        }
    }
}
