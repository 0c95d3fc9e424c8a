/*
 * Defines the protobuf-serialized round records for a dice room: a single bottom stake entry, the
 * previous round's banker, and the current round's state, pools, stakes, dice and settlement
 * results.
 */
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using GameLib;
using Orleans.Concurrency;
using Protocols;
using Protocols.DiceKing;
using ProtoBuf;
using System;
using System.Collections.Generic;

namespace DiceKing
{
    [ProtoContract]
    public class stBottomChipItem
    {
        [ProtoMember(1)]
        public ulong roleid = 0;
        [ProtoMember(2)]
        public EDiceResultType diceType = EDiceResultType.SmallDice;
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
        [ProtoMember(2)]
        ERoomPlayState _playState;
        /// <summary>
        /// Every assignment, even of the same state, restamps stateStartTime with local time. The
        /// private field is what gets serialized, so deserializing restores the stored start time
        /// instead of resetting it.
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
        public ulong bankerId = 0;
        [ProtoMember(4)]
        public stGoldPool goldPool = new stGoldPool();
        [ProtoMember(5)]
        public List<stBottomChipItem> lstBottomChips = new List<stBottomChipItem>();
        [ProtoMember(6)]
        public stDiceInfo diceSettleInfo = new stDiceInfo();
        [ProtoMember(7)]
        public Dictionary<ulong, double> mapSettleGold = new Dictionary<ulong, double>();
        [ProtoMember(8)]
        public double bankerChangeGold = 0;

        /// <summary>
        /// Adds to the big or small pool; other dice types are ignored. This matches
        /// RoleRoundInfo.AddBottomGold at room level.
        /// </summary>
        public void AddGoldPool(EDiceResultType selectType, double gold)
        {
            if (selectType == EDiceResultType.BigDice)
            {
                goldPool.bigPoolGold += gold;
            }
            else if (selectType == EDiceResultType.SmallDice)
            {
                goldPool.smallPoolGold += gold;
            }
        }
    }
}
