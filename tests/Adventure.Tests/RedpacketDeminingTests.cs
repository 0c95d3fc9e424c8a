/*
 * Tests the red packet demining game against a running test cluster, plus one test that drives a
 * room object directly without grains. MatchRoom first stocks the robot home, then asks the center
 * grain for the match's room and waits until that room grain exists. NewPlayerWithGold sets a
 * player's gold to an exact balance, and GoldBecomes polls until the balance reaches a value,
 * because gold changes arrive asynchronously. The tests cover entering a room, sending and
 * cancelling packets, robbing and settling a round with its gold and records, leaving and robot
 * turnover, and how a packet is split into cents.
 */
using GameLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using Orleans;
using Protocols;
using Protocols.RedpacketDemining;
using RedpacketDemining;
using Xunit;

namespace Adventure.Tests
{
    public class RedpacketDeminingTests : ClusterTestBase
    {
        public RedpacketDeminingTests(ClusterFixture fixture) : base(fixture) { }

        // redpacketdeminingConfig.json (match 2401 and 2402: 5 robbers a packet, a mine pays 1.5 times the packet) and xmlData.xml
        private const int Robbers = 5;
        /// <summary>
        /// Only income deductions use these rates: a share of 4 that misses the mine nets 4 * (1 -
        /// 0.05 - 0.02) = 3.72.
        /// </summary>
        private const double Scale = 1.5, BackWaterPercent = 0.05, JackpotBackPercent = 0.02;

        /// <summary>
        /// All count players are created concurrently, and their account ids come back in the order
        /// of the range.
        /// </summary>
        private async Task<List<ulong>> NewRobots(int count) =>
            (await Task.WhenAll(Enumerable.Range(0, count).Select(async _ => await (await NewPlayer("robot")).GetAccountId()))).ToList();

        /// <summary>The center's room of the match, with enough free robots for it (at most 20 + 20).</summary>
        private async Task<IRedpacketDeminingRoomGrain> MatchRoom(uint matchId)
        {
            // The robots must be in the robot home before the center picks a room, so that the
            // room can fill itself with them; 45 leaves a margin over the 40 asked for.
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(await NewRobots(45));
            var roomUuid = await Client.GetGrain<IRedpacketDeminingCenter>(0).GetOneRoomUuid(matchId);
            var room = Client.GetGrain<IRedpacketDeminingRoomGrain>(roomUuid.ToString());
            // The room grain may still be setting up after the center hands out its uuid, so the
            // test polls until IsNull turns false.
            await Eventually(async () => !await room.IsNull());
            return room;
        }

        private async Task<(IPlayerGrain player, ulong id)> NewPlayerWithGold(double gold)
        {
            var player = await NewPlayer();
            var id = await player.GetAccountId();
            var attribute = Client.GetGrain<IPlayerAttributeGrain>(id.ToString());
            // AddTusd takes a change, not a balance, so adding the difference sets the balance
            // exactly: a balance of 30 gets +70 to reach 100.
            await attribute.AddTusd(gold - await attribute.GetTusd(), ETusdChangeType.None);
            return (player, id);
        }

        private Task<double> Gold(ulong id) => Client.GetGrain<IPlayerAttributeGrain>(id.ToString()).GetTusd();

        /// <summary>
        /// Gold is a double, so it is compared within 1e-6 rather than for equality.
        /// </summary>
        private async Task GoldBecomes(ulong id, double gold) =>
            await Eventually(async () => Math.Abs(await Gold(id) - gold) < 1e-6);

        [Fact]
        public async Task EnterFindsTheMatchsRoomWithRobotsSendingPackets()
        {
            var room = await MatchRoom(2401);
            // Asking the center again for the same match gives the same room.
            Assert.Equal(room.GetPrimaryKeyString(), (await Client.GetGrain<IRedpacketDeminingCenter>(0).GetOneRoomUuid(2401)).ToString());
            var (player, id) = await NewPlayerWithGold(100);
            await room.AddRole(await player.GetRoomRoleItem());

            var info = await room.GetRoomInfo(id);
            Assert.Equal(id, info.selfInfo.roleid);
            Assert.Equal(100, info.selfInfo.currency);
            Assert.Equal(ERoomType.redpacketDemining, info.roomType);
            Assert.Equal(2401u, info.roomConfig.matchId);
            Assert.Equal(Robbers, info.roomConfig.redpacketCount);
            Assert.Equal(Scale, info.roomConfig.scale);
            var robots = await room.RobotLst();
            Assert.InRange(robots.Count, 25, 40);
            // The current packet may belong to nobody until a robot has sent one, so the test
            // waits for a robot sender.
            await Eventually(async () => robots.Contains((await room.GetCurrentRobRedpacket()).senderPlayerId));
        }

        [Fact]
        public async Task PlayerSendsPacketsWithinItsGoldAndCancelsThemWhileTheyWait()
        {
            var room = await MatchRoom(2401);
            var (player, id) = await NewPlayerWithGold(100);
            var inbox = await Listen(player);
            await room.AddRole(await player.GetRoomRoleItem());

            await room.OnClientSendRedpacket(id, 60, 2, 3); // 120 is more than the player has
            // A packet of zero gold and a send of zero packets are refused as well.
            await room.OnClientSendRedpacket(id, 0, 1, 3);
            await room.OnClientSendRedpacket(id, 10, 0, 3);
            // None of the three refused sends made a packet or took gold.
            Assert.Empty(await room.GetPlayerSendRedpacketLst(id));
            Assert.Equal(100, await Gold(id));

            // The arguments are the gold per packet, the packet count and the mine digit: three
            // packets of 10 cost 30, leaving 70.
            await room.OnClientSendRedpacket(id, 10, 3, 7);
            var sent = await room.GetPlayerSendRedpacketLst(id);
            Assert.Equal(3, sent.Count);
            Assert.All(sent, p => Assert.True(p.totalCurrency == 10 && p.mineCode == 7 && p.totalCount == Robbers && !p.isSystemPacket));
            await inbox.Wait<RedpacketDeminingRedpacketUpdateNtf>(ntf => ntf.redpacketList.Count(p => p.senderPlayerId == id) == 3);
            await GoldBecomes(id, 70);

            // Cancelling two waiting packets returns their 20, so 70 becomes 90, and only the
            // third packet stays listed.
            await room.OnClientCancelSendRedpacket(id, sent.Take(2).Select(p => p.redpacketUuid).ToList());
            Assert.Equal(new[] { sent[2].redpacketUuid }, (await room.GetPlayerSendRedpacketLst(id)).Select(p => p.redpacketUuid));
            await GoldBecomes(id, 90);
        }

        [Fact]
        public async Task RobbersSplitThePacketAndAMineHitPaysTheSender()
        {
            var room = await MatchRoom(2402);
            var (robber, robberId) = await NewPlayerWithGold(100);
            var (sender, senderId) = await NewPlayerWithGold(100);
            var inbox = await Listen(robber);
            await room.AddRole(await robber.GetRoomRoleItem());
            await room.AddRole(await sender.GetRoomRoleItem());
            // One packet of 20 with mine digit 3 takes 20 of the sender's 100.
            await room.OnClientSendRedpacket(senderId, 20, 1, 3);
            await GoldBecomes(senderId, 80);

            // the robber robs the sender's packet, once however often it tries, as soon as its round starts
            int settlesBefore = 0;
            // Each pass waits for a new round-start notice, counted by how many have arrived, and
            // skips rounds whose current packet comes from a robot; settlesBefore is read before
            // robbing so that the settlement for this round can be found by its index.
            for (int starts = 0; ; )
            {
                await inbox.Wait<RedpacketDeminingStartRobRedpacketNtf>(_ => inbox.All<RedpacketDeminingStartRobRedpacketNtf>().Length > starts, 60);
                starts = inbox.All<RedpacketDeminingStartRobRedpacketNtf>().Length;
                if ((await room.GetCurrentRobRedpacket()).senderPlayerId != senderId) continue;
                settlesBefore = inbox.All<RedpacketDeminingRobRedpacketSettleNtf>().Length;
                // The second rob is a repeat, and the records below check that it counts only
                // once.
                await room.OnClientRobRedpacket(robberId);
                await room.OnClientRobRedpacket(robberId);
                Assert.True(await room.PlayerIsRobedCurPacket(robberId));
                break;
            }
            // The settlement that follows the rob is the first notice past settlesBefore.
            await inbox.Wait<RedpacketDeminingRobRedpacketSettleNtf>(_ => inbox.All<RedpacketDeminingRobRedpacketSettleNtf>().Length > settlesBefore, 20);
            var settle = inbox.All<RedpacketDeminingRobRedpacketSettleNtf>()[settlesBefore];

            // All five robber slots are filled, and their shares add up to the 20 of the packet.
            Assert.Equal(Robbers, settle.settleList.Count);
            Assert.Equal(20, settle.settleList.Sum(s => s.robRedpacketValue), 6);
            // A share hits the mine only when its cent digit is 3: 4.23 gives 423 % 10 = 3.
            Assert.All(settle.settleList, s => Assert.True(!s.isGetMine || Math.Round(s.robRedpacketValue * 100) % 10 == 3));
            Assert.Equal(settle.settleList.Max(s => s.robRedpacketValue), settle.settleList.Single(s => s.isLuckyKing).robRedpacketValue);

            // the robber: its share less back water and the award pool's part, or the share less 1.5 times the packet on a mine
            var mine = settle.settleList.Single(s => s.roleId == robberId);
            // Example: a mine hit on 4.23 gives 4.23 - 30 = -25.77; a miss on 4 gives 3.72.
            Assert.Equal(mine.isGetMine ? mine.robRedpacketValue - 20 * Scale : mine.robRedpacketValue * (1 - BackWaterPercent - JackpotBackPercent), mine.playerActualIncome, 6);
            // Wealth-god awards paid to the robber go into its gold on top of its income.
            double wealthGod = inbox.All<RedpacketDeminingCaiShenJiangLinNtf>().Where(n => n.awardRoleId == robberId).Sum(n => n.awardValue);
            await GoldBecomes(robberId, 100 + mine.playerActualIncome + wealthGod);

            // the sender gets what the mine hits pay, less the packet; its gold changes as the settlement says
            double minePay = settle.settleList.Where(s => s.playerActualIncome < 0).Sum(s => -s.playerActualIncome);
            // With one hit of -25.77, banker = 25.77 - 20 = 5.77, and after deductions 5.77 * 0.93
            // = 5.3661; with no hit, banker is -20 and is taken as it is.
            double banker = minePay - 20;
            Assert.Equal(banker > 0 ? banker * (1 - BackWaterPercent - JackpotBackPercent) : banker, settle.bankerGoldChange, 6);
            // The 20 taken at the send is part of bankerGoldChange, so the balance is measured
            // from the 100 held before sending: with no hit it ends at 80.
            await GoldBecomes(senderId, 100 + settle.bankerGoldChange);

            // the rob records of the player grain
            var records = Client.GetGrain<IPlayerRedpacketDeminingGrain>(robberId.ToString());
            // The records are written asynchronously; a robCount of 1 also shows that the doubled
            // rob was counted once.
            await Eventually(async () => (await records.GetPlayerRobInfo(2402)).robCount == 1);
            var robInfo = await records.GetPlayerRobInfo(2402);
            Assert.Equal(mine.isGetMine ? 0 : 1, robInfo.eludeMineCount);
            Assert.Equal(mine.robRedpacketValue, robInfo.robCurrency, 6);
            var packet = (await records.GetPlayerRobRedpacketRecord(2402)).Single();
            Assert.Equal(senderId, packet.senderPlayerId);
            Assert.Equal(mine.robRedpacketValue, packet.robRecordList.Single(r => r.robRoleid == robberId).robCurrency, 6);
        }

        [Fact]
        public async Task LeavingPlayersCannotRobAndCrowdingRobotsAreSentAway()
        {
            var room = await MatchRoom(2403);
            var (player, id) = await NewPlayerWithGold(100);
            await room.AddRole(await player.GetRoomRoleItem());
            // A player that has left the room cannot rob afterwards.
            await room.OnClientLeaveRoom(id);
            await room.OnClientRobRedpacket(id);
            Assert.False(await room.PlayerIsRobedCurPacket(id));

            // more than 20 low-gold robots: after a settlement four of them leave, the center is told
            var extra = await NewRobots(21);
            foreach (var robot in extra)
            {
                var item = await Client.GetGrain<IPlayerGrain>(robot.ToString()).GetRoomRoleItem();
                item.bInRobotHome = true;
                await room.AddRobot(item, 1);
            }
            // Polls every 500 ms for up to 90 tries, about 45 seconds, until at least one extra
            // robot has gone.
            for (int i = 0; i < 90 && (await room.RobotLst()).Intersect(extra).Count() == extra.Count; i++)
            {
                await Task.Delay(500);
            }
            Assert.True((await room.RobotLst()).Intersect(extra).Count() < extra.Count);

            // the center adds robots of the type that left when few are left
            await Client.GetGrain<IRobotHomeGrain>(0).AddRobots(await NewRobots(5));
            var before = await room.RobotLst();
            // The event reports that no type-1 robots are left, which makes the center top the
            // room up from the five fresh robots in the robot home.
            var ev = new EventRedpacketDeminingRobotLeaveRoom { roomUuid = ulong.Parse(room.GetPrimaryKeyString()), robotType = 1, currentCount = 0, roomMatchId = 2403 };
            await Client.GetGrain<IRedpacketDeminingCenter>(0).HandleEventRedpacketDeminingRobotLeaveRoom(ev);
            await Eventually(async () => (await room.RobotLst()).Except(before).Count() >= 2);
        }

        [Fact]
        public async Task APacketSplitsIntoCentsAndTheMineDigitFindsTheMineHit()
        {
            // One robot is the sender and the other five are the robbers.
            var robots = await NewRobots(Robbers + 1);
            var room = new RedpacketDeminingRoom { roomUuid = 1 };
            room.config.matchId = 2401;
            room.config.redpacketCount = Robbers;
            room.config.scale = Scale;
            foreach (var robot in robots)
            {
                room.AddRole(robot, "robot", "", 100, ERoleSex.Man, true, 3);
            }

            for (int round = 0; round < 30; round++)
            {
                // Clearing the waiting list and the round info lets each pass act as a fresh round
                // on the same room.
                room.waitRobRedpacketList.Clear();
                room.roundInfo.Clear();
                // 7.77 is 777 cents, and the mine digit runs through 0 to 9 three times over the
                // 30 rounds.
                var packet = new stDeminingRedpacketItem { redpacketUuid = "p" + round, senderPlayerId = robots[0], totalCurrency = 7.77, totalCount = Robbers, mineCode = round % 10, scale = Scale, isSystemPacket = true };
                room.roundInfo.currentRobRedPacket = packet;
                room.roundInfo.roomPlayState = ERoomPlayState.WaitRob;
                foreach (var robot in robots.Skip(1))
                {
                    room.HandlerRobRedpacket(robot, true);
                }
                await room.SettleOneRound();

                var shares = packet.robRecordList;
                Assert.True(packet.isRob);
                Assert.Equal(robots.Skip(1).OrderBy(r => r), shares.Select(s => s.robRoleid).OrderBy(r => r));
                // The shares add up to exactly 777 cents, and each share is at least one cent.
                Assert.Equal(777, shares.Sum(s => (int)Math.Round(s.robCurrency * 100)));
                Assert.All(shares, s => Assert.True(s.robCurrency >= 0.01));
                Assert.All(shares.Where(s => s.isGetMine), s => Assert.Equal(round % 10, (int)Math.Round(s.robCurrency * 100) % 10));
                // The mine flag follows the cent digit exactly: with mine 0, a share of 1.50 must
                // be flagged, and with no such share no share may be flagged.
                Assert.Equal(shares.Any(s => (int)Math.Round(s.robCurrency * 100) % 10 == round % 10), shares.Any(s => s.isGetMine));
            }
        }
    }
}
