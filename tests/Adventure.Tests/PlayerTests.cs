/*
 * Integration tests for the per-player grains: creating and finding accounts through the player
 * center, online and offline sessions with broadcast messages, attributes and account details,
 * currency and items, VIP months, center mail, and counters. Every facet of one player
 * (attributes, account, VIP, mail, counters) is a separate grain interface addressed by the same
 * string key, which As<T> reuses. Effects that other grains see later (registration counts, the
 * online list, stream messages, change records) are waited for with Eventually rather than read at
 * once. DeactivateAll is used where a value must come back from storage rather than from memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using GameLib;
using Orleans;
using Orleans.Streams;
using Protocols;
using Protocols.gm;
using Xunit;

namespace Adventure.Tests
{
    public class PlayerTests : ClusterTestBase
    {
        public PlayerTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// Gets another facet grain of the same player by reusing the player grain's string key.
        /// </summary>
        private T As<T>(IPlayerGrain player) where T : Orleans.IGrainWithStringKey =>
            Client.GetGrain<T>(player.GetPrimaryKeyString());

        [Fact]
        public async Task PlayerIsCreatedOnceSavedAndRegistered()
        {
            var center = Client.GetGrain<IPlayerCenter>(0);
            var dataCenter = Client.GetGrain<IDataCenter>(0);
            var registered = await dataCenter.GetTotalRegRolesCount();
            // A unique account key guarantees no player exists for it yet, so the first lookup
            // returns null.
            var key = new AccountKey(EPID.OfficialFrom, ClusterFixture.Unique("acc"));
            Assert.Null(await center.FindPlayer(key));

            var player = await center.FindOrCreatePlayer(key, "tom", "pwd");
            // The player grain reports itself null until its creation has finished, so the test
            // waits before reading the id.
            await Eventually(async () => !await player.IsNull());
            var id = await player.GetAccountId();
            Assert.InRange(id, 100000UL, 999999UL);
            // Calling again with a different name and password returns the existing player; the
            // later reads after deactivation confirm "tom" and "pwd" were kept.
            Assert.Equal(id, await (await center.FindOrCreatePlayer(key, "other", "x")).GetAccountId());
            Assert.Equal(id, await (await center.FindPlayer(key)).GetAccountId());
            Assert.True(await center.HasPlayerId(id));
            // The registration total is updated asynchronously, so it is polled until it grows by
            // exactly one.
            await Eventually(async () => await dataCenter.GetTotalRegRolesCount() == registered + 1);

            // Forcing every grain to reload makes the following reads check what was saved, not
            // what was held in memory.
            await DeactivateAll();
            Assert.Equal("tom", await As<IPlayerAttributeGrain>(player).GetNickName());
            Assert.Equal("pwd", await As<IPlayerAccountGrain>(player).GetPassword());
            Assert.False(await player.IsNull());
        }

        [Fact]
        public async Task LoginLogoutAndMessagesToAllOnlinePlayers()
        {
            var player = await NewPlayer();
            var id = await player.GetAccountId();
            var received = new List<ProtoMsg>();
            var stream = Client.GetStreamProvider("NtfMsg").GetStream<ProtoMsg>(await player.GetMsgStreamId(), "PlayerMsg");
            // The callback can run on other threads, so additions to received are locked.
            await stream.SubscribeAsync((msg, token) => { lock (received) received.Add(msg); return Task.CompletedTask; });

            await player.Online("session1", "10.0.0.1");
            // Logging off with a session other than the current one leaves the player online; only
            // "session1" ends it further down.
            await player.CheckOffline("session2");
            Assert.True(await player.IsOnine());
            Assert.Equal("10.0.0.1", await player.clientIp());
            var online = Client.GetGrain<IOnlinePlayersGrain>(0);
            await Eventually(async () => (await online.GetAllOnlinePlayerIds()).Contains(id));

            await online.SendMsgToAllOnlinePlayers(new PublicNoticeNtf { notice = "hello" });
            await Eventually(() => Task.FromResult(received.Any(msg => (msg.protoBody as PublicNoticeNtf)?.notice == "hello")));

            await player.CheckOffline("session1");
            Assert.False(await player.IsOnine());
            await Eventually(async () => !(await online.GetAllOnlinePlayerIds()).Contains(id));
        }

        [Fact]
        public async Task AttributesShowInTheRoleInfo()
        {
            var player = await NewPlayer();
            var nick = ClusterFixture.Unique("n");
            await As<IPlayerAttributeGrain>(player).ChangeNickName(nick);
            // The nickname record maps the fresh unique nickname to just this player.
            Assert.Equal(new[] { await player.GetAccountId() }, await Client.GetGrain<INickNameRecord>(0).GetPlayersByNickName(nick));

            var account = As<IPlayerAccountGrain>(player);
            await account.SetPassword("secret");
            await account.SetAddressInfo("Chengdu", 104.06f, 30.67f);
            await account.SetIdInfo("510100", "Tom Li");
            Assert.Equal("secret", await account.GetPassword());
            // Setting the id information is enough to mark the account as certified.
            Assert.True(await account.GetbCertification());
            Assert.Equal(("510100", "Tom Li"), ((await account.GetIdInfo()).Item2, (await account.GetIdInfo()).Item3));

            var role = await player.GetRoleInfo();
            Assert.Equal((nick, "Chengdu", 104.06f, 30.67f), (role.nickName, role.address, role.longitude, role.latitude));
        }

        [Fact]
        public async Task CurrencyAndItemsAreAddedCheckedAndTaken()
        {
            var player = await NewPlayer();
            var attribute = As<IPlayerAttributeGrain>(player);
            var start = await attribute.GetTusd();
            await attribute.AddTusd(5, ETusdChangeType.InviteAward);
            Assert.Equal(start + 5, await attribute.GetTusd());
            // A take succeeds only when covered: more than the balance and a negative amount are
            // both refused, so only 3 leaves, and start + 5 - 3 gives start + 2.
            Assert.True(await attribute.CheckDelTusd(3, ETusdChangeType.InviteAward));
            Assert.False(await attribute.CheckDelTusd(start + 100, ETusdChangeType.InviteAward));
            Assert.False(await attribute.CheckDelTusd(-1, ETusdChangeType.InviteAward));
            Assert.Equal(start + 2, await attribute.GetTusd());

            var records = await attribute.GetlstTusdChangeRecords();
            // The add and the one successful take are recorded; the refused takes add no record.
            Assert.Equal(2, records.Count);
            var changes = Client.GetGrain<ICurrencyChangeRecord>(0);
            await Eventually(async () => await changes.GetTusdChangeAsync(records[1]) != null);
            var taken = await changes.GetTusdChangeAsync(records[1]);
            Assert.Equal((-3d, start + 2), (taken.changeTusd, taken.AfterTusd));
            // a change recorded after the fact: the balance before it is the balance now less the change
            await attribute.RecordGoldChange(-1, ETusdChangeType.InviteAward);
            var recorded = (await attribute.GetlstTusdChangeRecords())[2];
            await Eventually(async () => await changes.GetTusdChangeAsync(recorded) != null);
            // With the balance at start + 2 and a change of -1, the before value is start + 2 -
            // (-1) = start + 3.
            Assert.Equal(start + 3, (await changes.GetTusdChangeAsync(recorded)).beforeTusd);

            // A new player already holds at least five of item 50001 without being given any.
            Assert.True(await attribute.HasEnoughItem(50001, 5));
            await attribute.AddItem(90001, 2);
            Assert.True(await attribute.RemoveItem(90001, 1));
            // Taking more than held, or an item never held, fails and leaves the count at 1.
            Assert.False(await attribute.RemoveItem(90001, 2));
            Assert.False(await attribute.RemoveItem(90002, 1));
            Assert.Equal(1, (await attribute.GetItems()).Single(item => item.itemId == 90001).count);
        }

        [Fact]
        public async Task VipMonthsLevelAndMonthlyItems()
        {
            var player = await NewPlayer();
            var vip = As<IPlayerVipGrain>(player);
            Assert.False(await vip.IsVip());
            await vip.AddVipMonthAndLevel(1, 3);
            Assert.True(await vip.IsVip());
            var info = await vip.GetVipInfo();
            // One month shows 29 remaining days and the next adds 30 to reach 59; the level and
            // VIP exp figures come straight from the call with level 3.
            Assert.Equal((true, 3u, 29, false, 90), (info.bVip, info.vipLevel, info.remainDateCount, info.bItemRecieved, info.needVipExp));

            await vip.AddVipMonth(1);
            Assert.Equal(59, (await vip.GetVipInfo()).remainDateCount);
            await vip.RecvItem();
            Assert.True((await vip.GetVipInfo()).bItemRecieved);
        }

        [Fact]
        public async Task MessagesFromTheCenterAreReadAndDrawnOnce()
        {
            var player = await NewPlayer();
            var msgs = As<IPlayerMsgGrain>(player);
            var msg = new MsgItem { msguuid = ClusterFixture.Unique("m"), name = "gift", content = "for you", dateTime = DateTime.Now, delTime = DateTime.Now.AddDays(1) };
            msg.mailAttach.lstAttachItems.Add(new stItemInfo { itemId = 50001, count = 1 });
            var center = Client.GetGrain<IMsgCenter>(0);
            await center.AddMsg(msg);
            Assert.True(await center.ContainMsg(msg.msguuid));

            // Only center messages newer than this player's last refresh time are pulled and added
            // to its mailbox.
            await msgs.AddRefreshMsgs(await center.GetRefreshMsgs(await msgs.GetLastRefreshTime()));
            var data = Assert.Single(await msgs.GetMsgDatas(), item => item.msgUuid == msg.msguuid);
            Assert.True(data.bHasAttach && !data.bRead);
            Assert.True(await msgs.HasUnReadMsg());
            Assert.True(await msgs.IsHasUndrawAttachMail());

            // Opening the detail is what marks the message read, which the next assertion checks.
            Assert.Equal("for you", (await msgs.GetMsgDetailData(msg.msguuid)).content);
            Assert.Single(await msgs.GetMsgDatas(), item => item.msgUuid == msg.msguuid && item.bRead);
            Assert.False(await msgs.IsAttachAlreadyDraw(msg.msguuid));
            // Drawing the attachment clears the undrawn-attachment flag once this is the player's
            // only attached message.
            await msgs.DrawAttach(msg.msguuid);
            Assert.True(await msgs.IsAttachAlreadyDraw(msg.msguuid));
            Assert.False(await msgs.IsHasUndrawAttachMail());
            // Deletes the message from the shared center so other players made later do not pull
            // it.
            await center.DeleteMsg(msg.msguuid);
        }

        [Fact]
        public async Task CountersAddUpAndSignTimeIsRecorded()
        {
            var player = await NewPlayer();
            var counter = As<IPlayerCounterGrain>(player);
            Assert.True(await counter.AddCounterDay(ECounterType.ECounterType_ChatActive, 2));
            Assert.True(await counter.AddCounterDay(ECounterType.ECounterType_ChatActive, 3));
            // A zero amount is refused and adds nothing, so the daily counter ends at 2 + 3 = 5.
            Assert.False(await counter.AddCounterDay(ECounterType.ECounterType_ChatActive, 0));
            await counter.AddCounterWeek(ECounterType.ECounterType_SendRedPacketActive, 4);
            await counter.AddCounterMonth(ECounterType.ECounterType_ReceiveRedPacketActive, 7);
            Assert.Equal((5, 4, 7), (await counter.GetCounter(ECounterType.ECounterType_ChatActive),
                await counter.GetCounter(ECounterType.ECounterType_SendRedPacketActive),
                await counter.GetCounter(ECounterType.ECounterType_ReceiveRedPacketActive)));

            var attribute = As<IPlayerAttributeGrain>(player);
            await attribute.RecordSignTime();
            // The sign time must fall within the last minute, which shows it was taken from the
            // current clock.
            Assert.InRange(await attribute.GetLastSignTime(), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }
    }
}
