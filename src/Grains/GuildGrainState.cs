/*
 * Defines the data a guild grain keeps: members, settings and join applications in protobuf-net
 * contracts, plus a bounded chat history. GuildGrainState holds the members and applications, and
 * AddApplyItem upserts an application by roleid. stChatInfo keeps five lists of chat records plus
 * a shared order of their chatUuids. Every add trims the oldest record once more than 100 exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Orleans;
using ProtoBuf;
using Protocols;
using Protocols.Guild;
using GameLib;


namespace AdventureGrains
{
    /// <summary>
    /// The ProtoMember numbers are the wire tags, so changing or reusing one breaks reading data
    /// that was serialized with the old numbers.
    /// </summary>
    [ProtoContract]
    public class GuildMemberItem
    {
        [ProtoMember(1)]
        public UInt64 playerId = 0;

        [ProtoMember(2)]
        public Double activePoint = 0.0f;

        [ProtoMember(3)]
        public EGuildMemberType memberType = EGuildMemberType.common;

        [ProtoMember(4)]
        public System.DateTime lastReadTime = System.DateTime.MinValue;

        [ProtoMember(5)]
        public System.DateTime joinTime = System.DateTime.MinValue;

        [ProtoMember(6)]
        public Utility.Counter counter = new Utility.Counter();
    }

    [ProtoContract]
    public class GuildGrainState
    {
        /// <summary>
        /// An existing application from the same roleid keeps its place, and only its answer is
        /// replaced; otherwise the item is appended.
        /// </summary>
        public void AddApplyItem(GuildEnterApplyItem item)
        {
            foreach(var itera in this.applyItemLst)
            {
                if (itera.roleid == item.roleid)
                {
                    itera.answer = item.answer;
                    return;
                }
            }
            this.applyItemLst.Add(item);
        }
        [ProtoMember(1)]
        public UInt64 guildUuid = 0;

        [ProtoMember(2)]
        public String guildName = "";

        [ProtoMember(3)]
        public List<GuildMemberItem> lstMembers = new List<GuildMemberItem>();

        [ProtoMember(4)]
        public String publicNotice = "";

        [ProtoMember(5)]
        public DateTime createTime = DateTime.MinValue;

        [ProtoMember(6)]
        public EnterConditionType enterType = EnterConditionType.allow;

        [ProtoMember(7)]
        public String enterQuestion = "";

        [ProtoMember(8)]
        public List<GuildEnterApplyItem> applyItemLst = new List<GuildEnterApplyItem>();

        [ProtoMember(9)]
        public EGuildType guildType = EGuildType.pve;


        /// <summary>
        /// This field has no ProtoMember tag, so protobuf-net leaves the chat history out of the
        /// serialized state.
        /// </summary>
        public stChatInfo chatInfo = new stChatInfo();       
    }


     /// <summary>
     /// Every Add method appends to its own list and to lstChatUuids, then calls CheckChatRecords,
     /// so lstChatUuids orders all records of every kind by arrival.
     /// </summary>
     public class stChatInfo
    {
        public void AddTalkItem(GuildChatTalkItem item)
        {
            lstTalks.Add(item);
            lstChatUuids.Add(item.chatUuid);

            CheckChatRecords();
        }

        public void AddExpressionItem(GuildChatExpressionItem item)
        {
            lstExpressions.Add(item);
            lstChatUuids.Add(item.chatUuid);

            CheckChatRecords();
        }

        public void AddRedPacketSendRecordItem(GuildRedPacketSendRecordItem item)
        {
            lstRedPacketSendItems.Add(item);
            lstChatUuids.Add(item.chatUuid);

            CheckChatRecords();
        }

        public void AddRedPacketReceiveRecordItem(GuildRedPacketReceiveRecordItem item)
        {
            lstRedPacketReceiveItems.Add(item);
            lstChatUuids.Add(item.chatUuid);

            CheckChatRecords();
        }

        public void AddStrategyItem(GuildChatStrategyItem item)
        {
            lstStrategys.Add(item);
            lstChatUuids.Add(item.chatUuid);

            CheckChatRecords();
        }

        /// <summary>
        /// Trims at most one record per call. The 101st add removes the oldest chatUuid, and every
        /// item carrying it, from all five lists, bringing the count back to 100.
        /// </summary>
        private void CheckChatRecords()
        {
            if (this.lstChatUuids.Count <= 100)
                return;

            String chatUuid = lstChatUuids[0];
            this.lstChatUuids.RemoveAt(0);

            lstTalks.RemoveAll(item => item.chatUuid == chatUuid);
            this.lstRedPacketSendItems.RemoveAll(item => item.chatUuid == chatUuid);
            this.lstRedPacketReceiveItems.RemoveAll(item => item.chatUuid == chatUuid);
            this.lstExpressions.RemoveAll(item => item.chatUuid == chatUuid);
            this.lstStrategys.RemoveAll(item => item.chatUuid == chatUuid);
        }

        public  List<GuildChatTalkItem> lstTalks = new List<GuildChatTalkItem>();
        public  List<GuildRedPacketSendRecordItem> lstRedPacketSendItems = new List<GuildRedPacketSendRecordItem>();
        public  List<GuildRedPacketReceiveRecordItem> lstRedPacketReceiveItems = new List<GuildRedPacketReceiveRecordItem>();
        public  List<GuildChatExpressionItem> lstExpressions = new List<GuildChatExpressionItem>();
        public  List<GuildChatStrategyItem> lstStrategys = new List<GuildChatStrategyItem>();
        /// <summary>
        /// This list is private, and the class has no protobuf attributes; it exists only to decide
        /// the order of eviction.
        /// </summary>
        private List<String> lstChatUuids = new List<String>();
    }
}
