using System.Collections.Generic;

namespace StaticData
{
    public partial class StaticDataMgr
    {
        public readonly RedpacketdeminingConfig redpacketdeminingConfig = new RedpacketdeminingConfig(ReadTable<t_redpacketdemining>("redpacketdeminingConfig"));
    }

    /// <summary>A RedpacketDemining match: f_id is its match id.</summary>
    public class t_redpacketdemining
    {
        public uint f_id;
        /// <summary>A robber hitting the mine pays the sender the packet's value times f_scale.</summary>
        public double f_scale;
        /// <summary>How many robbers share a packet.</summary>
        public int f_sendcount;
        /// <summary>The least and the most a packet may hold.</summary>
        public double f_sendminvalue;
        public double f_sendmaxvalue;
    }

    public class RedpacketdeminingConfig : ConfigTable<uint, t_redpacketdemining>
    {
        public RedpacketdeminingConfig(IEnumerable<t_redpacketdemining> rows) : base(rows, row => row.f_id) { }
    }
}
