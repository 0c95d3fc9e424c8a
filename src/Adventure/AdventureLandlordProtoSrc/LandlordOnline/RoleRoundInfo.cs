/*
 * Holds one role's state for a round as a protobuf contract: the hand as field 1, plus play count,
 * score, scales (starting at 1) and the double flag. The handCards getter returns a new copy on
 * every read, so edits made through it are lost. The hand changes only through SetHandCards, which
 * also stores a copy of its input, or through RemoveHandCards.
 */
using GameLib;
using Protocols;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using Utility;

namespace LandlordPk
{
    [ProtoContract]
    public class RoleRoundInfo
    {
        [ProtoMember(1)]
        private List<uint> _handCards = new List<uint>();

        public List<uint> handCards
        {
            get { return _handCards.ToList(); }
        }

        public bool HasHandCard(UInt32 carid)
        {
            return _handCards.Contains(carid);
        }

        public void SetHandCards(List<uint> lstCards)
        {
            _handCards = lstCards.ToList();
        }
        public void RemoveHandCards(List<uint> lstCards)
        {
            _handCards.RemoveRange(lstCards);
        }

        [ProtoMember(2)]
        public int handOutCardTimes = 0;

        [ProtoMember(3)]
        public double score = 0;

        [ProtoMember(4)]
        public int scales = 1;

        [ProtoMember(5)]
        public bool bDouble = false;
    }
}
