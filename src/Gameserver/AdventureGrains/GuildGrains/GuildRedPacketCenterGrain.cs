/*
 * Keeps every guild red packet in one grain, as a map keyed by a new GUID string. The whole map is
 * written to a single Redis key after each change and read back on activation. Adding a packet
 * fills in the sender's nickname and head image and pre-splits the total into per-claim shares
 * with the extension methods. A claim credits the next unclaimed share to a role at most once and
 * records it. A clock callback drops packets more than seven days old.
 */
using Orleans;
using Orleans.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using System.Linq.Expressions;
using System.Net.Http;
using Orleans.Providers;
using Redis;
using StaticData;
using Protocols;
using Protocols.Guild;
using Utility;
using Log;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using ProtoBuf;
using Orleans.Concurrency;

namespace AdventureGrains
{
    public static class GuildRedPacketItemExtension
    {
        /// <summary>
        /// A record gets bMax only for the first claim whose amount equals the list maximum, so
        /// when shares tie for the maximum only one record is flagged. Max needs a non-empty
        /// currencyLst.
        /// </summary>
        public static void AddReceiveRecord(this GuildRedPacketItem self, ulong roleid, string headImgUrl, string nickName, double currency)
        {
            bool IsMax = currency == self.currencyLst.Max() &&  !self.hasMax;
            if (IsMax)
            {
                self.hasMax = true;
            }

            var item = new SingleRedPacketRecordItem();
            item.headImgUrl = headImgUrl;
            item.nickName = nickName;
            item.currency = currency;
            item.dateTime = DateTime.Now;
            item.bMax = IsMax;
            item.roleid = roleid;
            self.recordItems.Add(item);
        }

        /// <summary>
        /// Works in hundredths. The total is rounded to cents, each share first gets one cent, and
        /// then the shares before the last draw random extra cents in turn. The last share takes
        /// all that is left, and finally every value is divided by 100. The random pass indexes by
        /// self.totalCount rather than the totalcount parameter, so the two must agree, as they do
        /// when called from Init.
        /// </summary>
        public static void InitCurrencyLst(this GuildRedPacketItem self, double totalcur, int totalcount)
        {
            int totalRedPacketValue = (int)Math.Round(totalcur * 100);

            // For example, a total of 0.05 is 5 cents; with 10 shares the method returns here and
            // leaves currencyLst empty.
            if (totalRedPacketValue < totalcount)
            {
                //钱不够分发.
                return;
            }

            for (int i = 0; i < totalcount; i++)
            {
                self.currencyLst.Add(1);
                totalRedPacketValue -= 1;
            }

            //开始随机.
            int ncount = self.totalCount;
            int maxperValue = (int)(StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.RedPacketMaxGold * 100);
            while (ncount > 1)
            {
                // Lower bound so the shares still to come can absorb the rest at maxperValue - 1
                // each on top of their base cent. For example, 500 cents left, 3 shares and max
                // 300 gives 500 - 2*299 = -98, which is clamped to 0.
                int minRandValue = totalRedPacketValue - (ncount - 1) * (maxperValue - 1);
                minRandValue = minRandValue > 0 ? minRandValue : 0;
                //最多给totalRedPacketValue的一半，且不大于maxperValue
                int maxRandValue = Math.Min(totalRedPacketValue / 2, maxperValue);
                // Continuing the example, the upper bound is min(250, 300) = 250, so RandomInt
                // receives (0, 249).
                int randValue = RandomHelp.RandomInt(minRandValue, maxRandValue - 1);
                // totalCount - ncount is the share being filled: 0 on the first pass, up to
                // totalCount - 2 on the last. The line after the loop fills the final share.
                self.currencyLst[self.totalCount - ncount] += randValue;
                totalRedPacketValue -= randValue;
                ncount--;
            }
            self.currencyLst[self.totalCount - ncount] += totalRedPacketValue;
            //需要除以100.
            for (int i = 0; i < self.currencyLst.Count; ++i)
            {
                // Converts cents back to currency units, e.g. 137 becomes 1.37.
                self.currencyLst[i] = self.currencyLst[i] / 100.0;
            }
            self.currencyLst.Random();
        }

        public static void Init(this GuildRedPacketItem self)
        {
            self.InitCurrencyLst(self.totalCurrency, self.totalCount);
        }
    }

    public class GuildRedPacketCenterGrain : Grain, IGuildRedPacketCenter
    {
        /// <summary>
        /// Serialised with protobuf as one blob; redPacketMap is its only persisted member.
        /// </summary>
        [ProtoContract]
        class GrainState
        {
            [ProtoMember(1)]
            public Dictionary<string, GuildRedPacketItem> redPacketMap = new Dictionary<string, GuildRedPacketItem>();
        }

        readonly IRedisServiceClient redisDb;
        readonly GrainState State;
        ILogger logger;

        public GuildRedPacketCenterGrain(IGrainActivationContext grainActivationContext,
            IRedisServiceClient redisServiceClient,
            ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<GuildRedPacketCenterGrain>();
            State = new GrainState();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            string key = RedisName.guild_redpackets;
            // With nothing stored under the key, the grain starts with an empty map.
            var data = await redisDb.Loadbinary(key);
            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
        }

        /// <summary>
        /// Serialises the whole map and writes it under one key, so every change rewrites every
        /// packet.
        /// </summary>
        void SaveDb()
        {
            string key = RedisName.guild_redpackets;

            byte[] data;
            State.SerializeToBinary(out data);
            redisDb.SaveBinary(key, data);
        }

        async Task IGuildRedPacketCenter.OnClockCallbackGuildRedPacket()
        {
            // The values are copied to a list first so RemoveRedPacket can change the map while
            // the loop runs.
            foreach (var redPacket in State.redPacketMap.Values.ToList())
            {
                // A packet expires seven days after its creation time. Each removal saves the map
                // again.
                if (redPacket.dateTime.AddDays(7) < DateTime.Now)
                {
                    RemoveRedPacket(redPacket.redPacketUuid);
                }
            }
            // Runs on every callback, whether or not any packet expired.
            await GrainFactory.GetGrain<IGlobalThingsGrain>(0).ClearRedPacketCashDayValue();
        }

        void RemoveRedPacket(string redPacketUuid)
        {
            State.redPacketMap.Remove(redPacketUuid);
            SaveDb();
        }

        async Task<string> IGuildRedPacketCenter.AddRedPacket(ERedPacketType type, ulong senderPlayerId, ulong guildUuid, string redPacketContent, double totalCurrency, int totalCount)
        {
            // A new GUID per packet keeps the Dictionary.Add below from meeting an existing key.
            string redPacketUuid = Guid.NewGuid().ToString();

            var redPacketItem = new GuildRedPacketItem();
            redPacketItem.redPacketUuid = redPacketUuid;
            redPacketItem.dateTime = DateTime.Now;
            redPacketItem.type = type;
            redPacketItem.senderPlayerId = senderPlayerId;
            redPacketItem.guildUuid = guildUuid;
            redPacketItem.redPacketContent = redPacketContent;
            redPacketItem.totalCurrency = totalCurrency;
            redPacketItem.totalCount = totalCount;

            var playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(senderPlayerId.ToString());
            redPacketItem.senderNickName = await playerAttribute.GetNickName();

            var playerAccount = GrainFactory.GetGrain<IPlayerAccountGrain>(senderPlayerId.ToString());
            redPacketItem.senderHeadImgUrl = await playerAccount.GetWeixinHeadImgUrl();

            // Shares are split before the packet is stored. If the total in cents is below the
            // count, the packet is stored with no shares.
            redPacketItem.Init();
            State.redPacketMap.Add(redPacketUuid, redPacketItem);

            SaveDb();

            return redPacketUuid;
        }

        /// <summary>
        /// An unknown id yields null rather than an exception.
        /// </summary>
        Task<GuildRedPacketItem> IGuildRedPacketCenter.GetRedPacket(string redpacketUuid)
        {
            GuildRedPacketItem item = null;
            if (State.redPacketMap.ContainsKey(redpacketUuid))
            {
                item = State.redPacketMap[redpacketUuid];
            }
            return Task.FromResult(item);
        }

        /// <summary>
        /// Scans the whole map and tests each key against the request list. Results follow map
        /// order, not request order, and unknown ids are left out.
        /// </summary>
        Task<List<GuildRedPacketItem>> IGuildRedPacketCenter.GetRedPacketLst(List<string> redpacketUuidLst)
        {
            var lst = new List<GuildRedPacketItem>();
            foreach(var item in State.redPacketMap)
            {
                if(redpacketUuidLst.Contains(item.Key))
                {
                    lst.Add(item.Value);
                }
            }

            return Task.FromResult(lst);
        }

        Task<List<string>> IGuildRedPacketCenter.GetAllRedPacketUuids()
        {
            return Task.FromResult(State.redPacketMap.Keys.ToList());
        }

        /// <summary>
        /// Every refusal (unknown packet, packet finished, role already claimed) returns 0, the
        /// same value as a failed lookup.
        /// </summary>
        public async Task<double> ReceiveRedPacket(string redUuid, ulong roleid, string headImgUrl, string nickName)
        {
            double result = 0;
            var item = State.redPacketMap.ContainsKey(redUuid) ? State.redPacketMap[redUuid] : null;
            if (item == null)
            {
                return result;//不存在该红包.
            }

            if (item.BOver())
            {
                return result;//红包已经拿完
            }

            if (item.recordItems.Any(record => record.roleid == roleid))
            {
                return result;//已经领取过该红包
            }

            // The share given out is the one at index CurrentCount(), so shares are handed out in
            // list order.
            double currency = item.currencyLst[item.CurrentCount()];
            var player = GrainFactory.GetGrain<IPlayerAttributeGrain>(roleid.ToString());
            // Currency is credited first, then the record that blocks a second claim by this role
            // is added and saved.
            await player.AddTusd(currency, ETusdChangeType.REDPACKET_GUILD);
            item.AddReceiveRecord(roleid, headImgUrl, nickName, currency);
            SaveDb();
            return currency;
        }
    }
}
