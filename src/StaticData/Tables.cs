using System.Collections.Generic;
using System.Linq;
using Protocols;
using Protocols.gm;

namespace Protocols
{
    /// <summary>A VIP level and the experience it takes to pass it.</summary>
    public class VipConfigItem
    {
        public uint f_level;
        public int f_exp;
    }
}

namespace StaticData
{
    public class VipConfig : ConfigTable<uint, VipConfigItem>
    {
        public VipConfig(IEnumerable<VipConfigItem> rows) : base(rows, row => row.f_level) { }
    }

    public class ItemConfigItem
    {
        public uint f_id;
        public string f_name = "";
    }

    public class ItemConfig : ConfigTable<uint, ItemConfigItem>
    {
        public ItemConfig(IEnumerable<ItemConfigItem> rows) : base(rows, row => row.f_id) { }
    }

    /// <summary>An agent level: its rebate fractions, the invited players it takes to reach it, its name.</summary>
    public class RechargeProportionItem
    {
        public EAgentLevel f_level;
        public double f_directly;
        public double f_interval;
        public double f_three;
        public double f_team;
        public int f_peoplecondition;
        public string f_desc = "";
    }

    public class RechargeProportion : ConfigTable<EAgentLevel, RechargeProportionItem>
    {
        public RechargeProportion(IEnumerable<RechargeProportionItem> rows) : base(rows, row => row.f_level) { }

        public double GetDirectlyPercent(EAgentLevel level) => GetConfig(level)?.f_directly ?? 0;
        public double GetIntervalPercent(EAgentLevel level) => GetConfig(level)?.f_interval ?? 0;
        public double GetThreePercent(EAgentLevel level) => GetConfig(level)?.f_three ?? 0;
        public double GetTeamPercent(EAgentLevel level) => GetConfig(level)?.f_team ?? 0;
        public string GetAgentStrLevel(EAgentLevel level) => GetConfig(level)?.f_desc ?? "";
    }

    /// <summary>An invitation reward: the invited players it takes and the room cards it gives.</summary>
    public class t_invite_count
    {
        public uint f_level;
        public uint f_invite_count;
        public uint f_room_card;
    }

    public class InvitData : ConfigTable<uint, t_invite_count>
    {
        public InvitData(IEnumerable<t_invite_count> rows) : base(rows, row => row.f_level) { }

        /// <summary>The level of the next reward for this many invited players; 0 when all are reached.</summary>
        public uint GetLevel(uint inviteCount) =>
            mapItems.Values.Where(row => row.f_invite_count > inviteCount).OrderBy(row => row.f_level).FirstOrDefault()?.f_level ?? 0;

        public t_invite_count GetLevelItem(uint level) => GetConfig(level);
    }

    public class NoticeItem
    {
        public uint f_id;
        public string f_content = "";
    }

    public class NoticeData : ConfigTable<uint, NoticeItem>
    {
        public NoticeData(IEnumerable<NoticeItem> rows) : base(rows, row => row.f_id) { }
    }

    /// <summary>The season reward of the ranks f_rank_min to f_rank_max.</summary>
    public class RankAwardItem
    {
        public long f_rank_min;
        public long f_rank_max;
        public uint f_item;
        public int f_num;
    }

    public class RankAward
    {
        private readonly List<RankAwardItem> rows;

        public RankAward(List<RankAwardItem> rows)
        {
            this.rows = rows;
        }

        private RankAwardItem Find(long rank) => rows.Find(row => row.f_rank_min <= rank && rank <= row.f_rank_max);

        public uint GetRewardItem(long rank) => Find(rank)?.f_item ?? 0;
        public int GetRewardNum(long rank) => Find(rank)?.f_num ?? 0;
    }
}

namespace StaticData
{
    /// <summary>A kind of personal mail message: its title, its text with {0}.. places, its lifetime, its attachment.</summary>
    public class MsgConfigItem
    {
        public uint f_id;
        public string f_name = "";
        public string f_content = "";
        public int f_days;
        public uint f_attach_item;
        public int f_attach_num;
    }

    public class MsgConfig : ConfigTable<uint, MsgConfigItem>
    {
        public MsgConfig(IEnumerable<MsgConfigItem> rows) : base(rows, row => row.f_id) { }
    }
}

namespace StaticData
{
    /// <summary>A gold match (a room level) of a game: the TUSD a player needs to enter it, f_enter_top 0 for no top, and its base stake.</summary>
    public partial class t_match
    {
        public uint f_id;
        public uint f_game_id;
        public double f_enter_bottom;
        public double f_enter_top;
        public double f_bottom_score;
    }

    public class MatchConfig : ConfigTable<uint, t_match>
    {
        public MatchConfig(IEnumerable<t_match> rows) : base(rows, row => row.f_id) { }

        /// <summary>The match ids of the game, in id order.</summary>
        public List<uint> GetMatchIds(uint gameId) =>
            mapItems.Values.Where(row => row.f_game_id == gameId).Select(row => row.f_id).OrderBy(id => id).ToList();
    }
}
