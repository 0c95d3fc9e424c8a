/*
 * Holds the shared round record of a chess room, the settle result and the list of played moves,
 * both reset by Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Log;
using ProtoBuf;
using Orleans;
using AdventureGrainInterfaces;
using StaticData;
using Protocols.ChineseChess;
using Protocols.ChineseChessOnline;
using static Protocols.ChineseChessOnline.stRoomRoleInfo;
using Event;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;

namespace ChineseChessPk
{
    [ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoMember(1)]
        public stSettleInfo settleInfo = new stSettleInfo();
        [ProtoMember(2)]
        public List<int> mvLst = new List<int>();

        public void Clear()
        {
            settleInfo.Clear();
            mvLst = new List<int>();
        }

        public void SetMoveInfo(int mv)
        {
            mvLst.Add(mv);
        }

        /// <summary>
        /// Removes the last two moves together, so [10, 20, 30] becomes [10]; with fewer than two
        /// moves the list is left as it is.
        /// </summary>
        public void RemoveMoveInfo()
        {
            if(mvLst.Count < 2)
            {
                return;
            }
            int lastOne = mvLst.Count - 1;
            mvLst.RemoveAt(lastOne);
            mvLst.RemoveAt(lastOne - 1);
        }
    }
}
