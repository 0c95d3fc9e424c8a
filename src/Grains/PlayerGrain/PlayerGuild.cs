/*
 * Tracks a player's guild memberships, big-V guild flags and which red packets the player recorded
 * in which guild. It also derives the name for the player's next big-V guild from how many such
 * guilds the player already has.
 */
using static AdventureGrainInterfaces.GrainHelp;
using Protocols.gm;
using ProtoBuf;
using System.Collections.Generic;
using Utility;

namespace AdventureGrains.PlayerGrain
{
    /// <summary>
    /// Pairs a red packet uuid with the guild it belongs to.
    /// </summary>
    [ProtoContract]
    public class GuildRedPacket
    {
        [ProtoMember(1)]
        public string redPacketUuid = "";
        [ProtoMember(2)]
        public ulong guildUuid = 0;

    }
    [ProtoContract]
    public class PlayerGuild
    {
        private PlayerGrainState self;

        [ProtoMember(1)]
        public List<ulong> lstGuilds=new List<ulong>();

        [ProtoMember(2)]
        public bool bJoinedOfficialGuild = false;


        [ProtoMember(3)]
        public List<GuildRedPacket> redPacketRecordLst = new List<GuildRedPacket>();

        [ProtoMember(4)]
        public bool bBigV = false;

        [ProtoMember(5)]
        public List<ulong> lstBigVGuilds = new List<ulong>();
        [ProtoMember(6)]
        public bool bNeedBigvGuildSign = false;
        [ProtoMember(8)]
        public string bigVGuildPrefix = "";

        public PlayerGuild(PlayerGrainState self)
        {
            this.self = self;
        }

        /// <summary>
        /// The number is the count of recorded big-V guilds plus one, padded to two digits: with 4
        /// guilds the suffix is "05", with 99 it is "100". A non-empty prefix replaces the default
        /// label. Nothing is added to the list here.
        /// </summary>
        public string GenerateBigVGuildName()
        {
            int seq = lstBigVGuilds.Count + 1;
            string seqStr = seq.ToString();
            if (seqStr.Length==1)
            {
                seqStr = "0"+seqStr;
            }
            string guildName = "大V群" + seqStr;
            if (bigVGuildPrefix!="")
            {
                guildName = bigVGuildPrefix + seqStr;
            }
            return guildName;
        }


        /// <summary>
        /// Returns the uuids recorded for the given guild, in recording order.
        /// </summary>
        public List<string> GetRedPacketRecordLst(ulong guildUuid)
        {
            List<string> lst = new List<string>();
            foreach (var redPacket in redPacketRecordLst)
            {
                if (redPacket.guildUuid!=guildUuid)
                {
                    continue;
                }

                lst.Add(redPacket.redPacketUuid);
            }
            return lst;

        }

        /// <summary>
        /// Removes every record with this uuid, whichever guild it belongs to.
        /// </summary>
        public void RemoveRedPacketRecord(string redPacketUuid)
        {
            redPacketRecordLst.RemoveAll(x => x.redPacketUuid == redPacketUuid);
        }

        /// <summary>
        /// Appends without checking for an existing record, so the same packet can be recorded
        /// twice.
        /// </summary>
        public void RecordRedPacket(ulong guildUuid,string redPacketUuid)
        {
            GuildRedPacket stGuildRedPacket = new GuildRedPacket();
            stGuildRedPacket.guildUuid = guildUuid;
            stGuildRedPacket.redPacketUuid = redPacketUuid;
            redPacketRecordLst.Add(stGuildRedPacket);
        }

    }

}
