/*
 * Holds a player's RMB red-package activity state for protobuf serialization: the balance and the
 * cumulative total, a per-activity record with its player list, two flags and an award notice, and
 * a list of notices. The two public methods only subtract from redPackageRmb.
 */
using Protocols;
using ProtoBuf;
using System.Collections.Generic;
using Utility;
using StaticData;
using Orleans;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using AdventureGrainInterfaces;


namespace AdventureGrains.PlayerGrain
{
    #region 人民币红包活动
    [ProtoContract]
    public class RmbRedPackageActivity
    {
        [ProtoMember(1)]
        List<ulong> playerLst = new List<ulong>(); //拥有这个id的玩家,拥有完整红包内容
        [ProtoMember(2)]
        public bool additionFinish = false; //随机情况是否下发完成
        [ProtoMember(3)]
        public bool additionGet = false; //随机着抢走剩余金额
        [ProtoMember(4)]
        public RmbRedPackageNtfItem awardNtf = new RmbRedPackageNtfItem();
    }
    #endregion

    [ProtoContract]
    public class PlayerActivity
    {
        PlayerGrainState self;

        public PlayerActivity(PlayerGrainState self)
        {
            this.self = self;
        }

        #region 红包活动
        #region 人民币红包活动
        [ProtoMember(1)]
        public long redPackageRmb = 0; //人民币红包余额

        [ProtoMember(2)]
        public long allRedPackageRmb = 0;//累计人民币红包

        [ProtoMember(3)]
        public RmbRedPackageActivity rmbRedPackageActivity = new RmbRedPackageActivity();
        [ProtoMember(4)]
        public List<RmbRedPackageNtfItem> lstNtfItems = new List<RmbRedPackageNtfItem>();
        #endregion
        #endregion

        #region 公共功能接口
        #region 人民币红包活动
        //领取
        public void RmbRedPackageCash(long count)
        {
            // The balance is not checked here, so a count larger than redPackageRmb leaves it
            // negative. allRedPackageRmb is left unchanged.
            redPackageRmb -= count;
        }

        public void RmbRedPackageExchangeUsdt(long count)
        {
            redPackageRmb -= count;
        }
        #endregion
        #endregion
    }
}
