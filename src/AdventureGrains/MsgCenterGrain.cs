/*
 * Keeps a cache of broadcast messages in memory and mirrors it in Redis as an ordered id list plus
 * one binary blob per message; it also builds coloured public notices. Activation rebuilds the
 * cache from Redis and purges expired entries. After that, reads, adds and deletes work on the
 * in-memory list and write the same change to Redis. SendNotice fills a configured template with
 * colour-tagged arguments and hands the text to the online-players grain with key 0, which
 * forwards it to each player it marks online.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.GameBox;
using StaticData;
using Utility;

namespace AdventureGrains
{
    public class MsgCenterGrain : Grain, IMsgCenter
    {
        private readonly ILogger logger;
               
        private AdventureService.IRedisServiceClient redisDb;
        /// <summary>
        /// In-memory copy of each message loaded at activation or added later, in that order; every
        /// query reads this list, not Redis.
        /// </summary>
        List<MsgItem> allMsgs = new List<MsgItem>();
        public MsgCenterGrain(IGrainActivationContext grainActivationContext, AdventureService.IRedisServiceClient redisDb, ILoggerFactory loggerFactory)
        {
            this.logger = loggerFactory.CreateLogger<MsgCenterGrain>();
            this.redisDb = redisDb;
        }
        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            // The range 0 to -1 reads the whole Redis list, so every stored id is visited.
            var arr = await redisDb.ListRangeStrings(Redis.RedisName.messages, 0L, -1L);
            foreach (var msguuid in arr)
            {
                var bytes = await redisDb.Loadbinary(Redis.RedisName.message_ + msguuid);
                // Ids whose blob is missing or does not parse are skipped, but they stay in the
                // Redis list.
                if (bytes == null) continue;
                var info = Redis.ProtoExtensions.FromBinary<MsgItem>(bytes);
                if (info == null) continue;
                allMsgs.Add(info);
            }
            // Materialised with ToList first because DeleteMsg removes items from allMsgs, and
            // changing a List while enumerating it throws.
            var delMsgs = allMsgs.Where(item => item.delTime < DateTime.Now).ToList();
            foreach(var item in delMsgs)
            {
                DeleteMsg(item.msguuid);
            }
        }
        Task<bool> IMsgCenter.ContainMsg(string msgUuid)
        {
            // Answers from the in-memory cache only, matching on msguuid.
            return Task.FromResult(allMsgs.Contains(item => item.msguuid == msgUuid));
        }
        Task<List<MsgItem>> IMsgCenter.GetRefreshMsgs(DateTime lastRefreshTime)
        {
            // Purging here as well drops a message whose delTime passes while the grain stays
            // active, since the activation purge runs only once.
            var delMsgs = allMsgs.Where(item => item.delTime < DateTime.Now).Select(item => item.msguuid).ToList();
            foreach(var s in delMsgs)
            {
                DeleteMsg(s);
            }
            // The comparison is strictly later: a message stamped exactly at lastRefreshTime is
            // not returned again.
            var lstMsgs = allMsgs.Where(item => item.dateTime > lastRefreshTime).ToList();
            return Task.FromResult(lstMsgs);
        }
        Task<bool> IMsgCenter.AddMsg(MsgItem msg)
        {
            // There is no duplicate check, so adding the same msguuid twice gives two cache
            // entries; one DeleteMsg call removes both because it uses RemoveAll. The result is
            // always true.
            allMsgs.Add(msg);
            this.redisDb.SaveBinary(Redis.RedisName.message_ + msg.msguuid, Redis.ProtoExtensions.ToBinary(msg));
            this.redisDb.ListAdd(Redis.RedisName.messages, msg.msguuid);
            return Task.FromResult(true);
        }
        Task<List<MsgItem>> IMsgCenter.GetMsgToAll()
        {
            return Task.FromResult(this.allMsgs);
        }
        Task IMsgCenter.DeleteMsg(string msguuid)
        {
            DeleteMsg(msguuid);
            return Task.CompletedTask;
        }
        private void DeleteMsg(string msguuid)
        {
            // Clears the cache first, then deletes the blob and the list entry under the same key
            // shapes that OnActivateAsync reads.
            this.allMsgs.RemoveAll(item => item.msguuid == msguuid);
            this.redisDb.KeyDelete(Redis.RedisName.message_ + msguuid);
            this.redisDb.ListRemove(Redis.RedisName.messages, msguuid);
        }

        #region SendNotice
        /// <summary>
        /// Together with the hex colour, these wrap a value as
        /// &lt;color=#rrggbbaa&gt;value&lt;/color&gt;.
        /// </summary>
        public const string color_prefix_1 = "<color=#";
        public const string color_prefix_2 = ">";
        public const string color_suffix = "</color>";
        /// <summary>
        /// RGBA colours that GetNoticeColorContent assigns to placeholder positions.
        /// </summary>
        public static NoticeColor nc_1 = new NoticeColor(247, 150, 70, 255);
        public static NoticeColor nc_2 = new NoticeColor(149, 55, 53, 255);
        public static NoticeColor nc_3 = new NoticeColor(255, 0, 0 , 255);
        public static NoticeColor nc_4 = new NoticeColor(49, 132, 155 , 255);
        Task IMsgCenter.SendNotice(ENoticeType noticeType, string x, string y, string z, string n)
        {
            // The notice type's numeric value is the config key; an unknown type sends nothing.
            var tbConfig = StaticData.StaticDataMgr.GetInstance().noticeData.GetConfig((uint)noticeType);
            if (tbConfig == null) return Task.CompletedTask;
            var str = tbConfig.f_content;
            // Positions 0 to 3 pick the colours for placeholders {0} to {3}. A null or empty
            // argument becomes an empty string, so its placeholder disappears from the text.
            x = GetNoticeColorContent(noticeType, x, 0);
            y = GetNoticeColorContent(noticeType, y, 1);
            z = GetNoticeColorContent(noticeType, z, 2);
            n = GetNoticeColorContent(noticeType, n, 3);
            // This is plain text replacement, so an argument whose placeholder is absent from
            // f_content is simply not shown.
            str = str.Replace("{0}", x).Replace("{1}", y).Replace("{2}", z).Replace("{3}", n);           
          
            var ntf = new PublicNoticeNtf();
            ntf.notice = str;
            this.GrainFactory.GetGrain<IOnlinePlayersGrain>(0).SendMsgToAllOnlinePlayers(ntf);

            return Task.CompletedTask;
        }
        /// <summary>
        /// Maps each notice type and position to one of the four colours. Positions without a
        /// branch, such as 2 and 3 for ENT_UnderDogKill or 3 for ENT_TeamKill, fall through and
        /// return the text untagged, as does every other notice type. For example, ENT_RevengeKill
        /// colours position 1 with nc_4, while most types use nc_2 there.
        /// </summary>
        public string GetNoticeColorContent(ENoticeType noticeType,string str, int pos)
        {
            if (string.IsNullOrEmpty(str))
                return string.Empty;
            
            if (noticeType == ENoticeType.ENT_RankContinueKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str, nc_2); 
                if (pos == 2) return GetColorString(str, nc_3);
                if (pos == 3) return GetColorString(str, nc_3);
            }
            else if (noticeType == ENoticeType.ENT_RankBreakRecordKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str, nc_2);
                if (pos == 2) return GetColorString(str, nc_3);
                if (pos == 3) return GetColorString(str, nc_3);
            }
            else if (noticeType == ENoticeType.ENT_RevengeKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str, nc_4);
                if (pos == 2) return GetColorString(str, nc_3);
                if (pos == 3) return GetColorString(str, nc_3);
            }
            else if (noticeType == ENoticeType.ENT_UnderDogKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str, nc_3);
            }
            else if (noticeType == ENoticeType.ENT_TeamKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str,  nc_1);
                if (pos == 2) return GetColorString(str,  nc_3);
            }
            else if (noticeType == ENoticeType.ENT_FastKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str, nc_2);
                if (pos == 2) return GetColorString(str,  nc_4);
                if (pos == 3) return GetColorString(str,  nc_3);
            }
            else if (noticeType == ENoticeType.ENT_RaceKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str,  nc_2);
                if (pos == 2) return GetColorString(str, nc_3);
                if (pos == 3) return GetColorString(str, nc_3);
            }
            else if (noticeType == ENoticeType.ENT_ScoreKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str, nc_2);
                if (pos == 2) return GetColorString(str, nc_3);
                if (pos == 3) return GetColorString(str, nc_3);
            }
            else if (noticeType == ENoticeType.ENT_ContinueKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str, nc_2);
                if (pos == 2) return GetColorString(str, nc_3);                
            }
            else if (noticeType == ENoticeType.ENT_HunterKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str, nc_2);
                if (pos == 2) return GetColorString(str, nc_4);
                if (pos == 3) return GetColorString(str, nc_3);
            }
            else if (noticeType == ENoticeType.ENT_TeamContinueKill)
            {
                if (pos == 0) return GetColorString(str, nc_1);
                if (pos == 1) return GetColorString(str, nc_2);
                if (pos == 2) return GetColorString(str, nc_3);
            }

            return str;
        }
        public string GetColorString(string str, NoticeColor color)
        {
           
            // Example: nc_1 (247,150,70,255) with "abc" gives <color=#f79646ff>abc</color>. "x2"
            // writes each channel from 0 to 255 as two lowercase hex digits, so 0 becomes "00".
            StringBuilder sb = new StringBuilder();
            string r = color.r.ToString("x2");
            string g = color.g.ToString("x2");
            string b = color.b.ToString("x2");
            string a = color.a.ToString("x2");            
            sb.Append(color_prefix_1);
            sb.Append(r);
            sb.Append(g);
            sb.Append(b);
            sb.Append(a);
            sb.Append(color_prefix_2);
            sb.Append(str);
            sb.Append(color_suffix);
            return sb.ToString();
        }
        #endregion
    }
}
