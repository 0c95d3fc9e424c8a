/*
 * Holds one player's state for a Gobang round: the stone colour and a stack of the positions
 * played, serialized through protobuf member tags 1 and 2. Positions are pushed by SetChessPos and
 * popped by GetLastChessPos.
 */
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using Gobang;
using System;
using System.Collections.Generic;
using Orleans;
using Protocols.Gobang;
using Protocols.GobangOnline;
using StaticData;
using ProtoBuf;

namespace GobangPk
{
    [ProtoContract]
    public class RoleRoundInfo
    {
        [ProtoMember(1)]
        public EChessType chessType = 0;

        [ProtoMember(2)]
        List<stChessPosition> posLst = new List<stChessPosition>();

        /// <summary>
        /// Empties the positions only; chessType is kept across rounds.
        /// </summary>
        public void Clear()
        {
            posLst.Clear();
        }

        /// <summary>
        /// Swaps Black and White; any other value, including an unset one, is left unchanged.
        /// </summary>
        public void ChangeChessType()
        {
            if (chessType == EChessType.Black)
            {
                chessType = EChessType.White;
            }
            else if (chessType == EChessType.White)
            {
                chessType = EChessType.Black;
            }
        }

        public void SetChessPos(int x , int y)
        {
            var pos = new stChessPosition();
            pos.x = x;
            pos.y = y;
            posLst.Add(pos);
        }

        /// <summary>
        /// Works as a pop: it removes the most recent position and returns it, or returns null when
        /// the list is empty, so repeated calls walk back through the moves in reverse order.
        /// </summary>
        public stChessPosition GetLastChessPos()
        {
            if(posLst.Count <= 0)
            {
                return null;
            }
            int index = posLst.Count - 1;
            var pos = posLst[index];
            posLst.RemoveAt(index);
            return pos;
        }
    }
}
