/*
 * Gathers the Redis key names as string constants, each value spelled exactly like its identifier,
 * so a key named in code matches the key stored in Redis. Because the class is partial, more names
 * may be declared beside these. Changing a value points reads and writes at a different key, so
 * data already saved under the old spelling is out of reach.
 */
namespace Redis
{
    /// <summary>The Redis key names (and key prefixes, ending in "_") the grains save under.</summary>
    public static partial class RedisName
    {
        /// <summary>
        /// Rank keys come both as this per-race prefix and as the fixed names after it; the fixed
        /// ones are whole keys, this one is not.
        /// </summary>
        public const string rank_race_ = "rank_race_";
        public const string currency_rank = "currency_rank";
        public const string ethereum_tusd_rank = "ethereum_tusd_rank";
        public const string calculation_rank = "calculation_rank";
        public const string gold_rank = "gold_rank";
        public const string current_race_season = "current_race_season";
        public const string account_ = "account_";
        /// <summary>
        /// The agent_rebate, recharge_record and tusd_change groups each have a plain key plus _day
        /// and _list variants; the names in a group are distinct keys, so the suffix decides which
        /// one is read.
        /// </summary>
        public const string agent_rebate = "agent_rebate";
        public const string agent_rebate_day = "agent_rebate_day";
        public const string agent_rebate_list = "agent_rebate_list";
        public const string all_agents = "all_agents";
        public const string all_back_accounts = "all_back_accounts";
        public const string all_chain_waterbills = "all_chain_waterbills";
        public const string all_playerids = "all_playerids";
        public const string all_robots = "all_robots";
        /// <summary>
        /// Several prefixes sit beside a plural or all_ key of the same stem (back_account_ and
        /// all_back_accounts, guild_ and guilds, message_ and messages); these are separate keys
        /// and share only their spelling.
        /// </summary>
        public const string back_account_ = "back_account_";
        public const string book_game_item_ = "book_game_item_";
        public const string book_game_list = "book_game_list";
        public const string chain_cash_apply_list = "chain_cash_apply_list";
        public const string chain_cash_confirm_list = "chain_cash_confirm_list";
        public const string chain_cash_failed_list = "chain_cash_failed_list";
        public const string chain_cash_item_ = "chain_cash_item_";
        public const string chain_cash_ok_list = "chain_cash_ok_list";
        public const string chain_cash_refuse_list = "chain_cash_refuse_list";
        public const string chain_collect_ = "chain_collect_";
        public const string chain_collect_list = "chain_collect_list";
        public const string chain_waterbill_ = "chain_waterbill_";
        public const string develop_game_item_ = "develop_game_item_";
        public const string dice_king_ = "dice_king_";
        public const string dice_king_rooms = "dice_king_rooms";
        /// <summary>
        /// Robot keys exist for single games, here and in hundred_cattle_robots, apart from the
        /// general all_robots.
        /// </summary>
        public const string dragontigerfight_robots = "dragontigerfight_robots";
        public const string exchange_goods_item_ = "exchange_goods_item_";
        public const string game_data_collect = "game_data_collect";
        public const string global_things = "global_things";
        public const string group_race_ = "group_race_";
        public const string group_races = "group_races";
        public const string group_race_team_ = "group_race_team_";
        public const string guild_ = "guild_";
        public const string guild_id_name_ = "guild_id_name_";
        public const string guild_redpackets = "guild_redpackets";
        public const string guilds = "guilds";
        public const string hundred_cattle_robots = "hundred_cattle_robots";
        public const string invit_race_champion_ = "invit_race_champion_";
        public const string invite_races = "invite_races";
        public const string invite_race_ = "invite_race_";
        public const string message_ = "message_";
        public const string messages = "messages";
        public const string official_guilds = "official_guilds";
        public const string phone_item_ = "phone_item_";
        public const string phone_recharge_item_ = "phone_recharge_item_";
        public const string player_ = "player_";
        public const string recharge_record = "recharge_record";
        public const string recharge_record_day = "recharge_record_day";
        public const string recharge_record_list = "recharge_record_list";
        /// <summary>
        /// This and the next constant differ only by the trailing underscore: the first is a whole
        /// key, the second a prefix, so adding or dropping that character gives both the same name.
        /// </summary>
        public const string redpacketdeminingroom = "redpacketdeminingroom";
        public const string redpacketdeminingroom_ = "redpacketdeminingroom_";
        public const string tusd_change = "tusd_change";
        public const string tusd_change_day = "tusd_change_day";
        public const string tusd_change_list = "tusd_change_list";
    }
}
