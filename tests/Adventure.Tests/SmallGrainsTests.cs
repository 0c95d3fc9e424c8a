/*
 * Tests small grains, each reached under key 0, against the cluster: phone verification codes,
 * counting phone bindings, nickname search, back-office accounts, chain water-bill records and
 * recharge orders. Keys are made with ClusterFixture.Unique so that the tests do not share
 * records. Where a test calls DeactivateAll, the later reads check that state outlives grain
 * deactivation.
 */
using System;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using Protocols.gm;
using Xunit;

namespace Adventure.Tests
{
    public class SmallGrainsTests : ClusterTestBase
    {
        public SmallGrainsTests(ClusterFixture fixture) : base(fixture) { }

        [Fact]
        public async Task PhoneCodeIsMadeSavedAndExpires()
        {
            var grain = Client.GetGrain<IPhoneVCode>(0);
            var code = await grain.RandomVerifyCode();
            // The generated code is exactly four digits.
            Assert.Matches("^[0-9]{4}$", code);

            var phone = ClusterFixture.Unique("139");
            // The last argument sets how long the code is kept; with 0, as used below, the code
            // already reads back as empty.
            await grain.SaveOrderToDb(phone, code, 5);
            Assert.Equal(code, await grain.GetCodeAsync(phone));
            // A phone with no saved code reads back as an empty string, not null.
            Assert.Equal("", await grain.GetCodeAsync(ClusterFixture.Unique("138")));

            var expired = ClusterFixture.Unique("137");
            await grain.SaveOrderToDb(expired, code, 0);
            Assert.Equal("", await grain.GetCodeAsync(expired));
        }

        [Fact]
        public async Task PhoneBindingsAreCounted()
        {
            var grain = Client.GetGrain<IBindPhone>(0);
            var phone = ClusterFixture.Unique("139");
            await grain.BandPhone(phone, 1001);
            await grain.BandPhone(phone, 1002);
            // Binding 1002 a second time adds nothing, so the count is 2, and removing 1001 leaves
            // 1.
            await grain.BandPhone(phone, 1002);
            Assert.Equal(2, await grain.GetBandCount(phone));
            await grain.RemoveBind(phone, 1001);
            Assert.Equal(1, await grain.GetBandCount(phone));
        }

        [Fact]
        public async Task NickNamesFindTheirPlayers()
        {
            var grain = Client.GetGrain<INickNameRecord>(0);
            var tag = ClusterFixture.Unique("");
            await grain.RecordNickName(11, "red" + tag);
            await grain.RecordNickName(12, "blue" + tag);
            await grain.RecordNickName(12, "redder" + tag);
            // Searching by the shared tag finds both players, each listed once even though player
            // 12 was recorded under two names, in the order 11, 12.
            Assert.Equal(new[] { 11UL, 12UL }, (await grain.GetPlayersByNickName(tag)).ToArray());
            // "red" + tag does not contain "redder" + tag, so only player 12 matches.
            Assert.Equal(new[] { 12UL }, (await grain.GetPlayersByNickName("redder" + tag)).ToArray());
        }

        [Fact]
        public async Task BackAccountIsFoundAndKeepsItsPassword()
        {
            var home = Client.GetGrain<IBackAccountHomeGrain>(0);
            var name = ClusterFixture.Unique("gm");
            Assert.Null(await home.FindBackAccount(name));
            await home.AddBackAccount(name);
            var account = await home.FindBackAccount(name);
            Assert.NotNull(account);
            await account.FirstInit(name, "first");
            Assert.Equal("first", await account.GetPassword());
            await account.SetPassword("second");

            // After every grain is deactivated, the account and its second password are read back
            // from storage.
            await DeactivateAll();
            Assert.NotNull(await Client.GetGrain<IBackAccountHomeGrain>(0).FindBackAccount(name));
            Assert.Equal("second", await Client.GetGrain<IBackAccountGrain>(name).GetPassword());
        }

        [Fact]
        public async Task WaterBillIsRecorded()
        {
            var grain = Client.GetGrain<IWaterBillRecord>(0);
            var hash = ClusterFixture.Unique("0x");
            await grain.AddRecord(new stChainWaterBillItem { tx_hash = hash });
            Assert.True(await grain.HasRecord(hash));
            Assert.False(await grain.HasRecord(ClusterFixture.Unique("0x")));
        }

        [Fact]
        public async Task PayOrderIsReadBackByNumber()
        {
            var grain = Client.GetGrain<IRechargeOrder>(0);
            var number = ClusterFixture.Unique("T");
            // A new order starts with order_status 0.
            var order = await grain.AddPayOrder(number, 3, 600, "prepay", "2026-12-10", 77, "tom", 800);
            Assert.Equal(0u, order.order_status);

            await DeactivateAll();
            var read = await Client.GetGrain<IRechargeOrder>(0).GetOrderAsync(number);
            // The fields are compared as one tuple, so any mismatch fails the whole assertion.
            Assert.Equal((3u, 600L, "prepay", 77UL, "tom", 800L), (read.recharge_id, read.recharge_price, read.prepay_id, read.playerId, read.playerName, read.original_price));
            // An unknown order number gives null.
            Assert.Null(await grain.GetOrderAsync(ClusterFixture.Unique("T")));
        }
    }
}
