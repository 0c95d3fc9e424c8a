/*
 * Stores a player's comment uuids as a protobuf-serialized list without repeats. AddCommentUuid
 * returns false and changes nothing if the uuid is already present, and returns true after
 * appending it. GetCommentUuidLst returns the stored list itself.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using Utility;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using Orleans;
using Protocols;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerComment
    {
        public PlayerComment(PlayerGrainState self)
        {
            this.self = self;
        }

        [ProtoMember(1)]
        List<ulong> lstAllCommentUuids = new List<ulong>();//所有消息uuid


        PlayerGrainState self;
        #region 消息
        public bool AddCommentUuid(ulong commentUuid)
        {
            if (lstAllCommentUuids.Contains(commentUuid))
                return false;
            else
            {
                lstAllCommentUuids.Add(commentUuid);
                return true;
            }
        }
        public List<ulong> GetCommentUuidLst()
        {
            return lstAllCommentUuids;
        }
        #endregion
    }
}
