/*
 * Protobuf contracts for collected game statistics: three per-game record types, each with score
 * totals and total play seconds, and a state class holding one list of each record type. Only data
 * shapes are defined here. The member tags are what stored binary is matched against, so changing
 * or reusing a tag number breaks reading data saved earlier.
 */
using System.Collections.Generic;
using Orleans;
using Orleans.Concurrency;
using Utility;
using AdventureGrainInterfaces;
using ProtoBuf;
using Redis;
using Protocols;
using AdventureService;
using Microsoft.Extensions.Logging;


namespace AdventureGrains
{
    [ProtoContractAttribute]
    class stThreeLandlordDataItem
    {
        [ProtoMemberAttribute(1)]
        //地主盈利的总分数
        public int lordScore = 0;
        [ProtoMemberAttribute(2)]
        //农民1盈利的总分数
        public int farmerScore1 = 0;
        [ProtoMemberAttribute(3)]
        //农民2盈利的总分数
        public int farmerScore2 = 0;
        [ProtoMemberAttribute(4)]
        //玩家总花费时间（秒）
        public int playSecond = 0;
    }

    [ProtoContractAttribute]
    class stMJQueShenDataItem
    {
        [ProtoMemberAttribute(1)]
        //盈利的总分数
        public int winScore = 0;
        [ProtoMemberAttribute(2)]
        //负的总分数
        public int loseScore = 0;
        [ProtoMemberAttribute(3)]
        //玩家总花费时间（秒）
        public int playSecond = 0;
    }


    [ProtoContractAttribute]
    class stMJXueLiuDataItem
    {
        [ProtoMemberAttribute(1)]
        //盈利的总分数
        public int winScore = 0;
        [ProtoMemberAttribute(2)]
        //负的总分数
        public int loseScore = 0;
        [ProtoMemberAttribute(3)]
        //玩家总花费时间（秒）
        public int playSecond = 0;
    }

    [ProtoContractAttribute]
    class GameDataCollectGrainState
    {
        /// <summary>
        /// Tags 1, 2 and 3 map to the landlord, QueShen and XueLiu lists; the lists start empty, so
        /// a field absent from stored data reads as an empty list.
        /// </summary>
        [ProtoMemberAttribute(1)]
        public List<stThreeLandlordDataItem> lstThreeLandlordItems = new List<stThreeLandlordDataItem>();

        [ProtoMemberAttribute(2)]
        public List<stMJQueShenDataItem> lstMJQueShenItems = new List<stMJQueShenDataItem>();

        [ProtoMemberAttribute(3)]
        public List<stMJXueLiuDataItem> lstMJXueLiuItems = new List<stMJXueLiuDataItem>();
    }
}   //namespace
