/*
 * Runs one team of a group race as an Orleans grain whose state is saved as protobuf bytes in
 * Redis. Init stores the players and StartRace begins round one, and the two can arrive in either
 * order. StartRound pairs players through RaceRoomHelp, and results come back through
 * HandlePlayerSettle or HandlePlayerSettleByScore. Each result is counted once per round in
 * setRoundSettled, and CheckRoundOver then waits, starts the next round, or marks the team
 * finished and releases its players. State is written back after each of these steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureService;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using Protocols;
using Protocols.GameBox.Race;
using ProtoBuf;
using Redis;
using StaticData;

namespace Race
{
    /// <summary>
    /// A team of a group race. Each round its players still in the race meet two by two in rooms of the race's game
    /// (a player left over has a bye and wins). By round losing (eGuessNumber) a loser is out and the rounds go on until
    /// one player is left; by score (eFrequency) the players add up their scores over one round. Then the team is finished.
    /// </summary>
    public class GroupRaceTeamGrain : Grain, IGroupRaceTeam
    {
        /// <summary>
        /// Saved as protobuf. bStartPending has no tag, so it lives only in this activation, and a
        /// start that is waiting for Init is lost if the grain deactivates first.
        /// </summary>
        [ProtoContract]
        class GrainState
        {
            [ProtoMember(1)]
            public string teamUuid = "";
            [ProtoMember(2)]
            public uint raceId = 0;
            [ProtoMember(3)]
            public ulong raceUuid = 0;
            [ProtoMember(4)]
            public EOutType outType = EOutType.eNull;
            [ProtoMember(5)]
            public GroupRaceRank rank = new GroupRaceRank();
            [ProtoMember(6)]
            public int round = 0;
            /// <summary>
            /// Ids of players whose result for the current round has arrived. It is cleared at each
            /// round start and used to drop a second result for the same player.
            /// </summary>
            [ProtoMember(7)]
            public HashSet<ulong> setRoundSettled = new HashSet<ulong>();
            [ProtoMember(8)]
            public bool bFinish = false;
            public bool bStartPending = false;
        }

        private readonly IRedisServiceClient redisDb;
        private readonly GrainState State;
        private ILogger logger;

        public GroupRaceTeamGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisServiceClient, ILoggerFactory loggerFactory)
        {
            redisDb = redisServiceClient;
            logger = loggerFactory.CreateLogger<GroupRaceTeamGrain>();
            State = new GrainState();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            // Loads by the grain's key, while SaveDb writes under State.teamUuid, so the two match
            // only when the grain is keyed by its team uuid. When no bytes are found, the fresh
            // state stays.
            var data = await redisDb.Loadbinary(RedisName.group_race_team_ + this.GetPrimaryKeyString());
            if (data != null)
            {
                State.SerializeFromBinary(data);
            }
        }

        void SaveDb()
        {
            // Nothing is saved before Init has set the team uuid.
            if (State.teamUuid == "")
            {
                return;
            }
            State.SerializeToBinary(out byte[] content);
            // The write is not awaited, so the method returns before Redis has the bytes.
            Task t = redisDb.SaveBinary(RedisName.group_race_team_ + State.teamUuid, content);
        }

        public Task DelDb()
        {
            Task t = redisDb.KeyDelete(RedisName.group_race_team_ + this.GetPrimaryKeyString());
            // The key delete is not awaited either. The grain is released once idle, and a later
            // call reactivates it with whatever Redis still holds.
            DeactivateOnIdle();
            return Task.CompletedTask;
        }

        public Task Init(string teamUuid, uint raceId, ulong raceUuid, EOutType outType, List<stRaceRankItem> lstPlayers)
        {
            State.teamUuid = teamUuid;
            State.raceId = raceId;
            State.raceUuid = raceUuid;
            State.outType = outType;
            foreach (var item in lstPlayers)
            {
                // Every player starts in the race with score 0, whatever the list carried. The
                // list itself becomes the rank; it is not copied.
                item.isRoundPlayer = true;
                item.score = 0;
            }
            State.rank.lstRanks = lstPlayers;
            SaveDb();
            // A StartRace that came before Init left bStartPending set, so round one starts here.
            return State.bStartPending ? StartRound() : Task.CompletedTask;
        }

        /// <summary>The race sends Init and StartRace without waiting for either: a start that comes first waits for Init.</summary>
        public Task StartRace()
        {
            if (State.teamUuid == "")
            {
                State.bStartPending = true;
                return Task.CompletedTask;
            }
            return StartRound();
        }

        async Task StartRound()
        {
            // The round count starts at 0, so the first call makes it 1.
            State.round++;
            State.setRoundSettled.Clear();
            SaveDb();
            // A race id with no config gives EGameType.NullCheck, for which RaceRoomHelp opens no
            // room.
            var gameType = StaticDataMgr.GetInstance().cupGroupConfig.GetConfig(State.raceId)?.gameType ?? EGameType.NullCheck;
            ulong byePlayerId = await RaceRoomHelp.StartRound(GrainFactory, gameType, ERaceType.eGroupRace, State.raceUuid, State.rank.roundRaceItems);
            if (byePlayerId != 0)
            {
                // A bye counts as a win and is settled at once. With 5 players, two rooms open,
                // and the fifth player gets score 1 and is settled before any room ends.
                await HandlePlayerSettle(byePlayerId, true, true);
            }
        }

        public Task<bool> ContainPlayerId(ulong playerId)
        {
            return Task.FromResult(State.rank.allPlayers.Contains(playerId));
        }

        public Task HandlePlayerSettle(ulong playerId, bool bWin, bool bye)
        {
            // A result for a player not in the round list, or a second result in the same round,
            // is dropped.
            var item = State.rank.roundRaceItems.Find(x => x.playerId == playerId);
            if (item == null || !State.setRoundSettled.Add(playerId))
            {
                return Task.CompletedTask;
            }
            if (bWin)
            {
                item.score++;
            }
            else if (State.outType == EOutType.eGuessNumber)
            {
                // Only eGuessNumber knocks a loser out. Under any other out type, a loss leaves
                // the player in with the score unchanged, while a bye settled through here still
                // adds 1.
                item.isRoundPlayer = false;
            }
            return CheckRoundOver();
        }

        public Task HandlePlayerSettleByScore(ulong playerId, bool bWin, int score, bool bye)
        {
            var item = State.rank.roundRaceItems.Find(x => x.playerId == playerId);
            if (item == null || !State.setRoundSettled.Add(playerId))
            {
                return Task.CompletedTask;
            }
            // The score is added whether bWin is true or not, and the player is never knocked out
            // here.
            item.score += score;
            return CheckRoundOver();
        }

        /// <summary>When every player of the round has settled: the next round, or the end.</summary>
        Task CheckRoundOver()
        {
            // Counts players still in plus those knocked out this round, since they have settled
            // too. For example, A beats B and C has a bye: B is out but settled, so the set {A, B,
            // C} is complete and the round ends.
            var lstRoundPlayers = State.rank.lstRanks.Where(x => x.isRoundPlayer || State.setRoundSettled.Contains(x.playerId)).ToList();
            if (lstRoundPlayers.Any(x => !State.setRoundSettled.Contains(x.playerId)))
            {
                SaveDb();
                return Task.CompletedTask;
            }
            // eFrequency plays a single round. Otherwise the team ends once roundRaceItems holds
            // at most one player; a lone player is settled as a bye in that round and finishes the
            // team.
            if (State.outType == EOutType.eFrequency || State.rank.roundRaceItems.Count <= 1)
            {
                State.bFinish = true;
                logger.LogInformation($"[GroupRaceTeamGrain] team {State.teamUuid} of race {State.raceUuid} finished after {State.round} rounds");
                SaveDb();
                // All ranked players, knocked out or not, leave race state.
                return RaceRoomHelp.LeaveRace(GrainFactory, ERaceType.eGroupRace, State.raceUuid, State.rank.lstRanks);
            }
            return StartRound();
        }

        public Task<bool> IsFinish()
        {
            return Task.FromResult(State.bFinish);
        }
    }
}
