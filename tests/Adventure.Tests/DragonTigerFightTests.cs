/*
 * Tests the Dragon Tiger Fight game in two ways. Through the cluster, players enter a room the
 * center hands out and fills with robots; directly, a DragonTigerFightRoom object is driven to
 * check its result, settle and bank rules. Robots are registered once through a task shared by
 * every test of the class. Players are created with an exact balance and an open inbox.
 * Settlements are checked against Net and AfterBackWater, which restate the odds and the 5% back
 * water. After finds messages by their position in the inbox, so a search can be bounded to one
 * round, between a round start and its settle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using DragonTigerFight;
using Event;
using HelpAsset.DragonTigerFight;
using Protocols;
using Protocols.DragonTigerFight;
using Xunit;

namespace Adventure.Tests
{
    public class DragonTigerFightTests : ClusterTestBase
    {
        public DragonTigerFightTests(ClusterFixture fixture) : base(fixture) { }

        private const double BackWater = 0.05, SitDownMinGold = 50, BankMinGold = 100;
        /// <summary>
        /// Static, so it is shared by every test instance xUnit creates; the lock lets only the
        /// first caller start the registration.
        /// </summary>
        private static readonly object gate = new object();
        /// <summary>
        /// The single registration task; later callers await this same task, whether finished,
        /// pending or failed.
        /// </summary>
        private static Task robotsAdded;

        private IDragonTigerCenter Center => Client.GetGrain<IDragonTigerCenter>(0);

        /// <summary>Robots for the center's first room (it takes up to 82), added once before the center is first asked.</summary>
        private Task AddRobots(int count = 85)
        {
            lock (gate)
            {
                // ??= stores the task on the first call, and each later call returns it without
                // adding more robots.
                return robotsAdded ??= NewRobots(count);
            }
        }

        private async Task NewRobots(int count)
        {
            // Called directly, it adds count more robots each time, outside the shared task.
            var ids = await Task.WhenAll(Enumerable.Range(0, count).Select(async _ => await (await NewPlayer("robot")).GetAccountId()));
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(ids.ToList());
        }

        private Task<double> Gold(ulong id) => Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd();

        private async Task<(ulong id, Inbox inbox)> Player(double gold)
        {
            var player = await NewPlayer();
            var id = await player.GetAccountId();
            var attribute = Client.GetGrain<IPlayerAttributeGrain>(id.ToString());
            await attribute.AddTusd(gold - await attribute.GetTusd(), ETusdChangeType.None); // a new player has a little gold already
            // Confirms the balance is exact, since later payout checks start from it.
            Assert.Equal(gold, await attribute.GetTusd());
            // The inbox is opened before the player joins any room.
            return (id, await Listen(player));
        }

        /// <summary>A player with gold, entered into the room the center gives, as the gateway does.</summary>
        private async Task<(ulong id, Inbox inbox, IDragonTigerFightRoomGrain room)> Enter(double gold)
        {
            // Robots are in place before the center is first asked for a room.
            await AddRobots();
            var (id, inbox) = await Player(gold);
            var room = Client.GetGrain<IDragonTigerFightRoomGrain>((await Center.GetOneRoomUuid()).ToString());
            // The room receives the role item built by the player's own grain.
            await room.AddRole(await Client.GetGrain<IPlayerGrain>(id.ToString()).GetRoomRoleItem());
            return (id, inbox, room);
        }

        /// <summary>What a bet wins or loses by the room's odds: 1 to 1 on the winner, 8 to 1 on a tie (half back on the others).</summary>
        private static double Net(EChipResultType bet, double chip, EChipResultType result) =>
            result == EChipResultType.HeAnd ? (bet == EChipResultType.HeAnd ? 7 * chip : -0.5 * chip)
                                            : (bet == result ? chip : -chip);

        /// <summary>
        /// Back water takes 5% of a gain only: +10 becomes 9.5, while -10 stays -10.
        /// </summary>
        private static double AfterBackWater(double net) => net > 0 ? net * (1 - BackWater) : net;

        /// <summary>
        /// A tie when both cards have the same CardNumber; otherwise the larger raw card value
        /// wins. By the asserts further on, ids 1 and 4 have number 1 and 52 has 13, so 4 against 5
        /// is a TigerWin.
        /// </summary>
        private static EChipResultType Draw(uint dragon, uint tiger) =>
            DragonTigerFightHelp.CardNumber(dragon) == DragonTigerFightHelp.CardNumber(tiger) ? EChipResultType.HeAnd
            : dragon > tiger ? EChipResultType.DragonWin : EChipResultType.TigerWin;

        [Fact]
        public async Task PlayerEntersARoomTheCenterFilledWithRobots()
        {
            var (id, inbox, room) = await Enter(100);
            Assert.Equal(await Center.GetOneRoomUuid(), (await room.GetRoomInfo(id)).roomUuid);

            var info = await room.GetRoomInfo(id);
            // A new entrant has exactly the gold it was given and no seat.
            Assert.Equal((id, 100.0, ESeatPosition.None), (info.selfInfo.roleid, info.selfInfo.gold, info.selfInfo.direction));
            Assert.Contains(id, await room.NoSeatRoleLst());
            var robots = await room.RobotLst();
            // At least ten robots are present, and all of them came from the robot home.
            Assert.True(robots.Count >= 10);
            Assert.True(await Client.GetGrain<IRobotHomeGrain>(0).ContainAll(robots));
            // the seated ones are robots with the gold to sit, the banker a robot with the gold to bank
            Assert.NotEmpty(info.mapRoles);
            // Each seated entry is a robot with at least SitDownMinGold, 50, keyed by its own seat
            // direction.
            Assert.All(info.mapRoles, kv => Assert.True(robots.Contains(kv.Value.roleid) && kv.Value.gold >= SitDownMinGold && kv.Key == kv.Value.direction));
            Assert.Contains(info.bankerRole.roleid, robots);
            // The banker is a robot holding more than BankMinGold, 100.
            Assert.True(info.bankerRole.gold > BankMinGold);

            // the room's messages reach the player (the robots' bets, or the next round)
            for (int i = 0; i < 300 && !inbox.Messages.Any(m => m.protoBody.GetType().Namespace == "Protocols.DragonTigerFight"); i++)
            {
                // Polls every 200 ms, for up to about a minute, for any message whose type is in
                // the game's protocol namespace.
                await Task.Delay(200);
            }
            Assert.Contains(inbox.Messages, m => m.protoBody is DragonTigerFightConfirmChipNtf || m.protoBody is DragonTigerFightRoundStartNtf);
            // Leaving afterwards keeps the shared room from holding this player during other
            // tests.
            await room.OnClientLeaveRoom(id);
        }

        [Fact]
        public async Task RoundTakesBetsDrawsAndPaysByTheOdds()
        {
            var (id, inbox, room) = await Enter(100);
            var global = Client.GetGrain<IGlobalThingsGrain>(0);
            // Position of the first round start; later searches begin from it, so this round's
            // settle is not confused with another's.
            var (startAt, _) = await After<DragonTigerFightRoundStartNtf>(inbox, 0);
            var poolBefore = (await global.GetDragonTigerFightGoldInfo()).currentGold;
            // Whether the banker is a robot decides whether the gold pool is checked at the end.
            bool robotBanker = (await room.RobotLst()).Contains(await room.BankerId());
            // Betting is open in the wait-select state, which the round start begins.
            Assert.True(await room.IsWaitSelectState());

            var bets = new[] { (EChipResultType.Dragon, 1.0), (EChipResultType.Tiger, 2.0), (EChipResultType.Tie, 0.5) };
            // A refused bet sends no notification, which is why exactly three are counted
            // afterwards.
            await room.OnClientConfirmChip(id, 1000, EChipResultType.Dragon); // more than the gold: refused
            foreach (var (kind, chip) in bets)
            {
                await room.OnClientConfirmChip(id, chip, kind);
            }
            // bottomGold carries the player's bets so far and thisBottomGold the latest stake;
            // waiting for the 0.5 tie stake means all three bets are in.
            var last = await inbox.Wait<DragonTigerFightConfirmChipNtf>(n => n.roleid == id && n.thisBottomGold.tiePoolGold == 0.5);
            Assert.Equal((1.0, 2.0, 0.5), (last.bottomGold.dragonPoolGold, last.bottomGold.tigerPoolGold, last.bottomGold.tiePoolGold));
            Assert.Equal(3, inbox.All<DragonTigerFightConfirmChipNtf>().Count(n => n.roleid == id));
            Assert.True(await room.IsRoleBottomChip(id));
            // Stakes leave the balance at bet time: 100 - (1 + 2 + 0.5) = 96.5.
            await Eventually(async () => await Gold(id) == 96.5);

            // The settle is searched for only after this round's start, for up to 40 seconds.
            var (settleAt, settle) = await After<DragonTigerFightRoundSettleNtf>(inbox, startAt, null, 40);
            Assert.True(await room.IsSettleState());
            var card = settle.cardInfo;
            Assert.Equal(Draw(card.dragonCardNum, card.tigerCardNum), card.resultType);
            // Net values each bet against the drawn result, and back water is taken on the total
            // rather than per bet. On a HeAnd result Net gives +7 per chip to a HeAnd bet and -0.5
            // per chip to any other, so the 1 and 2 chips lose 0.5 and 1.
            double net = bets.Sum(b => Net(b.Item1, b.Item2, card.resultType));
            Assert.Equal(id, settle.selfRoleid);
            Assert.Equal(AfterBackWater(net), settle.selfWinGold, 6);
            // Stakes already left at bet time, so the balance ends at 100 plus the taxed net: a
            // net of +2 gives 101.9.
            await Eventually(async () => Math.Abs(await Gold(id) - (100 + AfterBackWater(net))) < 1e-6);

            // the banker pays (or takes) what all the round's bets won (or lost), less back water on a gain
            var roundBets = inbox.Messages.Select(m => m.protoBody).Take(settleAt).Skip(startAt)
                .OfType<DragonTigerFightConfirmChipNtf>().Select(n => n.thisBottomGold).ToList();
            // Take(settleAt).Skip(startAt) keeps the messages from the round start up to just
            // before the settle, robots' bets included; each pool of each stake is valued with
            // Net, so -all is what the bank won.
            double all = roundBets.Sum(g => Net(EChipResultType.Dragon, g.dragonPoolGold, card.resultType) + Net(EChipResultType.Tiger, g.tigerPoolGold, card.resultType) + Net(EChipResultType.Tie, g.tiePoolGold, card.resultType));
            Assert.Equal(AfterBackWater(-all), settle.bankerWinGold, 6);
            // with a robot bank, the game's gold pool takes what the one real player lost (gives what it won)
            if (robotBanker)
            {
                // The expected pool change is -net of the one real player alone: a net of +2 takes
                // 2 out of the pool.
                await Eventually(async () => Math.Abs((await global.GetDragonTigerFightGoldInfo()).currentGold - (poolBefore - net)) < 1e-6);
            }
            await room.OnClientLeaveRoom(id);
        }

        /// <summary>Where the first message of type T after position start stands in the inbox, waiting for it.</summary>
        private static async Task<(int index, T body)> After<T>(Inbox inbox, int start, Func<T, bool> match = null, int seconds = 50) where T : ProtoBody
        {
            // Polls every 50 ms, seconds × 20 times, rescanning from index start on each pass; the
            // index returned lets a later call begin after this message, and TimeoutException is
            // thrown if nothing matches in time.
            for (int i = 0; i < seconds * 20; i++)
            {
                // Copied to a list on each pass, since messages keep arriving while the scan runs.
                var bodies = inbox.Messages.Select(m => m.protoBody).ToList();
                for (int k = start; k < bodies.Count; k++)
                {
                    if (bodies[k] is T body && (match == null || match(body))) return (k, body);
                }
                await Task.Delay(50);
            }
            throw new TimeoutException($"no {typeof(T).Name} arrived");
        }

        [Fact]
        public async Task SeatsNeedSitDownGoldAndTheBankNeedsBankGold()
        {
            // Both players join the same center room: 1000 gold is enough to bank, while 10 is
            // below SitDownMinGold.
            var (rich, richInbox, room) = await Enter(1000);
            var (poor, poorInbox, _) = await Enter(10);
            var seat = ESeatPosition.None;
            // Takes the first free seat in enum order; the None check stops later seats from
            // overwriting the one found.
            foreach (var s in Enum.GetValues<ESeatPosition>())
            {
                if (seat == ESeatPosition.None && await room.HasSeat(s)) seat = s;
            }
            if (seat == ESeatPosition.None)
            {
                // the robots fill every seat: a richer player frees one, as the gateway lets it
                seat = (await room.GetRoomInfo(rich)).mapRoles.First(kv => kv.Value.roleid != poor).Key;
                // With every seat taken, the rich player frees one: IsBigSeatRoleGold must hold
                // for it over the occupant, and the kicked robot leaves the room altogether.
                var robot = await room.GetSeatHasRoleid(seat);
                Assert.True(await room.IsBigSeatRoleGold(rich, robot));
                await room.KickOneRoleFormSeats(robot, rich);
                Assert.True(await room.HasSeat(seat));
                Assert.DoesNotContain(robot, await room.RobotLst());
            }
            // The poor player sits although 10 is under SitDownMinGold; the seat is taken from it
            // at settlement.
            await room.OnClientSitDown(poor, seat);
            Assert.Equal(poor, await room.GetSeatHasRoleid(seat));
            // The seat change reaches the rich player as a refresh naming the poor one at that
            // seat.
            await richInbox.Wait<DragonTigerFightRefreshSeatNtf>(n => n.mapRoles.TryGetValue(seat, out var r) && r.roleid == poor);

            var (robbers, count) = await room.OnClientRobBanker(rich, 500, true);
            await room.OnClientRobBanker(poor, 10, true); // not above BankMinGold
            Assert.Contains(rich, robbers.Select(r => r.roleid));

            // the next round's banker is the rich one; under the bank, it is the last
            var (bankAt, bank) = await After<DragonTigerFightConfirmBankerNtf>(richInbox, 0, n => n.bankerInfo?.roleid == rich);
            // This confirmation's position bounds the later settle search to the rich player's
            // banking round.
            Assert.Equal(500.0, bank.bankerInfo.ropGold);
            await room.OnClientUnderBanker(rich);
            // Giving up the bank takes effect after the current round, so the rich player is still
            // banker right after the call.
            Assert.Equal(rich, await room.BankerId());

            // at a settle the poor player loses the seat
            Assert.Equal(DragonTigerFightKickSeatNtf.outSet.OutDateTime, (await poorInbox.Wait<DragonTigerFightKickSeatNtf>(seconds: 60)).outset);
            // OutDateTime is the reason given when settlement takes the seat; the wait allows 60
            // seconds.
            Assert.DoesNotContain(poor, await room.HasSeatRoleLst());

            // the bank's round pays the banker; the next round has another banker
            var (settleAt, settle) = await After<DragonTigerFightRoundSettleNtf>(richInbox, bankAt, null, 40);
            // The banker's balance moves by bankerWinGold alone: a bankerWinGold of 9.5 gives
            // 1009.5.
            await Eventually(async () => Math.Abs(await Gold(rich) - (1000 + settle.bankerWinGold)) < 1e-6);
            // The next confirmation after that settle names someone else, and never the poor
            // player, whose offer was too small.
            var (_, next) = await After<DragonTigerFightConfirmBankerNtf>(richInbox, settleAt, null, 20);
            Assert.NotEqual(rich, next.bankerInfo?.roleid);
            Assert.NotEqual(poor, await room.BankerId());
            await room.OnClientLeaveRoom(rich);
            await room.OnClientLeaveRoom(poor);
        }

        [Fact]
        public async Task LeaversGoAndTheCenterReplacesARobotThatLeft()
        {
            var (id, inbox, room) = await Enter(100);
            var uuid = await Center.GetOneRoomUuid();
            // Four more robots are registered directly, outside the shared task, so the home has
            // spares to hand out.
            await NewRobots(4);
            // away from the settle, where the room lets robots go by itself
            if (!(await room.IsWaitSelectState() && (await room.GetRoomInfo(id)).remainSecond > 5))
            {
                // Unless more than five seconds of betting time remain, the test waits for the
                // next round start before acting.
                await inbox.Wait<DragonTigerFightRoundStartNtf>(seconds: 50);
            }

            // a robot leaves as the room lets one go, and is reported: the center puts two to four robots of its kind in
            var before = await room.RobotLst();
            var seated = await room.HasSeatRoleLst();
            var bankerId = await room.BankerId();
            // A robot that is neither seated nor banker, so its departure leaves the seats and the
            // bank untouched.
            var robot = before.First(r => !seated.Contains(r) && r != bankerId);
            await room.OnClientLeaveRoom(robot);
            // The leave event is sent to the center directly, with this room's uuid and robot type
            // 2.
            await Center.HandleEventRobotLeaveRoom(new EventDragonTigerFightRobotLeaveRoom { lstRoleIds = { robot }, roomUuid = uuid, robotType = 2, currentCount = 0 });
            await Eventually(async () => (await room.RobotLst()).Count > before.Count);
            // The robots present now, minus the earlier ones that stayed; the departed robot is
            // left out of the subtraction base, so a reused id still counts as added.
            var added = (await room.RobotLst()).Except(before.Where(r => r != robot)).ToList();
            Assert.InRange(added.Count, 2, 4);
            Assert.True(await Client.GetGrain<IRobotHomeGrain>(0).ContainAll(added));

            await room.OnClientLeaveRoom(id);
            Assert.DoesNotContain(id, await room.NoSeatRoleLst());
            // Leaving the room leaves the player grain in its play state.
            Assert.True(await Client.GetGrain<IPlayerGrain>(id.ToString()).IsInPlayState());
        }

        [Fact]
        public void DrawGivesTheHigherNumberTheWinAndEqualNumbersATie()
        {
            // The result rule needs no cluster, so the room gets a null client.
            var room = new DragonTigerFightRoom(null);
            Assert.Equal((1u, 1u, 13u), (DragonTigerFightHelp.CardNumber(1), DragonTigerFightHelp.CardNumber(4), DragonTigerFightHelp.CardNumber(52)));
            for (uint d = 1; d <= 52; d++)
            {
                for (uint t = 1; t <= 52; t++)
                {
                    // The same card drawn for both sides is expected to give None; every other
                    // pair must agree with Draw.
                    var expected = d == t ? EChipResultType.None : Draw(d, t);
                    Assert.Equal(expected, room.GetDragonTigerFightResultType(d, t));
                }
            }
            // 5 and 8 are both 2s, so equal numbers tie; 4 is an ace, which loses to a 2.
            Assert.Equal(EChipResultType.HeAnd, room.GetDragonTigerFightResultType(5, 8));   // two 2s
            Assert.Equal(EChipResultType.TigerWin, room.GetDragonTigerFightResultType(4, 5)); // A against 2
        }

        [Theory]
        [InlineData(EChipResultType.DragonWin)]
        [InlineData(EChipResultType.TigerWin)]
        [InlineData(EChipResultType.HeAnd)]
        public async Task SettleMovesGoldBetweenBettorsAndBankerByTheOdds(EChipResultType result)
        {
            // A room object rather than a grain; given the cluster client, its settlement is
            // expected to change the players' attribute-grain balances.
            var room = new DragonTigerFightRoom(Client);
            var banker = (await Player(1000)).id;
            var bettors = new[] { (EChipResultType.Dragon, 10.0), (EChipResultType.Tiger, 10.0), (EChipResultType.Tie, 2.0) };
            var ids = new List<ulong>();
            // The banker covers with ropGold 1000; its own bet is refused, so only the three
            // bettors' stakes reach the pools.
            room.AddRole(banker, "b", "", 1000, ERoleSex.Man, false, eRobotType.None).ropGold = 1000;
            room.roundInfo.bankerId = banker;
            foreach (var (kind, chip) in bettors)
            {
                var id = (await Player(100)).id;
                ids.Add(id);
                room.AddRole(id, "p", "", 100, ERoleSex.Man, false, eRobotType.None);
                room.OnClientConfirmChip(id, chip, kind);
            }
            room.OnClientConfirmChip(banker, 1, EChipResultType.Dragon); // the banker does not bet
            Assert.Equal((10.0, 10.0, 2.0), (room.roundInfo.goldPool.dragonPoolGold, room.roundInfo.goldPool.tigerPoolGold, room.roundInfo.goldPool.tiePoolGold));

            // The result is set directly, with no draw, so each theory case settles a fixed
            // outcome.
            room.roundInfo.settleInfo.resultType = result;
            room.SettleOneRound();
            double total = 0;
            for (int i = 0; i < ids.Count; i++)
            {
                double net = Net(bettors[i].Item1, bettors[i].Item2, result);
                total += net;
                var id = ids[i];
                // Each bettor ends at 100 plus its taxed net: a net of -5 leaves 95.
                await Eventually(async () => Math.Abs(await Gold(id) - (100 + AfterBackWater(net))) < 1e-6);
            }
            // The banker takes the negated total, taxed only when positive: a total of -3 gives
            // 1000 + 2.85.
            await Eventually(async () => Math.Abs(await Gold(banker) - (1000 + AfterBackWater(-total))) < 1e-6);
            Assert.Equal(AfterBackWater(-total), room.roundInfo.bankerChangeGold, 6);
        }

        [Fact]
        public async Task BankCoversTheBetsAndGoesToTheRichestRobberAboveBankMinGold()
        {
            var room = new DragonTigerFightRoom(Client);
            var (a, _) = await Player(1000);
            var (b, _) = await Player(1000);
            room.AddRole(a, "a", "", 1000, ERoleSex.Man, false, eRobotType.None);
            room.AddRole(b, "b", "", 1000, ERoleSex.Man, false, eRobotType.None);

            // An offer of exactly BankMinGold, 100, is refused, so the next round starts with no
            // banker (0).
            room.OnClientRobBanker(a, BankMinGold, false); // not above BankMinGold
            room.StartNewRound();
            Assert.Equal(0UL, room.BankerId);
            // With no banker, no bet can be covered.
            Assert.False(room.BankGoldEnough(EChipResultType.Dragon, 1)); // no bank, no bets

            // a offers 300 and b 200; the new round picks a, the larger offer, and a's true flag
            // keeps it banker the round after without a new offer.
            room.OnClientRobBanker(a, 300, true);
            room.OnClientRobBanker(b, 200, false);
            room.StartNewRound();
            Assert.Equal(a, room.BankerId);
            room.StartNewRound(); // a robs on by itself
            Assert.Equal(a, room.BankerId);

            // the bank covers a side up to its gold plus the other pools, the tie up to an eighth of that
            Assert.True(room.BankGoldEnough(EChipResultType.Dragon, 300));
            // The cover is ropGold plus the other pools, minus the same pool: 300 for dragon or
            // for tiger.
            Assert.False(room.BankGoldEnough(EChipResultType.Tiger, 301));
            // A tie may take an eighth of the cover: 300 / 8 = 37.5.
            Assert.True(room.BankGoldEnough(EChipResultType.Tie, 37.5));
            Assert.False(room.BankGoldEnough(EChipResultType.Tie, 37.6));
            // 100 on tiger raises the dragon limit to 300 + 100 = 400.
            room.roundInfo.AddGoldPool(EChipResultType.Tiger, 100);
            Assert.True(room.BankGoldEnough(EChipResultType.Dragon, 400));
            Assert.False(room.BankGoldEnough(EChipResultType.Dragon, 401));

            // After giving up the bank and starting a new round, nobody holds the bank; b's
            // earlier 200 offer does not make it banker.
            room.OnClientUnderBanker(a);
            room.StartNewRound();
            Assert.Equal(0UL, room.BankerId);
        }
    }
}
