/*
 * Checks the record grains for recharges, chain cash and collects, booked and developed games,
 * invite champions, shop exchanges, phone recharges and the global wallet. The grains are global
 * and keep entries from earlier runs. Each test therefore reads the counts first, adds uniquely
 * named items, and finds them on the page just past the old count. The apply-and-confirm records
 * are also moved between their lists, and every count involved is checked to change by one. The
 * wallet test checks deltas after deactivating the grains.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using Protocols.cg;
using Protocols.db;
using Protocols.gm;
using Protocols.versus;
using Utility;
using Xunit;

namespace Adventure.Tests
{
    /// <summary>The record lists are global and kept by other runs: counts are compared with a count read before.</summary>
    public class RecordGrainsTests : ClusterTestBase
    {
        public RecordGrainsTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// Builds the page that begins just after the count read before. For example, count 40 and
        /// size 5 give entries 41 to 45. Newly added records are expected there, appended after the
        /// ones already listed.
        /// </summary>
        private static PageRange After(int count, int size = 1) => new PageRange(count + 1, count + size);

        [Fact]
        public async Task RechargeRecordsAreCountedAndPagedInAllAndByDate()
        {
            var grain = Client.GetGrain<IRechageRecord>(0);
            // The date range covers yesterday and today, so a record dated now falls inside it.
            var days = new DateRange { StartDate = Date.Today.AddDays(-1), EndDate = Date.Today };
            var (total, inDays) = (await grain.GetRechargeRecordCount(), await grain.GetRechargeRecordCount(days));
            var item = new stUserRechargeItem { uuid = ClusterFixture.Unique("R"), dateTime = DateTime.Now };
            await grain.HandleEventUserRechargeData(item);

            Assert.Equal((total + 1, inDays + 1), (await grain.GetRechargeRecordCount(), await grain.GetRechargeRecordCount(days)));
            Assert.Equal(new[] { item.uuid }, await grain.GetRechargeRecordTotalList(After(total)));
            // The date-filtered page is five entries wide, but Single requires exactly one entry
            // past the old in-range count.
            Assert.Equal(item.uuid, Assert.Single(await grain.GetRechargeRecordTotalList(days, After(inDays, 5))).uuid);
            Assert.Equal(item.dateTime, (await grain.GetRechargeRecordAsync(item.uuid)).dateTime);
        }

        [Fact]
        public async Task ChainCashGoesFromApplyToConfirmToOkOrFailedOrIsRefused()
        {
            var grain = Client.GetGrain<IChainCashRecord>(0);
            var (apply, confirm, ok, failed) = (await grain.GetApplyRecordTotalCount(), await grain.GetConfirmRecordTotalCount(),
                await grain.GetOkRecordTotalCount(), await grain.GetFailedRecordTotalCount());
            var uuids = new[] { "ok", "failed", "refused" }.Select(ClusterFixture.Unique).ToArray();
            foreach (var uuid in uuids) await grain.AddApplyRecord(new stChainCashStatusItem { cash_uuid = uuid });
            Assert.True(await grain.HasApplyRecord(uuids[2]));
            Assert.Equal(apply + 3, await grain.GetApplyRecordTotalCount());
            // The three apply records are expected on the page after the old count, in the order
            // they were added.
            Assert.Equal(uuids, (await grain.GetApplyRecords(After(apply, 3))).Select(item => item.cash_uuid));

            // Refusing takes a record out of the apply list without putting it in the confirm
            // list. Only the two confirmed records show up on the confirm page.
            await grain.MoveRecordToRefuseList(uuids[2]);
            await grain.MoveRecordToConfirmList(uuids[0]);
            await grain.MoveRecordToConfirmList(uuids[1]);
            Assert.False(await grain.HasApplyRecord(uuids[2]));
            Assert.DoesNotContain(uuids[0], await grain.GetApplyUuids());
            Assert.Equal(confirm + 2, await grain.GetConfirmRecordTotalCount());
            Assert.Equal(uuids.Take(2), (await grain.GetConfirmRecords(After(confirm, 2))).Select(item => item.cash_uuid));

            await grain.MoveRecordToOkList(uuids[0]);
            await grain.MoveRecordToFailedList(uuids[1]);
            // Moving the two confirmed records to ok and to failed brings the confirm count back
            // to its first value. The ok and failed counts each rise by one.
            Assert.Equal((confirm, ok + 1, failed + 1), (await grain.GetConfirmRecordTotalCount(), await grain.GetOkRecordTotalCount(), await grain.GetFailedRecordTotalCount()));
            Assert.Equal(uuids[0], Assert.Single(await grain.GetOkRecords(After(ok))).cash_uuid);
            Assert.Equal(uuids[1], Assert.Single(await grain.GetFailedRecords(After(failed))).cash_uuid);
            // The refused record can still be read by uuid, while an unknown uuid gives null.
            Assert.Equal(uuids[2], (await grain.GetRecord(uuids[2])).cash_uuid);
            Assert.Null(await grain.GetRecord(ClusterFixture.Unique("none")));
        }

        [Fact]
        public async Task ChainCollectRecordIsCountedAndPaged()
        {
            var grain = Client.GetGrain<IChainCollectRecord>(0);
            var count = await grain.GetRecordTotalCount();
            var uuid = ClusterFixture.Unique("C");
            await grain.AddRecord(new stChainCollectRecordItem { collect_uuid = uuid });
            Assert.Equal(count + 1, await grain.GetRecordTotalCount());
            Assert.Equal(uuid, Assert.Single(await grain.GetRecords(After(count, 5))).collect_uuid);
        }

        [Fact]
        public async Task BookGameItemIsReadUpdatedCountedAndPaged()
        {
            var grain = Client.GetGrain<IBookGameRecord>(0);
            var count = await grain.GetBookTotalCount();
            var item = new stBookGameItem { book_uuid = ClusterFixture.Unique("B") };
            await grain.AddBookGameItem(item);
            // The update reuses the same item. Only the uuid is checked afterwards, and the total
            // must still rise by just one.
            await grain.UpdateBookGameItem(item);
            Assert.Equal(item.book_uuid, (await grain.GetBookGameItem(item.book_uuid)).book_uuid);
            Assert.Null(await grain.GetBookGameItem(ClusterFixture.Unique("B")));
            Assert.Equal(count + 1, await grain.GetBookTotalCount());
            Assert.Equal(item.book_uuid, Assert.Single(await grain.GetBookItems(After(count, 5))).book_uuid);
        }

        [Fact]
        public async Task DevelopGameItemIsListedPagedAndRemoved()
        {
            var grain = Client.GetGrain<IDevelopGameRecord>(0);
            var count = await grain.GetDevelopTotalCount();
            var uuid = ClusterFixture.Unique("D");
            await grain.AddDevelopGameItem(new stDevelopGameItem { develop_uuid = uuid });
            Assert.Equal(count + 1, await grain.GetDevelopTotalCount());
            Assert.Equal(uuid, Assert.Single(await grain.GetDevelopItems(After(count, 5))).develop_uuid);
            Assert.Contains(uuid, (await grain.GetDevelopItems()).Select(item => item.develop_uuid));

            await grain.RemoveDevelopGameItem(uuid);
            // Removing the item brings the total back to the count read before and drops it from
            // the unpaged list.
            Assert.Equal(count, await grain.GetDevelopTotalCount());
            Assert.DoesNotContain(uuid, (await grain.GetDevelopItems()).Select(item => item.develop_uuid));
        }

        [Fact]
        public async Task InviteChampionIsCountedAndPaged()
        {
            var grain = Client.GetGrain<IInviteChampionRecord>(0);
            var count = await grain.GetRecordTotalCount();
            var uuid = ClusterFixture.Unique("I");
            await grain.AddRecord(new stInviteRaceChampionItem { uuid = uuid });
            Assert.Equal(count + 1, await grain.GetRecordTotalCount());
            Assert.Equal(uuid, Assert.Single(await grain.GetRecords(After(count, 5))).uuid);
        }

        [Fact]
        public async Task ShopExchangeIsAppliedUpdatedAndConfirmed()
        {
            var grain = Client.GetGrain<IExchangeGoodsRecord>(0);
            var (apply, confirm) = (await grain.GetApplyRecordTotalCount(), await grain.GetConfirmRecordTotalCount());
            var item = new stExchangeGoodsItem { uuid = ClusterFixture.Unique("E") };
            await grain.AddApplyRecord(item);
            await grain.UpdateRecord(item);
            Assert.True(await grain.HasApplyRecord(item.uuid));
            Assert.Equal(item.uuid, (await grain.GetRecord(item.uuid)).uuid);
            Assert.Equal(apply + 1, await grain.GetApplyRecordTotalCount());
            Assert.Equal(item.uuid, Assert.Single(await grain.GetApplyRecords(After(apply, 5))).uuid);

            // Confirming moves the exchange: the apply count goes back to its first value, and the
            // confirm count rises by one.
            await grain.MoveRecordToConfirmList(item.uuid);
            Assert.False(await grain.HasApplyRecord(item.uuid));
            Assert.Equal((apply, confirm + 1), (await grain.GetApplyRecordTotalCount(), await grain.GetConfirmRecordTotalCount()));
            Assert.Equal(item.uuid, Assert.Single(await grain.GetConfirmRecords(After(confirm, 5))).uuid);
        }

        [Fact]
        public async Task PhoneRechargeIsAppliedUpdatedAndConfirmed()
        {
            var grain = Client.GetGrain<IPhoneRechargeRecord>(0);
            var (apply, confirm) = (await grain.GetApplyRecordTotalCount(), await grain.GetConfirmRecordTotalCount());
            var item = new stPhoneRechargeItem { uuid = ClusterFixture.Unique("P") };
            await grain.AddApplyRecord(item);
            await grain.UpdateRecord(item);
            Assert.True(await grain.HasApplyRecord(item.uuid));
            Assert.Equal(item.uuid, (await grain.GetRecord(item.uuid)).uuid);
            Assert.Equal(apply + 1, await grain.GetApplyRecordTotalCount());
            Assert.Equal(item.uuid, Assert.Single(await grain.GetApplyRecords(After(apply, 5))).uuid);

            // Confirming moves the recharge out of the apply list. The apply count returns to its
            // first value, and the confirm count rises by one.
            await grain.MoveRecordToConfirmList(item.uuid);
            Assert.False(await grain.HasApplyRecord(item.uuid));
            Assert.Equal((apply, confirm + 1), (await grain.GetApplyRecordTotalCount(), await grain.GetConfirmRecordTotalCount()));
            Assert.Equal(item.uuid, Assert.Single(await grain.GetConfirmRecords(After(confirm, 5))).uuid);
        }

        [Fact]
        public async Task GlobalWalletAddsUpAndIsSavedToRedis()
        {
            var grain = Client.GetGrain<IGlobalWalletGrain>(0);
            var before = await grain.GetTusdInfo();
            await grain.AddChainRechargeTusd(100);
            await grain.AddChainCollectTusd(30);
            await grain.CollectAddrTransferOut(20);
            await grain.DistributeAddrTransferIn(50);
            await grain.AddChainCashTusd(10);
            await grain.AddTaxTusd(2, 0.5);

            // The wallet is read through a fresh reference after DeactivateAll, so the totals must
            // survive deactivation.
            await DeactivateAll();
            var after = await Client.GetGrain<IGlobalWalletGrain>(0).GetTusdInfo();
            var expected = new[] { 100, 30, 70, 10, 40, 2, 0.5 };
            var got = new[] { after.Item1 - before.Item1, after.Item2 - before.Item2, after.Item3 - before.Item3, after.Item4 - before.Item4,
                after.Item5 - before.Item5, after.Item6 - before.Item6, after.Item7 - before.Item7 };
            // The seven deltas are compared slot by slot with the expected values. Rounding to six
            // decimals absorbs floating-point error, for example in the 0.5 tax part.
            Assert.Equal(expected, got.Select(value => Math.Round(value, 6)));
        }
    }
}
