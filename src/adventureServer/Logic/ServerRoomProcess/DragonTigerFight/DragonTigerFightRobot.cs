using GameLib;
using Protocols;
using Protocols.DragonTigerFight;
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace DragonTigerFight
{
    /// <summary>
    /// A server-side robot in a dragon-tiger room. Messages are queued by SendMsgToRobot and
    /// handled on the next Update.
    /// </summary>
    public class DragonTigerFightRobot
    {
        private DragonTigerFightRoom m_room;
        private DragonTigerFightRole m_role;

        public int remainBankCount = 0;

        private List<ProtoMsg> lstMsg = new List<ProtoMsg>();
        public DragonTigerFightRobot() { }

        public void Init(DragonTigerFightRoom room, DragonTigerFightRole role)
        {
            m_room = room;
            m_role = role;
        }

        public void SendMsgToRobot(ProtoMsg msg)
        {
            this.lstMsg.Add(msg);
        }

        public bool canChip = false;

        public DateTime nextTime = DateTime.Now;
        public void Update()
        {
            try
            {
                InnerUpdate();
            }
            catch (Exception e)
            {
                // Any error makes the robot leave the room, so it does not fail again on every
                // update.
                Log.LogSys.Warn("[DragonTigerFightRobot][Update],异常错误,机器人离开房间,e.Message=" + e.Message + ",e.StackTrace=" + e.StackTrace);
                this.m_room.OnClientLeaveRoom(m_role.roleid);
            }
        }

        private void InnerUpdate()
        {
            // The loop walks a snapshot of the queue. The Clear afterwards drops everything,
            // including messages added while handling.
            foreach (ProtoMsg msg in lstMsg.ToList())
            {
                HandleMessage(msg);
            }
            lstMsg.Clear();

            CheckChip();
        }

        private void HandleMessage(ProtoMsg msg)
        {
            if (msg.MsgId == EMsgId.DragonTigerFightRoundStartNtf)
            {
                this.HandleDragonTigerFightRoundStartNtf(msg.protoBody as DragonTigerFightRoundStartNtf);
            }
            if (msg.MsgId == EMsgId.DragonTigerFightRoundSettleNtf)
            {
                this.HandleDragonTigerFightRoundSettleNtf(msg.protoBody as DragonTigerFightRoundSettleNtf);
            }
        }

        private void HandleDragonTigerFightRoundStartNtf(DragonTigerFightRoundStartNtf nft)
        {
            this.canChip = true;
            // The value is tenths of a second. For example, 17 gives a first chip after 1.7 s.
            int seconds = RandomHelp.RandomInt(5, 39);
            nextTime = DateTime.Now.AddSeconds(seconds / 10d);
        }

        private void CheckChip()
        {
            if (!this.canChip)
                return;
            if (DateTime.Now < nextTime)
                return;
            // The robot only chips while the room is in its wait-select state.
            if (!this.m_room.IsWaitSelectState)
                return;
            int rand = RandomHelp.RandomInt(100);
            // On a skip, nextTime stays unchanged, so the check repeats on the very next Update.
            if (rand > 70)
                return;
            this.ConfirmChip();
            // The delay is drawn between 5 and 39 and divided by 10, giving 0.5 to 3.9 s.
            double seconds = RandomHelp.RandomDouble(5d, 39d);
            nextTime = DateTime.Now.AddSeconds(seconds / 10d);
        }

        private void HandleDragonTigerFightRoundSettleNtf(DragonTigerFightRoundSettleNtf nft)
        {
            // Chipping stops at settlement until the next round-start notification.
            this.canChip = false;
        }

        public void ConfirmChip()
        {
            // Below 50 chips 0.1, 50 to 89 chips 0.5, and anything else chips 5.
            int rand = RandomHelp.RandomInt(100);
            double chipValue = 0;
            if (rand < 50)
                chipValue = 0.1;
            else if (rand < 90 && !(rand < 50))
                chipValue = 0.5;
            else
                chipValue = 5;
            EChipResultType resultType = EChipResultType.none;
            // Below 43 picks dragon, 43 to 85 picks tiger, and anything else picks tie.
            int temp = RandomHelp.RandomInt(100);
            if (temp < 43)
                resultType = EChipResultType.ChipResult_DragonPool;
            else if (temp < 86 && !(temp < 43))
                resultType = EChipResultType.ChipResult_TigerPool;
            else
                resultType = EChipResultType.ChipResult_TiePool;
            m_room.OnClientConfirmChip(m_role.roleid, chipValue, resultType);
        }
    }
}
