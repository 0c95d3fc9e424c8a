/*
 * Stores a player's mailbox as wrapped mail items with read and attachment-drawn flags, and
 * converts it into client message data. Expired mails are purged only when unread status is
 * checked, so the other methods can still see mails past their delete time.
 */
using GameLib;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace AdventureGrains.PlayerGrain
{
    /// <summary>
    /// Wraps a mail item with the per-player read and attachment-drawn flags.
    /// </summary>
    [ProtoContract]
    public class stMsgInnerItem
    {
        [ProtoMember(1)]
        public MsgItem item = new MsgItem();
        [ProtoMember(2)]
        public bool bRead = false;
        [ProtoMember(3)]
        public bool bDrawAttach = false;//附件领取
    }

    [ProtoContract]
    public class PlayerMsg
    {
        private PlayerGrainState self;
        [ProtoMember(1)]
        public List<stMsgInnerItem> msgs = new List<stMsgInnerItem>();
        [ProtoMember(2)]
        public DateTime lastFreshTime = DateTime.MinValue;

        public PlayerMsg(PlayerGrainState self)
        {
            this.self = self;
        }

        /// <summary>
        /// Purges mails whose delete time has passed in local time before scanning, so this query
        /// changes stored state.
        /// </summary>
        public bool HasUnReadMsg()
        {
            msgs.RemoveAll(x => x.item.delTime < DateTime.Now);//清理过时邮件

            foreach (var msg in msgs)
            {
                if (!msg.bRead)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Has no duplicate check on the mail uuid; lookups by uuid use the first match.
        /// </summary>
        public void AddMsg(MsgItem item)
        {
            stMsgInnerItem stTempItem = new stMsgInnerItem();
            stTempItem.item = item;
            msgs.Add(stTempItem);
        }

        /// <summary>
        /// delTime is sent as the time remaining (delete time minus now). It is negative for a mail
        /// past its delete time that has not been purged yet.
        /// </summary>
        public List<Protocols.stMsgData> GetMsgDatas()
        {
            List<Protocols.stMsgData> datas = new List<Protocols.stMsgData>();
            foreach (var msg in this.msgs)
            {
                Protocols.stMsgData data = new Protocols.stMsgData();
                data.msgUuid = msg.item.msguuid;
                data.name = msg.item.name;
                data.dateTime = msg.item.dateTime;
                data.delTime = msg.item.delTime - DateTime.Now;
                data.bRead = msg.bRead;
                data.bHasAttach = msg.item.mailAttach.lstAttachItems.Count != 0;
                data.bDrawAttach = msg.bDrawAttach;
                datas.Add(data);
            }

            return datas;
        }

        public void ReadAllMsg()
        {
            foreach (var msg in this.msgs)
            {
                msg.bRead = true;
            }
        }

        /// <summary>
        /// An unknown uuid reports true, so a missing mail is treated as already drawn and yields
        /// nothing.
        /// </summary>
        public bool IsAttachAlreadyDraw(string msgUuid)
        {
            stMsgInnerItem temp = msgs.Find(item => item.item.msguuid == msgUuid);
            if (temp == null)
            {
                return true;
            }
            return temp.bDrawAttach;
        }

        /// <summary>
        /// Unknown uuids are ignored.
        /// </summary>
        public void DrawAttach(string msgUuid)
        {
            stMsgInnerItem temp = msgs.Find(item => item.item.msguuid == msgUuid);
            if (temp == null)
            {
                return;
            }
            temp.bDrawAttach = true;
        }

        /// <summary>
        /// True when any mail has attachments that have not been drawn; mails without attachments
        /// are skipped.
        /// </summary>
        public bool IsHasUndrawAttachMail()
        {
            foreach (var msg in msgs)
            {
                if (msg.item.mailAttach.lstAttachItems.Count==0)
                {
                    continue;
                }

                if (msg.bDrawAttach)
                {
                    continue;
                }
                return true;
            }

            return false;
        }
    }
}
