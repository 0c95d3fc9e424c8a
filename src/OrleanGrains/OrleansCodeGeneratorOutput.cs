/*
 * Reports grain class metadata to the Orleans runtime's feature model. The class implements
 * feature populators for the interface, class and serializer features. For the class feature, it
 * appends one GrainClassMetadata entry for each grain implementation type, each built from a
 * compile-time typeof reference. For the interface feature, it adds nothing. The runtime supplies
 * each feature object and calls Populate, and the class keeps no fields of its own, so what a call
 * produces depends only on the feature instance passed in and on whatever entries it already held.
 */
namespace OrleansGeneratedCode {
    using global::System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Orleans-CodeGenerator", "2.0.0.0")]
    internal sealed partial class OrleansCodeGene914ad3f0eFeaturePopulator : global::Orleans.Metadata.IFeaturePopulator<global::Orleans.Metadata.GrainInterfaceFeature>, global::Orleans.Metadata.IFeaturePopulator<global::Orleans.Metadata.GrainClassFeature>, global::Orleans.Metadata.IFeaturePopulator<global::Orleans.Serialization.SerializerFeature> {
        /// <summary>
        /// The body is empty, so the interface feature leaves this call exactly as it arrived. No
        /// grain interface metadata is contributed from here, and any entries already present stay
        /// untouched, so calling it any number of times, or not at all, changes nothing.
        /// </summary>
        public void Populate(global::Orleans.Metadata.GrainInterfaceFeature feature) {
        }
        
        /// <summary>
        /// Appends one metadata entry to feature.Classes for each grain class named below, in
        /// source order. Nothing is cleared, searched or deduplicated first, so entries already in
        /// the collection stay alongside these, and a second call would add the whole list again. A
        /// grain implementation left out of this list is not described by this method, so a new
        /// grain class needs its own Add line here.
        /// </summary>
        public void Populate(global::Orleans.Metadata.GrainClassFeature feature) {
            // Each typeof is resolved at compile time, so renaming, moving or deleting a grain
            // class makes this file fail to build rather than fail at run time. The global::
            // prefix makes the lookup start at the root namespace, so a type of the same name
            // inside OrleansGeneratedCode cannot be picked up by mistake.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::ThreeLandlord.ThreeLandlordRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::ThreeLandlord.ThreeLordGoldMatchCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::TetrisPk.TetrisPkRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::TetrisPk.TetrisRankMatchCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::StarlistPk.StarlistPkRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::StarlistPk.StarlistRankMatchCenterGrain)));
            // Entries are grouped by namespace, with a room grain usually next to its match center
            // grain. The grouping only sets the order of the list, and nothing in this method
            // depends on it.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::RedpacketDemining.RedpacketDeminingRoomGrain)));
            // Three classes come from the Race namespace here. The race center and record grains
            // are registered further down in the AdventureGrains group, so both places need
            // updating when the race grains are reorganised.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::Race.GroupRaceGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::Race.GroupRaceTeamGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::Race.InviteRaceGrain)));
            // The metadata is built from the Type object alone, so a class whose name lacks the
            // usual Grain suffix, like this one, registers exactly the same way as the others. The
            // same holds for LinkPkRankMatchCentermGrain, whose name is used as it stands.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::MJXueLiu.MJXueLiuGoldMatchCenter)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::MJXueLiu.MJXueLiuRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::MJQueShen.MJQueShenGoldMatchCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::MJQueShen.MJQueShenRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::LinkPk.LinkPkRankMatchCentermGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::LinkPk.LinkPkRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::LandlordPk.LandlordPkRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::LandlordPk.LandlordRankMatchCenterGrain)));
            // Only the gold match center comes from the Landlord namespace. No room grain from
            // that namespace is listed, unlike the ThreeLandlord and LandlordPk groups.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::Landlord.LordGoldMatchCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::HundredCattle.HundredCattleRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::GobangPk.GobangPkRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::GobangPk.GobangRankMatchCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::FlyBirdPk.FlyBirdPkRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::FlyBirdPk.FlyBirdRankMatchCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::FingerPk.FingerPkRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::FingerPk.FingerRankMatchCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::DragonTigerFight.DragonTigerFightRoomGrain)));
            // The DiceKing group lists a robot grain besides the room grain. Its center grain,
            // DiceKingCenterGrain, is registered under AdventureGrains, not in this namespace
            // group.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::DiceKing.DiceKingRobotGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::DiceKing.DiceKingRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::ChineseChessPk.ChineseChessPkRoomGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::ChineseChessPk.ChineseChessRankMatchCenterGrain)));
            // From here to the end, every entry comes from AdventureGrains or its nested
            // PlayerGrain namespace. Record, wallet, guild and center grains are registered in the
            // same way as the game room grains, and the metadata carries no kind or category
            // beyond the Type itself.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.AgentCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.AgentRebateRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.BackAccountGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.BackAccountHomeGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.BookGameRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.ChainCashRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.ChainCollectRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.CurrencyChangeRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.DataCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.DevelopGameGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.ExchagneGoodsRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.GlobalWalletGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.InviteChampionRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.PhoneRechargeRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.RechargeRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.WaterBillRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.BindPhoneGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.C2CDealGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.CoinDataGrain)));
            // These center grains pair with room grains registered above under their own
            // namespaces, such as DiceKing, DragonTigerFight and HundredCattle. Each side is added
            // independently, so removing one line does not remove its partner.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.DiceKingCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.DragonTigerCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.GameDataCollectGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.GlobalThingsGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.GoldMatchGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.GuildCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.GuildGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.GuildRedPacketCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.OfficialGuildGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.HelpGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.HundredCattleCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.MsgCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.NickNameRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.OnlinePlayersGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.PhoneVCodeGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.PkMatchGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.PlayerCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.PlayerCountGrain)));
            // The three race-related grains here live in AdventureGrains, even though the race
            // game grains themselves sit in the Race namespace above.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.AutoStartInviteRaceGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.GroupRaceCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.InviteRaceCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.RaceRecordGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.RankGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.RechargeOrderGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.RedpacketDeminingCenterGrain)));
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.RobotHomeGrain)));
            // The nested namespace AdventureGrains.PlayerGrain contains a class of the same name.
            // The fully qualified path here names that class without relying on using directives,
            // which could make the bare name refer to the namespace instead.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.PlayerGrain.EventSenderGrain)));
            // This is the last Add. After it, the collection holds the entries it had before the
            // call, followed by every class listed here in the order written.
            feature.Classes.Add(new global::Orleans.Metadata.GrainClassMetadata(typeof(global::AdventureGrains.PlayerGrain.PlayerGrain)));
        }
    }
}
