/*
 * Keeps a player's account data as protobuf-serialized state: account id, platform, login name and
 * password, creation time, WeChat details, account state, last reported location and real-name
 * details. The members set or read these fields directly. The PlayerGrainState passed to the
 * constructor is held in self, but nothing here reads it. CreatAccount fills the identity fields
 * and stamps the creation time together. The WeChat token can be refreshed in place without
 * replacing the rest of weixinInfo.
 */
using System;
using ProtoBuf;
using GameLib;
using Protocols;
using Event;
using Orleans;
using Utility;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerAccount
    {
        PlayerGrainState self;

        public PlayerAccount(PlayerGrainState self)
        {
            this.self = self;
        }

        /// <summary>
        /// ProtoMember numbers identify fields in saved data, so they must stay unique and
        /// unchanged for existing accounts to load.
        /// </summary>
        [ProtoMember(1)] ulong accountId = 0;
        [ProtoMember(2)] EPID platformType = EPID.OfficialFrom;

        [ProtoMember(3)] string account = string.Empty;
        [ProtoMember(4)] string password = string.Empty;
        //创建账户的时间
        [ProtoMember(5)] DateTime createTime = DateTime.MinValue;
        [ProtoMember(6)] stWeixinInfo weixinInfo = new stWeixinInfo();

        [ProtoMember(7)] EAccountState accountState = EAccountState.eNone;
        //登录的信息
        [ProtoMember(8)] string address = "未知位置";
        [ProtoMember(9)] float longitude = 0;
        [ProtoMember(10)] float latitude = 0;

        [ProtoMember(11)] bool bCertification = false;
        [ProtoMember(12)] string telehphone = string.Empty;
        [ProtoMember(13)] string identityNumber = string.Empty;
        [ProtoMember(14)] string name = string.Empty;

        public void CreatAccount(ulong accountId, EPID platformType, string account, string password)
        {
            this.accountId = accountId;
            this.platformType = platformType;
            this.account = account;
            this.password = password;
            // This uses local time. createTime stays DateTime.MinValue on any account where this
            // method was never run.
            createTime = DateTime.Now;
        }

        public ulong GetAccountId()
        {
            return accountId;
        }

        /// <summary>
        /// 返回平台类型
        /// </summary>
        /// <returns></returns>
        public EPID GetPlatformType()
        {
            return platformType;
        }

        /// <summary>
        /// 返回账户
        /// </summary>
        /// <returns></returns>
        public string GetAccount()
        {
            return account;
        }

        /// <summary>
        /// 返回密码
        /// </summary>
        /// <returns></returns>
        public string GetPassword()
        {
            return password;
        }

        public void SetPassword(string password)
        {
            this.password = password;
        }

        /// <summary>
        /// 返回创建账户的时间
        /// </summary>
        /// <returns></returns>
        public DateTime GetCreateTime()
        {
            return createTime;
        }
        
        //////////////////////////////////////// 微信信息
        public void SetWeixinInfo(stWeixinInfo weixinInfo)
        {
            // This replaces the whole object, whereas RefreshWeixinCodeLogin edits only the two
            // token fields of the object already held.
            this.weixinInfo = weixinInfo;
        }

        public void RefreshWeixinCodeLogin(string weixinAccessToken, DateTime weixinAccessTokenExpireTime)
        {
            weixinInfo.weixinAccessToken = weixinAccessToken;
            weixinInfo.weixinAccessTokenExpireTime = weixinAccessTokenExpireTime;
        }

        public string GetWeixinHeadImgUrl()
        {
            return weixinInfo.weixinHeadImgUrl;
        }


        public stWeixinInfo GetWeixinInfo()
        {
            return weixinInfo;
        }

        /// <summary>
        /// 返回账户状态
        /// </summary>
        /// <returns></returns>
        public EAccountState GetAccountState()
        {
            return accountState;
        }

        public void SetAccountState(EAccountState accountState)
        {
            this.accountState = accountState;
        }

        /// <summary>
        /// 记录位置信息
        /// </summary>
        /// <param name="address"></param>
        /// <param name="longitude"></param>
        /// <param name="latitude"></param>
        public void SetAddressInfo(string address, float longitude, float latitude)
        {
            this.address = address;
            this.longitude = longitude;
            this.latitude = latitude;
        }

        /// <summary>
        /// 获得位置信息
        /// </summary>
        /// <returns></returns>
        public (string address, float longitude, float latitude) GetAddressInfo()
        {
            return (address, longitude, latitude);
        }

        public void SetIdInfo(string identityNumber, string name)
        {
            // Certification is marked true whenever ID details are stored, whatever their content.
            // The phone number is set separately and does not affect it.
            bCertification = true;
            this.identityNumber = identityNumber;
            this.name = name;
        }

        public void SetTelehphone(string telehphone)
        {
            this.telehphone = telehphone;
        }

        public bool GetbCertification()
        {
            return bCertification;
        }

        public (string telehphone, string identityNumber, string name) GetIdInfo()
        {
            // The phone number is returned with the ID details even if certification was never
            // set, in which case those details are still empty strings.
            return (telehphone, identityNumber, name);
        }
    }




}
