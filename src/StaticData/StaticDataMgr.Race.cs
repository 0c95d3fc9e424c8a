/*
 * Loads two tables that share one row type from separate JSON files, each keyed by raceId, and
 * lets callers ask whether an invite race id exists.
 */
using System.Collections.Generic;
using ProtoBuf;
using Protocols;

namespace StaticData
{
    public partial class StaticDataMgr
    {
        public readonly CupGroupConfig cupGroupConfig = new CupGroupConfig(ReadTable<GroupRaceConfigItem>("cupGroupConfig"));
        public readonly CupInviteConfig cupInviteConfig = new CupInviteConfig(ReadTable<GroupRaceConfigItem>("cupInviteConfig"));
    }

    /// <summary>A race: its game, sign-up cost, name, the players of a team, and the minutes until the next one opens.</summary>
    [ProtoContract]
    public class GroupRaceConfigItem
    {
        /// <summary>
        /// The protobuf member numbers identify the fields in serialized data; renumbering one
        /// breaks data written with the old numbers.
        /// </summary>
        [ProtoMember(1)] public uint raceId;
        [ProtoMember(2)] public EGameType gameType;
        [ProtoMember(3)] public double signCost;
        [ProtoMember(4)] public string raceName = "";
        [ProtoMember(5)] public int memberCount;
        [ProtoMember(6)] public int intervalMinute;
    }

    public class CupGroupConfig : ConfigTable<uint, GroupRaceConfigItem>
    {
        /// <summary>
        /// A repeated raceId in the file makes ToDictionary throw, so loading fails.
        /// </summary>
        public CupGroupConfig(IEnumerable<GroupRaceConfigItem> rows) : base(rows, row => row.raceId) { }
    }

    public class CupInviteConfig : ConfigTable<uint, GroupRaceConfigItem>
    {
        public CupInviteConfig(IEnumerable<GroupRaceConfigItem> rows) : base(rows, row => row.raceId) { }

        public bool HasItem(uint raceId) => mapItems.ContainsKey(raceId);
    }
}
