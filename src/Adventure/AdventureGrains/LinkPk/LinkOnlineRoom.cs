/*
 * Holds one link-match room's settlement info and start time for the current round, serializable
 * with protobuf; Clear resets both before a new round.
 */
using GameLib;
using Orleans;
using Protocols;
using System;
using AdventureGrainInterfaces;
using StaticData;
using Protocols.LinkOnline;

namespace LinkPk
{
    //房间内每轮数据（在房间初始化时清空）
    [ProtoBuf.ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoBuf.ProtoMember(1)]
        public Protocols.LinkOnline.stSettleInfo settleInfo = new Protocols.LinkOnline.stSettleInfo();                              //角色当前轮结算信息
        [ProtoBuf.ProtoMember(2)]
        public DateTime startTime = DateTime.MinValue;                                  //开始时间

        //清空1（每轮时清空）
        public void Clear()
        {
            settleInfo.Clear();
            startTime = DateTime.MinValue;
        }
    }
}
