/*
 * Drives the guild grains through the cluster client. Players come from NewPlayer, and Found makes
 * each guild the way a client does, so every test starts with the center entry, the chief and the
 * chief's guild list already in place. Several tests call DeactivateAll between writing and
 * checking, so the checks are answered by grains reloaded from saved state rather than from live
 * memory. The red packet clock test goes further: it reads the center's saved blob straight from
 * Redis into a local protobuf class, backdates one packet, writes the blob back, and only then
 * runs the clock callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using ProtoBuf;
using Protocols.Guild;
using Redis;
using StackExchange.Redis;
using Xunit;

namespace Adventure.Tests
{
    public class GuildTests : ClusterTestBase
    {
        public GuildTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// Pairs the player grain with its account id. Guild calls take that id as a member,
        /// applicant or chief, and its decimal string is the key of the player's IPlayerGuildGrain
        /// and IPlayerAttributeGrain.
        /// </summary>
        private async Task<(IPlayerGrain grain, ulong id)> Player(string nickName)
        {
            var player = await NewPlayer(nickName);
            return (player, await player.GetAccountId());
        }

        /// <summary>A guild founded as a client founds one: a uuid from the center, the chief, the center's record.</summary>
        private async Task<(IGuildGrain guild, ulong uuid, string name)> Found(ulong chiefId)
        {
            // The guild center lives at key 0, so all tests share one center. The guild grain is
            // keyed by the string form of the uuid the center hands out, which is why a test can
            // later reach the same guild by its uuid alone.
            var center = Client.GetGrain<IGuildCenter>(0);
            var uuid = await center.RandomUuid();
            var name = ClusterFixture.Unique("guild");
            var guild = Client.GetGrain<IGuildGrain>(uuid.ToString());
            // FirstInit runs before AddMember, so the chief joins a guild that is already
            // initialised; the first test expects a member count of 1 from this single AddMember.
            await guild.FirstInit(uuid, name, EGuildType.pve);
            await guild.AddMember(chiefId, EGuildMemberType.GUILD_CHIEF);
            // Recording the name with the center and the uuid in the chief's guild list are two
            // separate calls, and the first test reads both back.
            await center.AddGuild(uuid, name);
            await Client.GetGrain<IPlayerGuildGrain>(chiefId.ToString()).AddGuild(uuid);
            return (guild, uuid, name);
        }

        [Fact]
        public async Task FoundedGuildIsRecordedAndReadBackFromRedis()
        {
            var chief = await Player("chief");
            var center = Client.GetGrain<IGuildCenter>(0);
            var (guild, uuid, name) = await Found(chief.id);

            // the center keeps the first name of a uuid
            await center.AddGuild(uuid, "renamed" + name);
            // Drops every active grain so the assertions below come from reloaded state. The
            // second AddGuild under a changed name must still have left the founding name in place
            // after the reload.
            await DeactivateAll();
            Assert.True(await center.Contains(uuid));
            // A name search finds the uuid under the founding name and finds nothing under the
            // name passed to the second AddGuild.
            Assert.Equal(new[] { uuid }, await center.GetAllMatchGuilds(name));
            Assert.Empty(await center.GetAllMatchGuilds("renamed" + name));
            Assert.Contains(uuid, await Client.GetGrain<IPlayerGuildGrain>(chief.id.ToString()).GetGuilds());

            // On the founding day existDays is already 1, and a new guild carries a red packet cap
            // of 200 in its config. The creation time is compared against local DateTime.Now
            // within a one-minute window.
            var detail = await guild.GetDetailInfo(chief.id);
            Assert.Equal(name, detail.basicInfo.guildName);
            Assert.Equal(chief.id, detail.basicInfo.chiefId);
            Assert.Equal("chief", detail.basicInfo.chiefNickName);
            Assert.Equal((1, 1), (detail.basicInfo.memberCount, detail.basicInfo.existDays));
            Assert.Equal(200, detail.config.redPacketMaxGold);
            Assert.InRange(DateTime.Now - await guild.GetGuildCreateTime(), TimeSpan.Zero, TimeSpan.FromMinutes(1));

            // ChangeGuildName does move the center's name index: after it, a search on the new
            // name finds the uuid.
            await center.ChangeGuildName(uuid, "new" + name);
            Assert.Equal(new[] { uuid }, await center.GetAllMatchGuilds("new" + name));
        }

        [Fact]
        public async Task AppliesAreDealtWithAndRanksChangeHands()
        {
            var chief = await Player("chief");
            var a = await Player("a");
            var b = await Player("b");
            var (guild, uuid, _) = await Found(chief.id);

            // a applies twice and b once. The list keeps one entry per applicant, holding a's
            // latest answer, with a ahead of b.
            await guild.ApplyEnter(a.id, "", "a", "first");
            await guild.ApplyEnter(a.id, "", "a", "second");
            await guild.ApplyEnter(b.id, "", "b", "");
            Assert.Equal(new[] { "second", "" }, (await guild.GetEnterApplyLst()).Select(item => item.answer));
            // While applies are pending, the chief's basic info shows hasApply.
            Assert.True((await guild.GetBasicInfo(chief.id)).hasApply);
            // Dealing with a pending apply returns true whether it is accepted or rejected. A
            // second deal for b returns false because the rejected apply is gone, and b never
            // becomes a member.
            Assert.True(await guild.DealEnterApply(a.id, true));
            Assert.True(await guild.DealEnterApply(b.id, false));
            Assert.False(await guild.DealEnterApply(b.id, true));
            // Members come back in join order: the chief first, then a.
            Assert.Equal(new[] { chief.id, a.id }, await guild.GetMembers());
            Assert.False(await guild.ContainsMember(b.id));

            // only a manager can take over, and a manager has power over members only
            Assert.False(await guild.TransferChief(chief.id, a.id));
            // Demoting someone who is not a manager fails, and so does appointing the same manager
            // twice. One appointment therefore leaves exactly one manager.
            Assert.False(await guild.AppointManager(a.id, false));
            Assert.True(await guild.AppointManager(a.id, true));
            Assert.False(await guild.AppointManager(a.id, true));
            Assert.Equal(1, await guild.ManagerCount());
            // PowEnough takes the acting member first and the target second. The manager has no
            // power over the chief, while the chief has power over the manager.
            Assert.False(await guild.PowEnough(a.id, chief.id));
            Assert.True(await guild.PowEnough(chief.id, a.id));
            // Only the current chief can transfer the chief rank. Once a is a manager the chief's
            // transfer succeeds, and the old chief drops to GUILD_MENBER.
            Assert.False(await guild.TransferChief(a.id, chief.id));
            Assert.True(await guild.TransferChief(chief.id, a.id));
            Assert.Equal(a.id, await guild.GetChiefId());
            Assert.Equal("a", await guild.GetChiefName());
            Assert.Equal(EGuildMemberType.GUILD_MENBER, (await guild.GetGuildMembers()).Single(m => m.playerId == chief.id).memberType);

            // Once the old chief is removed, a is the only member and the guild reports that it is
            // not full.
            await guild.RemoveMember(chief.id);
            Assert.Equal(new[] { a.id }, await guild.GetMembers());
            Assert.False(await guild.IsFull());

            // Closing the guild and removing it from the center are two separate calls. After a
            // reload the center no longer knows the uuid and the guild grain reports no name.
            await guild.Close();
            await Client.GetGrain<IGuildCenter>(0).RemoveGuild(uuid);
            await DeactivateAll();
            Assert.False(await Client.GetGrain<IGuildCenter>(0).Contains(uuid));
            Assert.Equal("", await guild.GetGuildName());
        }

        [Fact]
        public async Task ChatIsReadByMembersAndEarnsActivePointsUpToTheLimit()
        {
            var chief = await Player("chief");
            var member = await Player("member");
            var (guild, _, _) = await Found(chief.id);
            // AddMember joins the member directly and skips the apply flow.
            await guild.AddMember(member.id, EGuildMemberType.GUILD_MENBER);

            // the new member is greeted in the chat (a line of its own that it has not read yet either)
            await Eventually(async () => (await guild.GetChatRecords(chief.id, true, DateTime.MinValue)).lstTalks.Any(t => t.content == "欢迎member加入公社！"));
            await Task.Delay(20);
            await guild.Talk(chief.id, "hello @member", "chief", "");
            await guild.Talk(chief.id, "@全体成员 come", "chief", "");
            await guild.SendExpression(chief.id, 7, "chief", "");
            await guild.SendStrategy(chief.id, EGuildChatStrategyType.None, "chief", "");
            // The member has five unread lines: the greeting, two talks, one expression and one
            // strategy. A random id that is not a member gets 0 rather than an error.
            Assert.Equal(5, await guild.UnReadMsgCount(member.id));
            Assert.Equal(0, await guild.UnReadMsgCount((ulong)Random.Shared.NextInt64()));

            // After this read of the member's records the member's unread count is 0, as checked
            // just below.
            var records = await guild.GetChatRecords(member.id, true, DateTime.MinValue);
            // The first talk mentions the member by name and the second addresses everyone, so
            // both flags are set.
            Assert.True(records.unReadMsgHasAt && records.unReadMsgHasAtAll);
            // TakeLast(2) skips the greeting, which sits ahead of these two lines in the talk
            // list.
            Assert.Equal(new[] { "hello @member", "@全体成员 come" }, records.lstTalks.Select(t => t.content).TakeLast(2));
            Assert.Equal(7u, records.lstExpressions.Single().expressionId);
            Assert.Single(records.lstStrategys);
            Assert.Equal(0, await guild.UnReadMsgCount(member.id));

            await guild.Talk(member.id, "hi", "member", "");
            // The chief last read when only the greeting existed. Its own four lines plus the
            // member's one make 5, so a sender's own lines count as unread for the sender.
            Assert.Equal(5, await guild.UnReadMsgCount(chief.id));
            // A non-member reads an empty talk list.
            Assert.Empty(await guild.GetChatRecords((ulong)Random.Shared.NextInt64(), true, DateTime.MinValue).ContinueWith(t => t.Result.lstTalks));

            // 2 points a line, 5 a day at the most
            for (int i = 0; i < 4; i++) await guild.TryAddChatActive(member.id);
            // Four chat calls at 2 points each would give 8, but the member's chat points stop at
            // 5.
            Assert.Equal(5, (await guild.GetGuildMembers()).Single(m => m.playerId == member.id).activePoint);
            await guild.AddActivePoint(new List<ulong> { member.id }, 30);
            Assert.Equal(8, await guild.GetGuildActive());
        }

        [Fact]
        public async Task OfficialGuildsAreNumberedAndKnown()
        {
            // The official guild grain is keyed by the string zero rather than by a number.
            var official = Client.GetGrain<IOfficialGuildGrain>("0");
            // Each call returns the fixed prefix with a three-digit number one higher than the
            // call before, for example ending 041 and then 042. The range [^3..] takes those last
            // three characters.
            var first = await official.GenerateOfficialGuildName();
            var second = await official.GenerateOfficialGuildName();
            Assert.Matches("^玩客大陆官方群\\d{3}$", first);
            Assert.Equal(int.Parse(first[^3..]) + 1, int.Parse(second[^3..]));

            var chief = await Player("chief");
            var (_, uuid, _) = await Found(chief.id);
            // A founded guild is not official until AddGuild is called, and the mark survives a
            // reload.
            Assert.False(await official.IsInOfficialGuild(uuid));
            await official.AddGuild(uuid);
            await DeactivateAll();
            Assert.True(await official.IsInOfficialGuild(uuid));
            Assert.Contains(uuid, await official.GetGuildUuids());

            // The player's joined-official flag is kept apart from any guild's official mark.
            // Founding a guild and marking it official leave the flag false until
            // RecordJoinedOfficialGuild is called.
            var player = Client.GetGrain<IPlayerGuildGrain>(chief.id.ToString());
            Assert.False(await player.IsJoinedOfficialGuild());
            await player.RecordJoinedOfficialGuild();
            Assert.True(await player.IsJoinedOfficialGuild());
        }

        /// <summary>
        /// Mirrors the red packet center's saved state as protobuf field 1, a map from red packet
        /// uuid to item. This lets the test read and rewrite the Redis blob; field 1 is the only
        /// field this class declares.
        /// </summary>
        [ProtoContract]
        private class RedPacketCenterState
        {
            [ProtoMember(1)] public Dictionary<string, GuildRedPacketItem> redPacketMap = new Dictionary<string, GuildRedPacketItem>();
        }

        [Fact]
        public async Task RedPacketSharesAddUpAndAreReceivedOnceEach()
        {
            var sender = await Player("sender");
            var r1 = await Player("r1");
            var r2 = await Player("r2");
            var (guild, uuid, _) = await Found(sender.id);
            var center = Client.GetGrain<IGuildRedPacketCenter>(0);

            // Makes a packet of 2.3 split into three shares. The center returns its uuid as a
            // string, and SendRedPacket posts that uuid to the guild chat, which the test checks
            // at the end.
            var redUuid = await center.AddRedPacket(ERedPacketType.Normal, sender.id, uuid, "luck", 2.3, 3);
            await guild.SendRedPacket(sender.id, "sender", "", redUuid, "luck", ERedPacketType.Normal);
            var packet = await center.GetRedPacket(redUuid);
            Assert.Equal("sender", packet.senderNickName);
            Assert.Equal(3, packet.currencyLst.Count);
            // The shares must add up to the total within six decimals, and no share may be below
            // 0.01.
            Assert.Equal(2.3, packet.currencyLst.Sum(), 6);
            Assert.All(packet.currencyLst, share => Assert.True(share >= 0.01));

            var received = new List<double>();
            // Each of the three players, sender included, receives once. The share is added to
            // that player's Tusd balance, and a second receive by the same id returns 0.
            foreach (var (_, id) in new[] { r1, r2, sender })
            {
                var before = await Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd();
                var share = await center.ReceiveRedPacket(redUuid, id, "", "n");
                Assert.Equal(0, await center.ReceiveRedPacket(redUuid, id, "", "n"));
                Assert.Equal(before + share, await Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd(), 6);
                received.Add(share);
            }
            // Once all three shares are taken, a fourth player receives 0 and the packet reports
            // that it is over.
            Assert.Equal(2.3, received.Sum(), 6);
            Assert.Equal(0, await center.ReceiveRedPacket(redUuid, (await Player("late")).id, "", "n"));
            packet = await center.GetRedPacket(redUuid);
            Assert.True(packet.BOver());
            // Exactly one record is flagged bMax, and it holds the largest share.
            Assert.Single(packet.recordItems, record => record.bMax);
            Assert.Equal(packet.currencyLst.Max(), packet.recordItems.Single(record => record.bMax).currency);
            Assert.Equal(redUuid, (await guild.GetChatRecords(sender.id, true, DateTime.MinValue)).lstRedPacketSendItems.Single().redPacketUuid);
        }

        [Fact]
        public async Task TheClockDropsRedPacketsOlderThanAWeek()
        {
            var sender = await Player("sender");
            var (_, uuid, _) = await Found(sender.id);
            var center = Client.GetGrain<IGuildRedPacketCenter>(0);
            // Two packets of 1 are each split in two, giving the clock one packet to drop and one
            // to keep.
            var old = await center.AddRedPacket(ERedPacketType.Normal, sender.id, uuid, "old", 1, 2);
            var fresh = await center.AddRedPacket(ERedPacketType.Normal, sender.id, uuid, "fresh", 1, 2);

            // age the first packet by eight days in the saved state
            await DeactivateAll();
            // The Redis address comes from the Redis environment variable and falls back to the
            // silo's default.
            var address = Environment.GetEnvironmentVariable("Redis") ?? AdventureSilo.SiloConfig.DefaultRedis;
            using (var redis = await ConnectionMultiplexer.ConnectAsync(address))
            {
                var state = new RedPacketCenterState();
                state.SerializeFromBinary(await redis.GetDatabase().StringGetAsync(RedisName.guild_redpackets));
                // Eight days back puts the packet past the one-week age named in the test.
                state.redPacketMap[old].dateTime = DateTime.Now.AddDays(-8);
                state.SerializeToBinary(out var data);
                await redis.GetDatabase().StringSetAsync(RedisName.guild_redpackets, data);
            }

            // The clock callback removes the old packet from single lookups, from the uuid list
            // and from batch reads, which return only the fresh packet.
            await center.OnClockCallbackGuildRedPacket();
            Assert.Null(await center.GetRedPacket(old));
            Assert.NotNull(await center.GetRedPacket(fresh));
            Assert.DoesNotContain(old, await center.GetAllRedPacketUuids());
            Assert.Single(await center.GetRedPacketLst(new List<string> { old, fresh }));
        }
    }
}
