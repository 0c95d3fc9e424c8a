/*
 * Holds one role's state for a dragon-tiger round, namely the rob-banker flag, its bottom chips in
 * each pool and the XiaZhuang flag. RoleLastRoundInfo keeps only the two flags. Both are protobuf
 * contracts whose member numbers fix the wire layout.
 */
using Protocols.DragonTigerFight;

namespace DragonTigerFight
{
    [ProtoBuf.ProtoContract()]
    public class RoleRoundInfo
    {
        [ProtoBuf.ProtoMember(1)]
        public bool bRobBanker = false;
        [ProtoBuf.ProtoMember(2)]
        public stGoldPool bottomGold = new stGoldPool();
        [ProtoBuf.ProtoMember(3)]
        public bool bBottomChip = false;
        [ProtoBuf.ProtoMember(4)]
        public bool XiaZhuang = false;
        public RoleRoundInfo() { }

        /// <summary>
        /// XiaZhuang is left as it is, so that flag survives a round reset while the chips and
        /// other flags are cleared.
        /// </summary>
        public void Clear()
        {
            bRobBanker = false;
            bottomGold.Clear();
            bBottomChip = false;
        }

        /// <summary>
        /// Chip types other than the dragon, tiger and tie pools add nothing; for example, 50 to
        /// dragon then 20 to tie gives a round total of 70.
        /// </summary>
        public void AddBottomGold(EChipResultType chipType, double gold)
        {
            if (chipType == EChipResultType.ChipResult_DragonPool)
                this.bottomGold.dragonPoolGold += gold;
            else if (chipType == EChipResultType.ChipResult_TigerPool)
                this.bottomGold.tigerPoolGold += gold;
            else if (chipType == EChipResultType.ChipResult_TiePool)
                this.bottomGold.tiePoolGold += gold;
        }

        /// <summary>
        /// Sum of the three pool amounts for this round.
        /// </summary>
        public double GetRoundBottomTotalGold
        {
            get { return (double)(this.bottomGold.dragonPoolGold + this.bottomGold.tigerPoolGold + this.bottomGold.tiePoolGold); }
        }
    }

    [ProtoBuf.ProtoContract()]
    public class RoleLastRoundInfo
    {
        [ProtoBuf.ProtoMember(1)]
        public bool bRobBanker = false;

        [ProtoBuf.ProtoMember(2)]
        public bool XiaZhuang = false;

        public RoleLastRoundInfo() { }
    }
}
