namespace AdventureService
{
    /// <summary>The Redis key names of the shop, phone recharge, develop-game, invite-champion lists and the global wallet.</summary>
    public static class Myredis
    {
        public const string develop_game_list = "develop_game_list";
        public const string exchange_goods_apply_list = "exchange_goods_apply_list";
        public const string exchange_goods_confirm_list = "exchange_goods_confirm_list";
        public const string global_wallet = "global_wallet";
        public const string invit_race_champion_list = "invit_race_champion_list";
        public const string phone_recharge_apply_list = "phone_recharge_apply_list";
        public const string phone_recharge_confirm_list = "phone_recharge_confirm_list";
    }
}
