/*
 * An Orleans grain that holds one guild's data: members and their roles, five kinds of chat
 * records, entry applications and activity points. On activation it loads its state as binary from
 * Redis. Every incoming call then passes through Invoke, which runs the interface method and
 * afterwards calls SaveDb, so most interface methods only change State in memory. SaveDb writes to
 * Redis only when the serialized bytes' MD5 differs from the last one loaded or written. Read
 * paths such as GetBasicInfo and GetChatRecords compare each member's joinTime and lastReadTime
 * with chat items' dateTime to work out unread counts and mention flags, and fetch nicknames from
 * player attribute grains.
 */
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using Orleans;
using Orleans.Runtime;
using Orleans.CodeGeneration;
using System;
using System.Threading.Tasks;
using Utility;
using System.Reflection;
using System.Linq;
using Orleans.Concurrency;
using Orleans.Providers;
using System.Collections.Generic;
using Protocols;
using Microsoft.Extensions.Logging;
using GameLib;
using AdventureGrainInterfaces;
using Protocols.Guild;
using Redis;

namespace AdventureGrains
{
    /// <summary>
    /// The grain is also its own incoming call filter, so Invoke wraps every call made to this
    /// activation, including reads.
    /// </summary>
    public class GuildGrain : Grain, IGuildGrain, IIncomingGrainCallFilter
    {
        /// <summary>
        /// Redis client used to load the guild on activation, save it after calls and delete it in
        /// Close.
        /// </summary>
        readonly IRedisServiceClient redisDb;
        /// <summary>
        /// All persisted guild data. Close replaces it with a fresh instance, which also resets
        /// guildUuid to 0.
        /// </summary>
        public GuildGrainState State;
        private ILogger logger;

        /// <summary>
        /// State starts empty here; OnActivateAsync fills it when Redis holds data for this guild.
        /// </summary>
        public GuildGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<GuildGrain>();
            State = new GuildGrainState();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            string guild = this.GetPrimaryKeyString();
            // The load key is guild_ plus the grain's string key. SaveDb builds its key from
            // State.guildUuid instead, so both keys are the same only when the grain key is that
            // uuid's decimal text.
            string dbkey = Redis.RedisName.guild_ + guild;

            var data = await redisDb.Loadbinary(dbkey);
            // No stored data means a new guild: State keeps its defaults with guildUuid 0, and
            // SaveDb writes nothing until FirstInit sets a uuid.
            if (data == null)
                return;
            State.SerializeFromBinary(data);
            // Recording the loaded bytes' hash means that a call leaving the serialized state
            // byte-for-byte unchanged does not trigger a write.
            lastMd5 = data.ToMD5String();
        }
        /// <summary>
        /// MD5 of the bytes most recently loaded or written; SaveDb compares each new serialization
        /// against it.
        /// </summary>
        public string lastMd5 = "";
        private void SaveDb()
        {
            // A uuid of 0 marks a guild that was never initialised or has been closed, so nothing
            // is written for it.
            if (State.guildUuid == 0) return;
            string dbkey = Redis.RedisName.guild_ + State.guildUuid.ToString();
            byte[] buf;
            State.SerializeToBinary(out buf);
            var md5 = buf.ToMD5String();
            // Calls that change nothing, such as GetGuildName, serialize to the same bytes and
            // stop here. GetChatRecords does change state because it updates lastReadTime, so it
            // is saved.
            if (md5 == lastMd5) return;
            lastMd5 = md5;
            // The save is not awaited, so its result is not observed here. lastMd5 is updated
            // before the write is issued.
            redisDb.SaveBinary(dbkey, buf);
        }

        public async Task Invoke(IIncomingGrainCallContext context)
        {
            // The interface method runs first. If it throws, the exception leaves Invoke before
            // SaveDb, so that call's changes are not saved by the filter.
            await context.Invoke();
            // 後置任務，統一存檔
            SaveDb();
        }
        //接口处理
        Task IGuildGrain.FirstInit(ulong guildUuid, string guildName, EGuildType guildType)
        {
            State.guildUuid = guildUuid;
            State.guildName = guildName;
            State.createTime = DateTime.Now;
            // Default notice for a new guild; ModifyPublicNotice replaces it with any string,
            // unchecked.
            State.publicNotice = "您已经加入了一个公社，公社内可以聊天、游戏、比赛，邀请更多朋友加入吧！";
            State.guildType = guildType;
            return Task.CompletedTask;
        }

        Task IGuildGrain.ModifyPublicNotice(string notice)
        {
            State.publicNotice = notice;
            return Task.CompletedTask;
        }

        async Task<stGuildItem> IGuildGrain.GetBasicInfo(ulong playerId)
        {
            return await GetBasicInfo(playerId);
        }

        Task<string> IGuildGrain.GetGuildName()
        {
            return Task.FromResult(State.guildName);
        }

        Task<DateTime> IGuildGrain.GetGuildCreateTime()
        {
            return Task.FromResult(State.createTime);
        }

        /// <summary>
        /// Builds the summary from State, plus up to two awaited nickname lookups on player
        /// attribute grains: one for the caller when they are a member, one for the chief.
        /// </summary>
        private async Task<stGuildItem> GetBasicInfo(ulong playerId)
        {
            stGuildItem item = new stGuildItem();

            item.guildUuid = State.guildUuid;
            item.guildName = State.guildName;
            item.memberCount = State.lstMembers.Count;
            // Fixed cap, the same 500 that IsFull checks.
            item.memberMaxCount = 500;
            item.createTime = State.createTime;
            // Whole days since creation plus one. For example, created 30 hours ago gives
            // TotalDays 1.25, truncated to 1, so 2; created earlier today gives 1.
            item.existDays = (int)(DateTime.Now - State.createTime).TotalDays + 1;

            // Both helpers return 0 or false when playerId is not a member.
            item.unReadMsgCount = UnReadMsgCount(playerId);
            item.unReadMsgHasRedPacket = UnReadMsgHasRedPacket(playerId);
            item.hasApply = State.applyItemLst.Count != 0;
            item.managerIds = ManagerIds();
            item.enterType = State.enterType;
            item.enterQuestion = State.enterQuestion;
            item.guildType = State.guildType;

            // The mention flags and lastReadTime are filled only for members; a non-member gets
            // the struct defaults.
            GuildMemberItem member = State.lstMembers.Find(x => x.playerId == playerId);
            if (member != null)
            {
                string nickName = await GrainFactory.GetGrain<IPlayerAttributeGrain>(playerId.ToString()).GetNickName();
                item.unReadMsgHasAt = UnReadAtMsg(playerId, member.lastReadTime, nickName);
                item.unReadMsgHasAtAll = UnReadAtAllMsg(playerId, member.lastReadTime);
                item.lastReadTime = member.lastReadTime;
            }

            // Uses the first chief in member order. If there is no chief, chiefNickName and
            // chiefId stay at their defaults.
            GuildMemberItem member_chief = State.lstMembers.Find(x => x.memberType == EGuildMemberType.GUILD_CHIEF);
            if (member_chief != null)
            {
                IPlayerAttributeGrain chief = this.GrainFactory.GetGrain<IPlayerAttributeGrain>(member_chief.playerId.ToString());
                item.chiefNickName = await chief.GetNickName();
                item.chiefId = member_chief.playerId;
            }
            return item;
        }

        /// <summary>
        /// Returns the first member with this id, or null. AddMember refuses duplicates, so at most
        /// one should exist.
        /// </summary>
        private GuildMemberItem GetMember(ulong playerId)
        {
            return State.lstMembers.Find(x => x.playerId == playerId);
        }

        /// <summary>
        /// Lists managers only; the chief is not included (compare GetAllMasters).
        /// </summary>
        public List<ulong> ManagerIds()
        {
            List<ulong> lstIds = new List<ulong>();
            foreach (GuildMemberItem item in State.lstMembers)
            {
                if (item.memberType == EGuildMemberType.GUILD_MANAGER)
                {
                    lstIds.Add(item.playerId);
                }
            }
            return lstIds;
        }

        /// <summary>
        /// Adds the notice and the red packet limits from the static guild config to the same basic
        /// info that GetBasicInfo builds.
        /// </summary>
        async Task<stGuildDetailItem> IGuildGrain.GetDetailInfo(ulong playerId)
        {
            stGuildDetailItem item = new stGuildDetailItem();

            item.basicInfo = await GetBasicInfo(playerId);
            item.publicNotice = State.publicNotice;

            var guidConfig = StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig;
            item.config.redPacketMaxCount = guidConfig.RedPacketMaxCount;
            item.config.redPacketMaxGold = guidConfig.RedPacketMaxGold;
            item.config.redPacketMinGold = guidConfig.RedPacketMinGold;

            return item;
        }

        Task IGuildGrain.AddMember(ulong playerId, EGuildMemberType memberType)
        {
            AddMember(playerId, memberType);
            return Task.CompletedTask;
        }

        /// <summary>
        /// 必须后续进行数据库存储
        /// </summary>
        /// <param name="playerId"></param>
        /// <param name="memberType"></param>
        public void AddMember(ulong playerId, EGuildMemberType memberType)
        {
            // Adding an existing member does nothing: the role is not changed and no welcome
            // message is posted.
            var member = GetMember(playerId);
            if (member != null)
                return;

            GuildMemberItem item = new GuildMemberItem();
            item.playerId = playerId;
            item.memberType = memberType;
            item.joinTime = DateTime.Now;
            State.lstMembers.Add(item);

            // Every new member except the chief gets a welcome chat message.
            if (memberType != EGuildMemberType.GUILD_CHIEF)
            {
                // FirstEnterGuild is async void and is not awaited, so AddMember returns before
                // its nickname lookups finish. That is why it calls SaveDb itself once the message
                // is added, since the filter's save may already have run.
                FirstEnterGuild(playerId);
            }
        }

        /// <summary>
        /// Posts the configured welcome text as a chat message from the new member, with their
        /// nickname substituted and their head image attached.
        /// </summary>
        private async void FirstEnterGuild(ulong accountId)
        {
            try
            {
                var wordCfg = StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig;
                string content = wordCfg.FirstEnterGuildWord;

                var player = GrainFactory.GetGrain<IPlayerGrain>(accountId.ToString());
                if (player == null) return;
                IPlayerAttributeGrain playerAttribute = GrainFactory.GetGrain<IPlayerAttributeGrain>(accountId.ToString());
                IPlayerAccountGrain playerAccount = GrainFactory.GetGrain<IPlayerAccountGrain>(accountId.ToString());

                string nickName = await playerAttribute.GetNickName();
                string headImgUrl = await playerAccount.GetWeixinHeadImgUrl();
                // Only the literal {0} placeholder is replaced. For example, a template "{0}
                // joined" with nickname Ann becomes "Ann joined".
                content = content.Replace("{0}", nickName);

                Talk(accountId, content, nickName, headImgUrl);
                SaveDb();
            }
            catch (Exception e)
            {
                // Errors are logged here because an async void method has no caller that could
                // observe them.
                logger.LogError(e, "FirstEnterGuild error, accountId {0}", accountId);
            }
        }

        /// <summary>
        /// Counts managers only; the chief is excluded.
        /// </summary>
        Task<int> IGuildGrain.ManagerCount()
        {
            int count = 0;
            foreach (GuildMemberItem item in State.lstMembers)
            {
                if (item.memberType == EGuildMemberType.GUILD_MANAGER)
                {
                    count++;
                }
            }
            return Task.FromResult(count);
        }

        /// <summary>
        /// Returns false without changing anything for a non-member, for removing a plain member's
        /// manager role, or for appointing someone who is already a manager.
        /// </summary>
        Task<bool> IGuildGrain.AppointManager(ulong playerId, bool bAppoint)
        {
            GuildMemberItem member = GetMember(playerId);
            if (member == null)
            {
                return Task.FromResult(false);
            }

            if (member.memberType == EGuildMemberType.GUILD_MENBER && !bAppoint)
            {
                return Task.FromResult(false);
            }

            if (member.memberType == EGuildMemberType.GUILD_MANAGER && bAppoint)
            {
                return Task.FromResult(false);
            }

            member.memberType = bAppoint ? EGuildMemberType.GUILD_MANAGER : EGuildMemberType.GUILD_MENBER;
            return Task.FromResult(true);
        }

        Task<bool> IGuildGrain.IsFull()
        {
            // True at 500 or more members, the same cap GetBasicInfo reports.
            return Task.FromResult(State.lstMembers.Count >= 500);
        }

        /// <summary>
        /// Copies only id, active points and role for each member, in member-list order.
        /// </summary>
        Task<List<stGuildMember>> IGuildGrain.GetGuildMembers()
        {
            List<stGuildMember> lstMembers = new List<stGuildMember>();
            foreach (GuildMemberItem item in State.lstMembers)
            {
                stGuildMember member = new stGuildMember();
                member.playerId = item.playerId;
                member.activePoint = item.activePoint;
                member.memberType = item.memberType;
                lstMembers.Add(member);
            }
            return Task.FromResult(lstMembers);
        }

        /// <summary>
        /// The chief and all managers, in member-list order.
        /// </summary>
        Task<List<ulong>> IGuildGrain.GetAllMasters()
        {
            List<ulong> lstPlayerIds = State.lstMembers
                .Where(item => item.memberType == EGuildMemberType.GUILD_CHIEF || item.memberType == EGuildMemberType.GUILD_MANAGER)
                .Select(item => item.playerId).ToList();
            return Task.FromResult(lstPlayerIds);
        }
        Task<bool> IGuildGrain.IsChief(ulong playerId)
        {
            GuildMemberItem member = GetMember(playerId);
            if (member == null)
            {
                return Task.FromResult(false);
            }
            return Task.FromResult(member.memberType == EGuildMemberType.GUILD_CHIEF);
        }

        /// <summary>
        /// Returns 0 when no member holds the chief role.
        /// </summary>
        Task<ulong> IGuildGrain.GetChiefId()
        {
            ulong chiefId = 0;

            GuildMemberItem member = State.lstMembers.Find(x => x.memberType == EGuildMemberType.GUILD_CHIEF);
            if (member != null)
            {
                chiefId = member.playerId;
            }
            return Task.FromResult(chiefId);
        }

        /// <summary>
        /// Returns an empty string when there is no chief; otherwise awaits the chief's nickname.
        /// </summary>
        async Task<string> IGuildGrain.GetChiefName()
        {
            string chiefName = string.Empty;

            GuildMemberItem member = State.lstMembers.Find(x => x.memberType == EGuildMemberType.GUILD_CHIEF);
            if (member != null)
            {
                IPlayerAttributeGrain chief = this.GrainFactory.GetGrain<IPlayerAttributeGrain>(member.playerId.ToString());
                chiefName = await chief.GetNickName();
            }
            return chiefName;
        }

        Task<List<ulong>> IGuildGrain.GetMembers()
        {
            return Task.FromResult(State.lstMembers.Select(item => item.playerId).ToList());
        }

        /// <summary>
        /// Removes every entry with this id. It is silent when the player is absent and does not
        /// check role, so it can also remove the chief.
        /// </summary>
        Task IGuildGrain.RemoveMember(ulong playerId)
        {
            State.lstMembers.RemoveAll(item => item.playerId == playerId);
            return Task.CompletedTask;
        }

        Task<bool> IGuildGrain.ContainsMember(ulong playerId)
        {
            return Task.FromResult(State.lstMembers.Contains(item => item.playerId == playerId));
        }

        /// <summary>
        /// Only the current chief can hand over, and only to a manager. The old chief becomes a
        /// plain member; any failed check returns false with nothing changed.
        /// </summary>
        Task<bool> IGuildGrain.TransferChief(ulong chiefId, ulong memberId)
        {
            GuildMemberItem chief = GetMember(chiefId);
            GuildMemberItem member = GetMember(memberId);
            if (chief == null || member == null)
            {
                return Task.FromResult(false);
            }

            if (chief.memberType != EGuildMemberType.GUILD_CHIEF)
            {
                return Task.FromResult(false);
            }

            if (member.memberType != EGuildMemberType.GUILD_MANAGER)
            {
                return Task.FromResult(false);
            }

            chief.memberType = EGuildMemberType.GUILD_MENBER;
            member.memberType = EGuildMemberType.GUILD_CHIEF;
            return Task.FromResult(true);
        }

        /// <summary>
        /// True only for managers; the chief gets false.
        /// </summary>
        Task<bool> IGuildGrain.bManager(ulong playerId)
        {
            GuildMemberItem member = GetMember(playerId);
            if (member == null)
            {
                return Task.FromResult(false);
            }

            return Task.FromResult(member.memberType == EGuildMemberType.GUILD_MANAGER);
        }

        Task IGuildGrain.Talk(ulong accountId, string content, string nickName, string headImgUrl)
        {
            Talk(accountId, content, nickName, headImgUrl);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every chat item gets a fresh GUID string as its id and a local-clock timestamp. The
        /// unread and mention logic later compares those timestamps with member times.
        /// </summary>
        private void Talk(ulong accountId, string content, string nickName, string headImgUrl)
        {
            GuildChatTalkItem item = new GuildChatTalkItem();
            item.chatUuid = Guid.NewGuid().ToString();
            item.dateTime = DateTime.Now;
            item.chatPlayerId = accountId;
            item.content = content;
            item.chatNickName = nickName;
            item.headImgUrl = headImgUrl;
            State.chatInfo.AddTalkItem(item);
        }

        /// <summary>
        /// Same pattern as Talk, storing an expression id instead of text.
        /// </summary>
        Task IGuildGrain.SendExpression(ulong accountId, uint expressionId, string nickName, string headImgUrl)
        {
            GuildChatExpressionItem item = new GuildChatExpressionItem();
            item.chatUuid = Guid.NewGuid().ToString();
            item.dateTime = DateTime.Now;
            item.chatPlayerId = accountId;
            item.expressionId = expressionId;
            item.chatNickName = nickName;
            item.headImgUrl = headImgUrl;
            State.chatInfo.AddExpressionItem(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same pattern as Talk, storing a strategy type.
        /// </summary>
        Task IGuildGrain.SendStrategy(ulong accountId, EGuildChatStrategyType type, string nickName, string headImgUrl)
        {
            GuildChatStrategyItem item = new GuildChatStrategyItem();
            item.chatUuid = Guid.NewGuid().ToString();
            item.dateTime = DateTime.Now;
            item.chatPlayerId = accountId;
            item.strategyType = type;
            item.chatNickName = nickName;
            item.headImgUrl = headImgUrl;
            State.chatInfo.AddStrategyItem(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records a red packet send in chat. The packet itself is identified only by the
        /// redPacketUuid passed in.
        /// </summary>
        Task IGuildGrain.SendRedPacket(ulong accountId, string nickName, string headImgUrl, string redPacketUuid, string redPacketContent, ERedPacketType type)
        {
            GuildRedPacketSendRecordItem item = new GuildRedPacketSendRecordItem();
            item.chatUuid = Guid.NewGuid().ToString();
            item.dateTime = DateTime.Now;
            item.senderPlayerId = accountId;
            item.senderNickName = nickName;
            item.senderHeadImgUrl = headImgUrl;
            item.redPacketUuid = redPacketUuid;
            item.redPacketContent = redPacketContent;
            item.type = type;
            State.chatInfo.AddRedPacketSendRecordItem(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records that someone received a red packet. bOver is stored as given, without being
        /// interpreted here.
        /// </summary>
        Task IGuildGrain.ReceiveRedPacket(ulong senderPlayerId, string senderNickName, ulong receiverPlayerId, string receiverNickName, bool bOver, ERedPacketType type)
        {
            GuildRedPacketReceiveRecordItem item = new GuildRedPacketReceiveRecordItem();
            item.chatUuid = Guid.NewGuid().ToString();
            item.dateTime = DateTime.Now;
            item.senderPlayerId = senderPlayerId;
            item.receiverPlayerId = receiverPlayerId;
            item.senderNickName = senderNickName;
            item.receiverNickName = receiverNickName;
            item.type = type;
            item.bOver = bOver;
            State.chatInfo.AddRedPacketReceiveRecordItem(item);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Works on ToList copies of the five lists, so the filtering below never removes stored
        /// records.
        /// </summary>
        async Task<GuildChatInfo> IGuildGrain.GetChatRecords(ulong playerId, bool bAll, DateTime timeStart)
        {
            GuildChatInfo chatInfo = new GuildChatInfo();
            chatInfo.lstTalks = this.State.chatInfo.lstTalks.ToList();
            chatInfo.lstRedPacketSendItems = this.State.chatInfo.lstRedPacketSendItems.ToList();
            chatInfo.lstRedPacketReceiveItems = this.State.chatInfo.lstRedPacketReceiveItems.ToList();
            chatInfo.lstExpressions = this.State.chatInfo.lstExpressions.ToList();
            chatInfo.lstStrategys = this.State.chatInfo.lstStrategys.ToList();

            GuildMemberItem member = GetMember(playerId);
            // A non-member gets five empty lists, and no member's lastReadTime is updated.
            if (member == null)
            {
                chatInfo.lstTalks.Clear();
                chatInfo.lstRedPacketSendItems.Clear();
                chatInfo.lstRedPacketReceiveItems.Clear();
                chatInfo.lstExpressions.Clear();
                chatInfo.lstStrategys.Clear();
                return chatInfo;
            }
            // Drops history from before the member joined. An item stamped exactly at joinTime is
            // kept here, but UnReadMsgCount, which uses a strict greater-than, does not count it.
            chatInfo.lstTalks.RemoveAll(item => item.dateTime < member.joinTime);
            chatInfo.lstRedPacketSendItems.RemoveAll(item => item.dateTime < member.joinTime);
            chatInfo.lstRedPacketReceiveItems.RemoveAll(item => item.dateTime < member.joinTime);
            chatInfo.lstExpressions.RemoveAll(item => item.dateTime < member.joinTime);
            chatInfo.lstStrategys.RemoveAll(item => item.dateTime < member.joinTime);

            // This is the read time from before this call; it is overwritten further down.
            chatInfo.lastReadTime = member.lastReadTime;

            if (bAll == false)
            {
                // Incremental fetch keeps only items strictly after timeStart. For example, with
                // timeStart 10:00:00, an item stamped exactly 10:00:00 is dropped.
                chatInfo.lstTalks.RemoveAll(item => item.dateTime <= timeStart);
                chatInfo.lstRedPacketSendItems.RemoveAll(item => item.dateTime <= timeStart);
                chatInfo.lstRedPacketReceiveItems.RemoveAll(item => item.dateTime <= timeStart);
                chatInfo.lstExpressions.RemoveAll(item => item.dateTime <= timeStart);
                chatInfo.lstStrategys.RemoveAll(item => item.dateTime <= timeStart);
            }
            else
            {
                // The full fetch also reports mention flags, measured against the old lastReadTime
                // before it is advanced.
                IPlayerAttributeGrain player = GrainFactory.GetGrain<IPlayerAttributeGrain>(playerId.ToString());
                string nickName = await player.GetNickName();
                chatInfo.unReadMsgHasAt = UnReadAtMsg(playerId, member.lastReadTime, nickName);
                chatInfo.unReadMsgHasAtAll = UnReadAtAllMsg(playerId, member.lastReadTime);
            }

            // Marks everything as read for this member. Because State changes, the filter's SaveDb
            // will write.
            member.lastReadTime = DateTime.Now;

            return chatInfo;
        }

        Task<int> IGuildGrain.UnReadMsgCount(ulong playerId)
        {
            int cnt = UnReadMsgCount(playerId);
            return Task.FromResult(cnt);
        }
        /// <summary>
        /// Sums, across all five lists, the items newer than both lastReadTime and joinTime. For
        /// example, 3 talks and 1 red packet send after the last read give 4.
        /// </summary>
        private int UnReadMsgCount(ulong playerId)
        {
            GuildMemberItem member = GetMember(playerId);
            if (member == null)
            {
                return 0;
            }

            int cnt1 = State.chatInfo.lstTalks.Where(item => item.dateTime > member.lastReadTime && item.dateTime > member.joinTime).Count();
            int cnt2 = State.chatInfo.lstRedPacketSendItems.Where(item => item.dateTime > member.lastReadTime && item.dateTime > member.joinTime).Count();
            int cnt3 = State.chatInfo.lstRedPacketReceiveItems.Where(item => item.dateTime > member.lastReadTime && item.dateTime > member.joinTime).Count();
            int cnt4 = State.chatInfo.lstExpressions.Where(item => item.dateTime > member.lastReadTime && item.dateTime > member.joinTime).Count();
            int cnt5 = State.chatInfo.lstStrategys.Where(item => item.dateTime > member.lastReadTime && item.dateTime > member.joinTime).Count();

            int cnt = cnt1 + cnt2 + cnt3 + cnt4 + cnt5;
            return cnt;
        }

        /// <summary>
        /// Looks only at red packet send records; receive records do not set this flag.
        /// </summary>
        private bool UnReadMsgHasRedPacket(ulong playerId)
        {
            GuildMemberItem member = GetMember(playerId);
            if (member == null)
            {
                return false;
            }

            int cnt2 = State.chatInfo.lstRedPacketSendItems.Where(item => item.dateTime > member.lastReadTime && item.dateTime > member.joinTime).Count();
            return cnt2 > 0;
        }

        /// <summary>
        /// Counts talks after lastReadTime that were not sent by this player and that mention the
        /// nickname. Unlike UnReadMsgCount, it has no joinTime filter.
        /// </summary>
        private bool UnReadAtMsg(ulong playerId, DateTime lastReadTime, string nickName)
        {
            int cnt1 = State.chatInfo.lstTalks.Where(item => item.dateTime > lastReadTime && item.chatPlayerId != playerId && CheckAtMsg(item, nickName)).Count();
            return cnt1 > 0;
        }

        private bool CheckAtMsg(GuildChatTalkItem item, string nickName)
        {
            // Splitting on '@' makes every segment after the first one begin right after an '@'.
            // For example, "hi @Ann @Bob" gives "hi ", "Ann " and "Bob", so the nickname Ann
            // matches.
            string[] arr = item.content.Split('@');
            if (arr.Length > 1)
            {
                for (int i = 1; i < arr.Length; ++i)
                {
                    // This is a prefix test, so a nickname that is the start of a longer mentioned
                    // name also matches.
                    if (arr[i].StartsWith(nickName)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Requires membership, then looks for all-member mentions from others posted after
        /// lastReadTime.
        /// </summary>
        private bool UnReadAtAllMsg(ulong playerId, DateTime lastReadTime)
        {
            GuildMemberItem member = GetMember(playerId);
            if (member == null)
            {
                return false;
            }

            int cnt = State.chatInfo.lstTalks.Where(item => item.dateTime > lastReadTime && item.chatPlayerId != playerId && CheckAtAllMsg(item)).Count();
            return cnt > 0;
        }
        private bool CheckAtAllMsg(GuildChatTalkItem item)
        {
            // Uses the sender's current role, so a sender who has since been demoted or removed no
            // longer counts. Only the chief and managers can mention everyone.
            GuildMemberItem member = GetMember(item.chatPlayerId);
            if (member == null)
            {
                return false;
            }

            if (member.memberType == EGuildMemberType.GUILD_CHIEF || member.memberType == EGuildMemberType.GUILD_MANAGER)
            {
                // The fixed marker string must appear somewhere in the content; its position does
                // not matter.
                if (item.content.Contains("@全体成员")) return true;
            }
            return false;
        }

        async Task IGuildGrain.Close()
        {
            // Deletes the stored record, then resets State. guildUuid is now 0, so the filter's
            // SaveDb after this call does not write the key back.
            string dbkey = Redis.RedisName.guild_ + State.guildUuid.ToString();
            await redisDb.KeyDelete(dbkey);
            State = new GuildGrainState();
        }

        /// <summary>
        /// Each listed member gains signCost / 10; for example, 25 gives 2.5. Unknown ids are
        /// skipped, and an id listed twice gains twice.
        /// </summary>
        Task IGuildGrain.AddActivePoint(List<ulong> lstPlayerIds, double signCost)
        {
            foreach(ulong playerId in lstPlayerIds)
            {
                GuildMemberItem member = GetMember(playerId);
                if (member != null)
                {
                    member.activePoint += signCost / 10;
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Overwrites all three fields with no checks, including the name.
        /// </summary>
        Task IGuildGrain.ChangeGuildInfo(string guildName, EnterConditionType enterType, string enterQuestion)
        {
            State.guildName = guildName;
            State.enterType = enterType;
            State.enterQuestion = enterQuestion;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The chief has power over any member, itself included. A manager has power only over
        /// plain members; every other pairing, or a non-member on either side, gives false.
        /// </summary>
        Task<bool> IGuildGrain.PowEnough(ulong playerId, ulong targetId)
        {
            GuildMemberItem member_player = GetMember(playerId);
            GuildMemberItem memver_target = GetMember(targetId);

            if (member_player == null || memver_target == null)
            {
                return Task.FromResult(false);
            }

            if (member_player.memberType == EGuildMemberType.GUILD_CHIEF)
            {
                return Task.FromResult(true);
            }

            if (member_player.memberType == EGuildMemberType.GUILD_MANAGER && memver_target.memberType == EGuildMemberType.GUILD_MENBER)
            {
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        Task IGuildGrain.ApplyEnter(ulong roleid, string headImgUrl, string nickName, string answer)
        {
            GuildEnterApplyItem item = new GuildEnterApplyItem();
            item.roleid = roleid;
            item.headImgUrl = headImgUrl;
            item.nickName = nickName;
            item.answer = answer;
            // Storing, and any handling of repeat applications, is left to State.AddApplyItem.
            State.AddApplyItem(item);

            return Task.CompletedTask;
        }

        Task<List<GuildEnterApplyItem>> IGuildGrain.GetEnterApplyLst()
        {
            // Returns the stored list instance itself, not a copy.
            List<GuildEnterApplyItem> lst = State.applyItemLst;
            return Task.FromResult(lst);
        }

        Task<(EnterConditionType type, string question)> IGuildGrain.GetGuildEnterCondition()
        {
            return Task.FromResult((State.enterType, State.enterQuestion));
        }

        /// <summary>
        /// Returns false when no application from roleid exists. On approval the player joins as a
        /// plain member with a welcome message. Either way, all of that player's applications are
        /// removed.
        /// </summary>
        Task<bool> IGuildGrain.DealEnterApply(ulong roleid, bool bAgree)
        {
            GuildEnterApplyItem item = State.applyItemLst.Find(x => x.roleid == roleid);
            if (item == null)
            {
                return Task.FromResult(false);
            }

            if (bAgree == true)
            {
                AddMember(roleid, EGuildMemberType.GUILD_MENBER);
            }

            State.applyItemLst.RemoveAll(x => x.roleid == roleid);
            return Task.FromResult(true);
        }

        Task<bool> IGuildGrain.IsBigVGuild()
        {
            return Task.FromResult(State.guildType == EGuildType.BigV);
        }

        Task IGuildGrain.TryAddChatActive(ulong roleId)
        {
            GuildMemberItem memberItem = GetMember(roleId);
            // The counter holds points already granted for chat today, not the number of messages.
            int counter = memberItem.counter.GetCounter(ECounterType.ECounterType_ChatActive);
            if (counter < StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.ChatActiveLimit)
            {
                // Grants the configured amount, capped at the remaining room under the limit. For
                // example, ChatActive 5, limit 20 and counter 18 give 2; once the counter reaches
                // 20 nothing more is added.
                int activePoint = Math.Min(StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.ChatActive, StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.ChatActiveLimit - counter);
                memberItem.counter.AddCounterDay(ECounterType.ECounterType_ChatActive, activePoint);
                memberItem.activePoint += activePoint;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same capped grant as TryAddChatActive, using the red packet sending amount, limit and
        /// counter.
        /// </summary>
        Task IGuildGrain.TryAddSendRedPacketActive(ulong roleId)
        {
            GuildMemberItem memberItem = GetMember(roleId);
            int counter = memberItem.counter.GetCounter(ECounterType.ECounterType_SendRedPacketActive);
            if (counter < StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.SendRedPacketActiveLimit)
            {
                int activePoint = Math.Min(StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.SendRedPacketActive, StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.SendRedPacketActiveLimit - counter);
                memberItem.counter.AddCounterDay(ECounterType.ECounterType_SendRedPacketActive, activePoint);
                memberItem.activePoint += activePoint;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Same capped grant, using the red packet receiving amount, limit and counter.
        /// </summary>
        Task IGuildGrain.TryAddReceiveRedPacketActive(ulong roleId)
        {
            GuildMemberItem memberItem = GetMember(roleId);
            int counter = memberItem.counter.GetCounter(ECounterType.ECounterType_ReceiveRedPacketActive);
            if (counter < StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.ReceiveRedPacketActiveLimit)
            {
                int activePoint = Math.Min(StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.ReceiveRedPacketActive, StaticData.StaticDataMgr.GetInstance().xmlData.guildConfig.ReceiveRedPacketActiveLimit - counter);
                memberItem.counter.AddCounterDay(ECounterType.ECounterType_ReceiveRedPacketActive, activePoint);
                memberItem.activePoint += activePoint;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// The guild's activity is the plain sum of every member's activePoint; an empty guild
        /// gives 0.
        /// </summary>
        Task<double> IGuildGrain.GetGuildActive()
        {
            double activePoint = 0;
            foreach (GuildMemberItem item in State.lstMembers)
            {
                activePoint += item.activePoint;
            }
            return Task.FromResult(activePoint);
        }
    }
}
