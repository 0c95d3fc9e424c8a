/*
 * Runs one invite race as an Orleans grain whose state is saved as protobuf bytes in Redis under
 * its race uuid. InitInviteRace stores the schedule and config. Once the open time passes, a
 * one-second timer calls StartRace, which brings in robots, checks each entry into race state and
 * starts rounds through RaceRoomHelp. Room results arrive in HandleEventRaceRoundSettle, each
 * player counted once per round, and a new round starts when every result is in. When at most one
 * player is left, RaceSettle records the champion, and LeaveRace releases robots and players and
 * deletes the saved state; HandleAccidentClose takes the same exit without a champion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using Event;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.GameBox.Race;
using Protocols.gm;
using Protocols.versus;
using ProtoBuf;
using Redis;
using StaticData;
using Utility;

namespace Race
{
    /// <summary>
    /// An invite race. At its open time it takes its robots from the robot home, and its players meet two by two in rooms
    /// of the race's game, round after round; a loser is out (a player left over has a bye) until one is left.
    /// Then the race settles: it leaves the invite center and the race record, the robots go home, the players leave race state.
    /// </summary>
    public class InviteRaceGrain : Grain, IInviteRace
    {
        /// <summary>
        /// IsClose has no protobuf tag, so it lives only in this activation. It stops further saves
        /// and lets the timer deactivate the grain.
        /// </summary>
        [ProtoContract]
        class GrainState
        {
            [ProtoMember(1)]
            public ulong raceUuid = 0;
            [ProtoMember(2)]
            public uint raceId = 0;
            [ProtoMember(3)]
            public DateTime openTime = DateTime.MinValue;
            [ProtoMember(4)]
            public int robotExpectCount = 0;
            [ProtoMember(5)]
            public int robotDifficulty = 0;
            [ProtoMember(6)]
            public GroupRaceConfigItem RaceConfigItem = new GroupRaceConfigItem();
            [ProtoMember(7)]
            public InviteRaceRank rank = new InviteRaceRank();
            [ProtoMember(8)]
            public bool bOpen = false;
            [ProtoMember(9)]
            public int round = 0;
            /// <summary>
            /// Players whose result for the current round has arrived; cleared at each round start.
            /// </summary>
            [ProtoMember(10)]
            public HashSet<ulong> setRoundSettled = new HashSet<ulong>();
            public bool IsClose = false;

            /// <summary>
            /// Whole seconds left until opening, truncated, so 90.7 s gives 90; it is 0 once
            /// openTime has passed. Uses local time, like the timer's check against openTime.
            /// </summary>
            public int RemainSecond => openTime > DateTime.Now ? (int)(openTime - DateTime.Now).TotalSeconds : 0;
        }

        private readonly IRedisServiceClient redisDb;
        private readonly GrainState State;
        private ILogger logger;

        public InviteRaceGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<InviteRaceGrain>();
            State = new GrainState();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            var data = await redisDb.Loadbinary(RedisName.invite_race_ + this.GetPrimaryKeyString());
            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
            // Ticks every second while the grain is active. This timer is what opens the race, so
            // the grain has to be active at its open time for the race to start.
            this.RegisterTimer(HanlderTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        }

        void SaveDb()
        {
            // No save happens before init (uuid 0) or after DelDb, so a late step cannot write a
            // closed race back.
            if (State.raceUuid == 0 || State.IsClose)
            {
                return;
            }
            State.SerializeToBinary(out byte[] content);
            Task t = redisDb.SaveBinary(RedisName.invite_race_ + State.raceUuid.ToString(), content);
        }

        void DelDb()
        {
            Task t = redisDb.KeyDelete(RedisName.invite_race_ + State.raceUuid.ToString());
            // Marks the race closed even though the delete is not awaited; the next timer tick
            // deactivates the grain.
            State.IsClose = true;
        }

        private Task HanlderTimer(object o)
        {
            if (State.IsClose)
            {
                DeactivateOnIdle();
                return Task.CompletedTask;
            }
            // raceUuid 0 means InitInviteRace has not run, and bOpen keeps a race from starting
            // twice.
            if (!State.bOpen && State.raceUuid != 0 && DateTime.Now >= State.openTime)
            {
                return StartRace();
            }
            return Task.CompletedTask;
        }

        public Task InitInviteRace(ulong raceUuid, DateTime openTime, uint raceId, int robotExpectCount, int robotDifficulty)
        {
            State.raceUuid = raceUuid;
            State.openTime = openTime;
            State.raceId = raceId;
            State.robotExpectCount = robotExpectCount;
            State.robotDifficulty = robotDifficulty;
            // An unknown race id keeps the default GroupRaceConfigItem, so the game type, sign
            // cost and name stay at their defaults.
            var item = StaticDataMgr.GetInstance().cupInviteConfig.GetConfig(raceId);
            if (item != null)
            {
                State.RaceConfigItem = item;
            }
            SaveDb();
            return Task.CompletedTask;
        }

        public Task<DateTime> GetOpenTime()
        {
            return Task.FromResult(State.openTime);
        }

        public Task<bool> IsOpen()
        {
            return Task.FromResult(State.bOpen);
        }

        public Task<stRaceItem> GetRaceItem()
        {
            return Task.FromResult(NewRaceItem());
        }

        public Task<stRaceItem> GetInviteRaceItem(bool bGameAll, EGameType gameType, bool bSignUpAll, double signUpCost)
        {
            stRaceItem item = null;
            // Returns null for a race that is already open or that fails a filter; bGameAll or
            // bSignUpAll set to true skips that filter. For example, bGameAll false with gameType
            // LinkPk on a LandlordPk race gives null. The cost test is exact double equality.
            if (State.bOpen
                || (!bGameAll && State.RaceConfigItem.gameType != gameType)
                || (!bSignUpAll && State.RaceConfigItem.signCost != signUpCost))
            {
                return Task.FromResult(item);
            }
            return Task.FromResult(NewRaceItem());
        }

        stRaceItem NewRaceItem()
        {
            // playerCount is lstRanks as it stands at the call, kicked-out entries included.
            return new stRaceItem()
            {
                raceType = ERaceType.eInviteRace,
                raceId = State.raceId,
                raceUuid = State.raceUuid,
                playerCount = State.rank.lstRanks.Count,
                time = State.openTime,
                remainSecond = State.RemainSecond,
                founderName = "系统",
                bOpen = State.bOpen,
            };
        }

        public Task<stRaceRecordItem> GetRaceRecordItem()
        {
            // robotCount reports the expected number, not how many robots RandomRobot actually
            // returned.
            return Task.FromResult(new stRaceRecordItem()
            {
                raceUuid = State.raceUuid,
                raceId = State.raceId,
                raceName = State.RaceConfigItem.raceName,
                gameType = State.RaceConfigItem.gameType,
                openTime = State.openTime,
                playerCount = State.rank.lstRanks.Count,
                robotCount = State.robotExpectCount,
            });
        }

        async Task StartRace()
        {
            // Set before the first await, so ticks that land while the start is under way do not
            // start the race again.
            State.bOpen = true;
            // Robots come from the robot home and are added to the rank; LeaveRace hands them
            // back.
            var lstRobots = await GrainFactory.GetGrain<IRobotHomeGrain>(0).RandomRobot(State.robotExpectCount);
            foreach (var robot in lstRobots)
            {
                State.rank.AddPlayer(robot, true);
            }
            foreach (var item in State.rank.lstRanks)
            {
                var player = GrainFactory.GetGrain<IPlayerGrain>(item.playerId.ToString());
                // Every entry, robots included, has to enter race state for this race. An entry
                // that cannot is kicked out and takes no part in any round.
                item.bKickOut = !await player.CheckAndEnterRaceState(ERaceType.eInviteRace, State.raceUuid, State.RaceConfigItem.gameType);
                item.isRoundPlayer = !item.bKickOut;
            }
            var raceStart = new EventRaceStart()
            {
                raceType = ERaceType.eInviteRace,
                raceUuid = State.raceUuid,
                raceName = State.RaceConfigItem.raceName,
                gameType = State.RaceConfigItem.gameType,
            };
            await GrainFactory.GetGrain<IRaceRecord>(0).HandleEventRaceStart(raceStart);
            // The first round may settle the race at once if one or no entry got into race state.
            await StartRound();
        }

        async Task StartRound()
        {
            // With one round player left, that player is the champion; with none, RaceSettle finds
            // champion 0.
            if (State.rank.roundRacePlayers.Count <= 1)
            {
                await RaceSettle();
                return;
            }
            State.round++;
            State.setRoundSettled.Clear();
            SaveDb();
            ulong byePlayerId = await RaceRoomHelp.StartRound(GrainFactory, State.RaceConfigItem.gameType, ERaceType.eInviteRace, State.raceUuid, State.rank.roundRaceItems);
            if (byePlayerId != 0)
            {
                // A bye counts as a win. For example, with 3 players there is one room and one
                // bye, so the next round has two players.
                await HandlePlayerSettle(byePlayerId, true);
            }
        }

        public async Task HandleEventRaceRoundSettle(EventRaceRoundSettle ev)
        {
            // Events of other race types, and events that reach a closed race, are ignored.
            if (ev.raceType != ERaceType.eInviteRace || State.IsClose)
            {
                return;
            }
            // losers first, as a group race settles
            foreach (var item in ev.playerInfoLst.OrderBy(item => item.bWin))
            {
                // Each result is awaited in turn, because the last result of a round starts the
                // next round.
                await HandlePlayerSettle(item.playerid, item.bWin);
            }
        }

        Task HandlePlayerSettle(ulong playerId, bool bWin)
        {
            var item = State.rank.roundRaceItems.Find(x => x.playerId == playerId);
            // Unknown ids and second results in the same round are dropped.
            if (item == null || !State.setRoundSettled.Add(playerId))
            {
                return Task.CompletedTask;
            }
            if (bWin)
            {
                item.score++;
            }
            else
            {
                // Every loss knocks the player out; this race has no scoring mode.
                item.isRoundPlayer = false;
            }
            // Players knocked out this round still count because they have settled, so the round
            // ends only when everyone still in or just out has reported.
            var lstRoundPlayers = State.rank.lstRanks.Where(x => x.isRoundPlayer || State.setRoundSettled.Contains(x.playerId));
            if (lstRoundPlayers.Any(x => !State.setRoundSettled.Contains(x.playerId)))
            {
                SaveDb();
                return Task.CompletedTask;
            }
            // StartRound itself settles the race once one player is left.
            return StartRound();
        }

        async Task RaceSettle()
        {
            // The first remaining player is the champion, or 0 if none; 0 skips the champion
            // record.
            var champion = State.rank.roundRacePlayers.FirstOrDefault();
            logger.LogInformation($"[InviteRaceGrain] race {State.raceUuid} settled after {State.round} rounds, champion {champion}");
            if (champion != 0)
            {
                await GrainFactory.GetGrain<IInviteChampionRecord>(0).AddRecord(new stInviteRaceChampionItem { uuid = State.raceUuid.ToString(), playerId = champion, raceId = State.raceId, time = DateTime.Now });
            }
            // The race comes off the invite center first, then the race record gets the settle
            // event, then robots and players are released.
            await GrainFactory.GetGrain<IInviteRaceCenter>(0).DelRace(State.raceUuid);
            await GrainFactory.GetGrain<IRaceRecord>(0).HandleEventRaceSettle(new EventRaceSettle { raceType = ERaceType.eInviteRace, raceUuid = State.raceUuid });
            await LeaveRace();
        }

        public async Task HandleAccidentClose()
        {
            // No champion record and no race-settle event here; the race is only removed and its
            // players released.
            await GrainFactory.GetGrain<IInviteRaceCenter>(0).DelRace(State.raceUuid);
            await LeaveRace();
        }

        /// <summary>The robots go home, the players leave race state and the race's saved state goes.</summary>
        async Task LeaveRace()
        {
            // Only entries flagged bRobot go back to the robot home. Every entry, kicked-out ones
            // too, then leaves race state.
            await GrainFactory.GetGrain<IRobotHomeGrain>(0).ReturnRobots(State.rank.lstRanks.Where(item => item.bRobot).Select(item => item.playerId).ToList());
            await RaceRoomHelp.LeaveRace(GrainFactory, ERaceType.eInviteRace, State.raceUuid, State.rank.lstRanks);
            // DelDb runs last, so the saved state stays until every player has been released.
            DelDb();
        }
    }
}
