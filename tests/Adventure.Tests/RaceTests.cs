/*
 * Runs group and invite races end to end in the test cluster. Each test adds a race whose open
 * time is seconds or minutes ahead, then finds it again in the race center by race id and that
 * time. It then follows the race center, the race record, the player and robot grains and the
 * champion record as the race opens, plays its round and settles. Robots are players made by
 * NewPlayer and registered in robot home grain 0 before a race needs them. Races a test leaves
 * scheduled are closed with HandleAccidentClose before it ends. The auto-start test calls the
 * clock callback itself rather than waiting for the clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Protocols;
using Protocols.GameBox.Race;
using Protocols.StarlistOnline;
using Protocols.versus;
using Utility;
using Xunit;

namespace Adventure.Tests
{
    /// <summary>The races play their rounds in Starlist PK rooms (raceId 1 a group race, 101 an invite race, in the race config).</summary>
    public class RaceTests : ClusterTestBase
    {
        public RaceTests(ClusterFixture fixture) : base(fixture) { }

        /// <summary>
        /// Creates the players one after another, collects their account ids, and registers them
        /// all with robot home grain 0 in a single AddRobots call. Races that need robots can then
        /// take them from there.
        /// </summary>
        private async Task NewRobots(int count)
        {
            var lstIds = new List<ulong>();
            for (int i = 0; i < count; i++) lstIds.Add(await (await NewPlayer("robot")).GetAccountId());
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(lstIds);
        }

        /// <summary>
        /// Compares within 0.01 seconds in either direction instead of with ==. A race time read
        /// back from a center still matches the DateTime the test passed in. For example, a
        /// difference of 0.005 s matches and one of 0.02 s does not.
        /// </summary>
        private static bool At(DateTime time, DateTime expected) => Math.Abs((time - expected).TotalSeconds) < 0.01;

        [Fact]
        public async Task GroupRaceOpensItsTeamsPlayTheirRoundAndTheRaceSettles()
        {
            await NewRobots(2);
            await Client.GetGrain<IGlobalThingsGrain>(0).SetGroupRaceRobotCount(1, 1, 1, 0);
            var center = Client.GetGrain<IGroupRaceCenter>(0);
            // Opening three seconds ahead gives the player time to join before the race starts,
            // and keeps the wait for the begin notice short.
            var openTime = DateTime.Now.AddSeconds(3);
            await center.AddGroupRace(openTime, 1);
            // Single throws on zero or several matches. Filtering on open time as well as race id
            // separates this race from other group races of config 1 held by the shared center
            // grain.
            var raceItem = (await center.GetGroupRaceItemLst(true, EGameType.NullCheck, true, 0)).Single(item => item.raceId == 1 && At(item.time, openTime));
            Assert.Empty(await center.GetGroupRaceItemLst(false, EGameType.LandlordPk, true, 0));

            var player = await NewPlayer();
            var playerId = await player.GetAccountId();
            // The inbox is opened before the race opens, so the GroupRaceBeginNtf sent at open
            // time can still be waited on below.
            var inbox = await Listen(player);
            var race = Client.GetGrain<IGroupRace>(raceItem.raceUuid.ToString());
            // The player is added on both sides: to the race, and to the player's own race grain.
            // After settling, the loop below expects ContainsRace to be false in that grain again.
            await race.AddPlayer(playerId, false);
            await Client.GetGrain<IPlayerRaceGrain>(playerId.ToString()).AddRaceItem(ERaceType.GroupRace, raceItem.raceUuid, 1);

            // at its open time the player is told and is in race state; the team of the player and the robot meets in a room
            await inbox.Wait<GroupRaceBeginNtf>();
            Assert.True(await player.IsInRaceState());
            var record = Client.GetGrain<IRaceRecord>(0);
            Race.RaceRecordItem recordItem = null;
            // recordItem is assigned inside the condition so the last snapshot read stays usable
            // afterwards. The ?. turns a record that doesn't exist yet into a false condition
            // instead of an exception.
            await Eventually(async () => (recordItem = await record.GetRaceItem(ERaceType.GroupRace, raceItem.raceUuid))?.roomMap.Count == 1);
            Assert.Equal("消星星分组赛", recordItem.raceName);
            // Keys.Single both asserts that there is exactly one room and takes its uuid.
            var roomUuid = recordItem.roomMap.Keys.Single();
            Assert.Contains(playerId, recordItem.roomMap[roomUuid].playeridLst);

            // the player removes no star and loses the round to the robot: one player is left and the race settles
            await Client.GetGrain<IStarlistPkRoomGrain>(roomUuid.ToString()).OnClientLoadFinish(playerId);
            // The longer 20-second wait covers the whole round being played out.
            var settle = await inbox.Wait<StarlistOnlineRoundSettleNtf>(seconds: 20);
            Assert.NotEqual(playerId, settle.settleInfo.winRoleId);
            // The race counts as settled once the center no longer holds it. The record then has
            // no entry for it either.
            await Eventually(async () => !await center.HasRaceItem(raceItem.raceUuid));
            Assert.Null(await record.GetRaceItem(ERaceType.GroupRace, raceItem.raceUuid));

            // the team lets its player and its robot go
            foreach (var id in recordItem.roomMap[roomUuid].playeridLst)
            {
                Assert.False(await Client.GetGrain<IPlayerGrain>(id.ToString()).IsInRaceState());
                Assert.False(await Client.GetGrain<IPlayerRaceGrain>(id.ToString()).ContainsRace(ERaceType.GroupRace, raceItem.raceUuid));
            }

            // the next race of the config opens an interval later
            var next = (await center.GetGroupRaceItemLst(true, EGameType.NullCheck, true, 0)).Single(item => item.raceId == 1 && At(item.time, openTime.AddMinutes(60)));
            await Client.GetGrain<IGroupRace>(next.raceUuid.ToString()).HandleAccidentClose();
        }

        [Fact]
        public async Task InviteRaceRunsItsRobotsThroughTheRoundsToTheEnd()
        {
            await NewRobots(2);
            var center = Client.GetGrain<IInviteRaceCenter>(0);
            // The race opens two seconds ahead, so the test sees it first as not started and then
            // as open.
            var openTime = DateTime.Now.AddSeconds(2);
            await center.AddInviteRace(openTime, 2, 101, 0);
            var raceItem = (await center.GetInviteRaceItemLst(true, EGameType.NullCheck, true, 0)).Single(item => item.raceId == 101 && At(item.time, openTime));
            Assert.Equal(ERaceType.InviteRace, raceItem.raceType);
            Assert.Contains(raceItem.raceUuid, (await center.GetNotStartRaceLst()).Select(item => item.raceUuid));
            Assert.Empty(await center.GetInviteRaceItemLst(true, EGameType.NullCheck, false, 5));

            // at its open time its two robots meet in a room and play the round by themselves
            var record = Client.GetGrain<IRaceRecord>(0);
            await Eventually(async () => (await record.GetRaceItem(ERaceType.InviteRace, raceItem.raceUuid))?.roomMap.Count == 1);
            Assert.True(await Client.GetGrain<IInviteRace>(raceItem.raceUuid.ToString()).IsOpen());
            Assert.DoesNotContain(raceItem.raceUuid, (await center.GetNotStartRaceLst()).Select(item => item.raceUuid));
            // The loop polls every 200 ms for at most 150 rounds, about 30 seconds in all, and
            // stops as soon as the center drops the race. The assert after it turns a timeout into
            // a failure.
            for (int i = 0; i < 150 && await center.HasRaceItem(raceItem.raceUuid); i++) await Task.Delay(200);
            Assert.False(await center.HasRaceItem(raceItem.raceUuid));
            Assert.Null(await record.GetRaceItem(ERaceType.InviteRace, raceItem.raceUuid));

            // its champion, one of its robots, is recorded under the race's uuid
            var champions = Client.GetGrain<IInviteChampionRecord>(0);
            // A page from 1 to the total count reads every champion record at once. Single by uuid
            // string then finds this race's champion among records left by other runs.
            var champion = (await champions.GetRecords(new PageRange(1, await champions.GetRecordTotalCount()))).Single(item => item.uuid == raceItem.raceUuid.ToString());
            Assert.Equal(101u, champion.raceId);
            // The champion must be one of the registered robots, since no real player joined this
            // race.
            Assert.True(await Client.GetGrain<IRobotHomeGrain>(0).Contains(champion.playerId));
        }

        [Fact]
        public async Task AccidentalClosesGiveBackTheSignCostAndEndTheRaces()
        {
            var groupCenter = Client.GetGrain<IGroupRaceCenter>(0);
            // An open time 30 minutes ahead keeps both races from opening during the test, so each
            // close happens before the race starts.
            var openTime = DateTime.Now.AddMinutes(30);
            await groupCenter.AddGroupRace(openTime, 1);
            var groupItem = (await groupCenter.GetGroupRaceItemLst(true, EGameType.NullCheck, true, 0)).Single(item => At(item.time, openTime));
            var player = await NewPlayer();
            var playerId = await player.GetAccountId();
            var attribute = Client.GetGrain<IPlayerAttributeGrain>(playerId.ToString());
            // The balance is read before joining. After the close it must be exactly 1 higher.
            var gold = await attribute.GetTusd();
            await Client.GetGrain<IGroupRace>(groupItem.raceUuid.ToString()).AddPlayer(playerId, false);
            await Client.GetGrain<IPlayerRaceGrain>(playerId.ToString()).AddRaceItem(ERaceType.GroupRace, groupItem.raceUuid, 1);

            // Closing the group race gives the balance back, drops the race from the player's race
            // grain and removes it from the center. The three asserts below check each of these.
            await Client.GetGrain<IGroupRace>(groupItem.raceUuid.ToString()).HandleAccidentClose();
            Assert.Equal(gold + 1, await attribute.GetTusd());
            Assert.False(await Client.GetGrain<IPlayerRaceGrain>(playerId.ToString()).ContainsRace(ERaceType.GroupRace, groupItem.raceUuid));
            Assert.False(await groupCenter.HasRaceItem(groupItem.raceUuid));

            var inviteCenter = Client.GetGrain<IInviteRaceCenter>(0);
            // The invite race reuses the same open time and is found again by that time alone. It
            // is closed through its center by uuid rather than through the race grain.
            await inviteCenter.AddInviteRace(openTime, 0, 101, 0);
            var inviteItem = (await inviteCenter.GetInviteRaceItemLst(true, EGameType.NullCheck, true, 0)).Single(item => At(item.time, openTime));
            await inviteCenter.HandleAccidentClose(inviteItem.raceUuid);
            await Eventually(async () => !await inviteCenter.HasRaceItem(inviteItem.raceUuid));
        }

        [Fact]
        public async Task AutoStartItemsMakeTheDaysInviteRacesOnTheClock()
        {
            var auto = Client.GetGrain<IAutoStartInviteRace>(0);
            var center = Client.GetGrain<IInviteRaceCenter>(0);
            var at = DateTime.Now.AddMinutes(2);
            var past = DateTime.Now.AddMinutes(-2);
            // Auto-start items hold only an hour and a minute, and startTime is built from
            // DateTime.Today. The test skips near midnight: at 23:59, for example, the future time
            // 00:01 falls on the next day.
            if (at.Date != DateTime.Today || past.Date != DateTime.Today) return;
            // Three items go in: race 101 two minutes ahead, race 101 two minutes back, and race
            // 999 at the future time. Only the first is expected to make a race.
            await auto.AddAutoStartRaceItem(at.Hour, at.Minute, 101, 0, 0, 0, false);
            await auto.AddAutoStartRaceItem(past.Hour, past.Minute, 101, 0, 0, 0, false);
            await auto.AddAutoStartRaceItem(at.Hour, at.Minute, 999, 0, 0, 0, false);
            var lstItems = await auto.GetAllItems();
            // Exactly 3 items requires that the auto-start grain held none before. The loop at the
            // end removes all three so this holds again next time.
            Assert.Equal(3, lstItems.Count);

            // only the item of a known race with its time still to come makes a race
            await auto.OnClockCallback();
            var startTime = DateTime.Today.AddHours(at.Hour).AddMinutes(at.Minute);
            // The list keeps races at either item's time. Single with raceId 101 shows that the
            // past item and the race 999 item made none.
            var lstRaces = (await center.GetInviteRaceItemLst(true, EGameType.NullCheck, true, 0)).Where(item => At(item.time, startTime) || At(item.time, DateTime.Today.AddHours(past.Hour).AddMinutes(past.Minute))).ToList();
            Assert.Equal(101u, lstRaces.Single().raceId);

            foreach (var item in lstItems)
            {
                await auto.RemoveAutoStartRaceItem(item.uuid);
                Assert.False(await auto.HasItem(item.uuid));
            }
            // The race that the future item made is closed so it does not open two minutes later.
            await center.HandleAccidentClose(lstRaces.Single().raceUuid);
        }
    }
}
