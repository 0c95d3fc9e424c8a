/*
 * Holds one player's per-round state as a protobuf contract: a private card list plus public base
 * score, doubling flag, counters and score. Reads of the hand go through handCards, which returns
 * a copy, so the hand changes only through the add, set and remove methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;
using Protocols.ThreeLandlord;

namespace ThreeLandlord
{
    /// <summary>
    /// 玩家对局数据
    /// </summary>
    [ProtoBuf.ProtoContract()]
    public class RoleRoundInfo
    {
        [ProtoBuf.ProtoMember(1)]
        /// <summary>
        /// 牌列表
        /// </summary>
        private List<uint> _handCards = new List<uint>();

        public List<uint> handCards
        {
            get
            {
                // A new copy is built on each call, so edits to the result leave the hand
                // untouched, and reading it inside a loop allocates every time.
                return _handCards.ToList();
            }
        }

        public void AddHandCard(uint cardid)
        {
            _handCards.Add(cardid);
        }

        public bool HasHandCard(uint carid)
        {
            return _handCards.Contains(carid);
        }

        public void AddHandCards(List<uint> lstCards)
        {
            foreach (var card in lstCards)
            {
                AddHandCard(card);
            }
        }

        public void SetHandCards(List<uint> lstCards)
        {
            // Stores a copy, so later changes to the caller's list don't reach the hand.
            _handCards = lstCards.ToList();
        }

        public void RemoveHandCards(List<uint> lstCards)
        {
            foreach (var item in lstCards)
            {
                // Remove drops only the first match, so an id listed twice removes two copies, and
                // ids not in the hand are skipped silently.
                _handCards.Remove(item);
            }
        }

        /// <summary>
        /// 底分
        /// </summary>
        [ProtoBuf.ProtoMember(2)]
        public int scales = 1;

        [ProtoBuf.ProtoMember(3)]
        public bool bDouble = false;

        [ProtoBuf.ProtoMember(4)]
        public int handOutCardTimes = 0;

        [ProtoBuf.ProtoMember(5)]
        public int dismissTimes = 0;

        [ProtoBuf.ProtoMember(6)]
        public double score = 0;
    }
}
