/*
 * Holds the per-round state of a dragon-tiger room as protobuf-serializable types. RoomRoundInfo
 * tracks the current play state and when it began, the pooled bets on the dragon, tiger and tie
 * sides, the individual bet records, the settlement results and the banker's change for the round.
 * Bets enter the pools through AddGoldPool, and UpdateGoldPool swaps a role's earlier bets for new
 * ones. Clear resets a round but keeps bankerId.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Orleans;
using Protocols;
using Protocols.DragonTigerFight;
using ProtoBuf;
using System;
using System.Collections.Generic;
using Utility;
using Event;
using Orleans.Providers;
using Orleans.Concurrency;

namespace DragonTigerFight
{
    /// <summary>
    /// A single bet: who placed it, on which side, and how much.
    /// </summary>
    [ProtoContract]
    public class stBottomChipItem
    {
        [ProtoMember(1)]
        public ulong roleid = 0;
        [ProtoMember(2)]
        public Protocols.DragonTigerFight.EChipResultType chipType = Protocols.DragonTigerFight.EChipResultType.UnKnown;
        [ProtoMember(3)]
        public double bottomGold = 0;
    }

    [ProtoContract]
    public class RoomLastRoundInfo
    {
        [ProtoMember(1)]
        public ulong bankerId = 0;
    }

    [ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoMember(1)]
        public DateTime stateStartTime = DateTime.MinValue;

        /// <summary>
        /// Protobuf sets this field directly, so deserializing it leaves the stored stateStartTime
        /// alone instead of restamping it.
        /// </summary>
        [ProtoMember(2)]
        private Protocols.DragonTigerFight.ERoomPlayState _playState;
        /// <summary>
        /// Every assignment restamps stateStartTime with local time, even when the state value is
        /// unchanged.
        /// </summary>
        public ERoomPlayState roomPlayState
        {
            get { return _playState; }
            set
            {
                _playState = value;
                stateStartTime = DateTime.Now;
            }
        }

        [ProtoMember(3)]
        public stGoldPool goldPool = new stGoldPool();


        [ProtoMember(4)]
        public List<stBottomChipItem> lstBottomChips = new List<stBottomChipItem>();

        [ProtoMember(5)]
        public stCardInfo settleInfo = new stCardInfo();
        [ProtoMember(6)]
        public Dictionary<ulong, double> mapSettleGold = new Dictionary<ulong, double>();

        [ProtoMember(7)]
        public double bankerChangeGold = 0;

        [ProtoMember(8)]
        public ulong bankerId = 0;

        /// <summary>
        /// Assigns _playState directly so stateStartTime stays at MinValue; bankerId is left alone
        /// so the banker carries over into the next round.
        /// </summary>
        public void Clear()
        {
            stateStartTime = DateTime.MinValue;
            _playState = ERoomPlayState.UnKnown;
            goldPool.Clear();
            lstBottomChips.Clear();            
            settleInfo.Clear();
            mapSettleGold.Clear();
            bankerChangeGold = 0;
        }

        /// <summary>
        /// Any side other than Dragon, Tiger or Tie, such as UnKnown, leaves the pools unchanged.
        /// </summary>
        public void AddGoldPool(Protocols.DragonTigerFight.EChipResultType selectType, double gold)
        {
            if (selectType == Protocols.DragonTigerFight.EChipResultType.Dragon) goldPool.dragonPoolGold += gold; else if (selectType == Protocols.DragonTigerFight.EChipResultType.Tiger) goldPool.tigerPoolGold += gold; else if (selectType == Protocols.DragonTigerFight.EChipResultType.Tie) goldPool.tiePoolGold += gold;
        }

        /// <summary>
        /// Removes a role's earlier bets and adds its new set: with a dragon pool of 500, an old
        /// bet of 100 and a new bet of 300, the pool becomes 700.
        /// </summary>
        public void UpdateGoldPool(stGoldPool roleBottomPool, stGoldPool continueBetPool)
        {
            goldPool.dragonPoolGold -= roleBottomPool.dragonPoolGold;
            goldPool.tigerPoolGold -= roleBottomPool.tigerPoolGold;
            goldPool.tiePoolGold -= roleBottomPool.tiePoolGold;
            goldPool.dragonPoolGold += continueBetPool.dragonPoolGold;
            goldPool.tigerPoolGold += continueBetPool.tigerPoolGold;
            goldPool.tiePoolGold += continueBetPool.tiePoolGold;
        }

        /// <summary>
        /// Same replacement, but the new bet is a single whole amount on one side.
        /// </summary>
        public void UpdateGoldPool(stGoldPool roleBottomPool, Protocols.DragonTigerFight.EChipResultType selectType, long gold)
        {
            goldPool.dragonPoolGold -= roleBottomPool.dragonPoolGold;
            goldPool.tigerPoolGold -= roleBottomPool.tigerPoolGold;
            goldPool.tiePoolGold -= roleBottomPool.tiePoolGold;
            if (selectType == Protocols.DragonTigerFight.EChipResultType.Dragon) goldPool.dragonPoolGold += gold; else if (selectType == Protocols.DragonTigerFight.EChipResultType.Tiger) goldPool.tigerPoolGold += gold; else if (selectType == Protocols.DragonTigerFight.EChipResultType.Tie) goldPool.tiePoolGold += gold;
        }
    }
}
