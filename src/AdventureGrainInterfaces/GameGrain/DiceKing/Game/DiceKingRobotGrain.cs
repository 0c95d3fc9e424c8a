/*
 * Drives a computer-controlled player in a dice room. Messages pushed in through SendMsgToRobot
 * are queued on the grain's state and drained by a one-second timer, which also decides when to
 * place a bet. A round-start notice enables betting after a 6 to 8 second wait. From then on, each
 * tick past that time bets with hit chance 0.7 and schedules the next check 0.5 to 4 seconds away,
 * until a round-settle notice stops betting. Bets go to the room grain keyed by the stored room
 * id.
 */
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using AdventureService;
using GameBox.Common;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Concurrency;
using Orleans.Runtime;
using Protocols;
using Protocols.DiceKing;
using Protocols.GameBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Utility;

namespace DiceKing
{
    public class DiceKingRobotGrain : Grain, IDiceKingRobot
    {
        private ILogger logger;
        /// <summary>
        /// Per-room robot state. SendMsgToRobot swaps in a fresh instance whenever a message
        /// arrives for a different room id, which drops queued messages and any pending bet
        /// schedule.
        /// </summary>
        private GrainState State;

        public DiceKingRobotGrain(
                IGrainActivationContext grainActivationContext
                , IRedisServiceClient redisServiceClient
                , ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<DiceKingRobotGrain>();
            State = new GrainState();
        }

        public override async Task OnActivateAsync()
        {
            await base.OnActivateAsync();
            // The timer first fires 100 ms after activation, then every second, so bet times
            // stored in nextTime are only acted on at one-second granularity.
            RegisterTimer(HanlderTimer
                , null
                , System.TimeSpan.FromMilliseconds(100)
                , System.TimeSpan.FromSeconds(1)
                );
        }

        private Task HanlderTimer(object o)
        {
            //用消息队列
            foreach (var msg in State.lstMsg.ToList())
            {
                HandleMessage(msg);
            }
            // Clearing after the loop empties the same list the snapshot came from; the handlers
            // never add to it, so nothing is skipped.
            State.lstMsg.Clear();
            CheckChip();
            return Task.CompletedTask;
        }

        Task IDiceKingRobot.SendMsgToRobot(ulong playerId, ulong roomUuid, ProtoMsg msg)
        {
            // A new room id resets everything, so the robot starts each room with canChip false
            // until a round-start notice arrives.
            if (State.roomUuid != roomUuid)
            {
                State = new GrainState();
                State.roomUuid = roomUuid;
                State.playerId = playerId;
            }
            State.lstMsg.Add(msg);
            return Task.CompletedTask;
        }

        private void HandleMessage(ProtoMsg msg)
        {
            // Only round-start and round-settle notices change behaviour and other message ids are
            // ignored; neither handler reads the cast body.
            if (msg.MsgId == (uint)ESSPMessageDescriptor.ID._29002_DiceKingRoundStartNtf)
            {
                HandleDiceKingRoundStartNtf(msg.protoBody as DiceKingRoundStartNtf); return;
            }
            if (msg.MsgId == (uint)ESSPMessageDescriptor.ID._29009_DiceKingRoundSettleNtf)
            {
                HandleDiceKingRoundSettleNtf(msg.protoBody as DiceKingRoundSettleNtf); return;
            }
        }
        private void HandleDiceKingRoundStartNtf(DiceKingRoundStartNtf nft)
        {
            State.canChip = true;
            var waitSeconds = RandomHelp.RandomDouble(6, 8);
            State.nextTime = DateTime.Now.AddSeconds(waitSeconds);
        }
        private void CheckChip()
        {
            if (!State.canChip) return;
            if (DateTime.Now < State.nextTime) return;
            // On a miss no bet is placed this tick, but the next check is still rescheduled below.
            if (RandomHelp.IsHit(0.7))
            {
                ConfirmChip();
            }
            var waitSeconds = RandomHelp.RandomDouble(0.5, 4);
            State.nextTime = DateTime.Now.AddSeconds(waitSeconds);
        }

        private void HandleDiceKingRoundSettleNtf(DiceKingRoundSettleNtf nft)
        {
            State.canChip = false;
        }

        class GrainState
        {
            public List<ProtoMsg> lstMsg = new List<ProtoMsg>();
            public ulong roomUuid = 0;
            public ulong playerId = 0;
            public bool canChip = false;
            public DateTime nextTime = DateTime.Now;
        }

        private void ConfirmChip()
        {
            // Stake tiers by roll: below 50 gives 0.1, 50 to 79 gives 0.5, 80 to 94 gives 5, and
            // anything higher gives 20. For example, a roll of 85 bets 5.
            int randType = RandomHelp.RandomInt(100);
            double goldType = 0;
            if (randType < 50) { goldType = 0.1; }
            else if (randType < 80) { goldType = 0.5; }
            else if (randType < 95) { goldType = 5; }
            else { goldType = 20; }

            EDiceResultType selectType = EDiceResultType.SmallDice;
            int betSelectType = RandomHelp.RandomInt(100);
            // A roll below 50 picks small and anything else picks big, an even split over the same
            // roll range.
            if (betSelectType < 50) { selectType = EDiceResultType.SmallDice; }
            else { selectType = EDiceResultType.BigDice; }

            // The returned task is not awaited, so the bet is sent without waiting for the room's
            // answer.
            GrainFactory.GetGrain<IDiceKingRoomGrain>(State.roomUuid.ToString())
                .OnClientConfirmChip(State.playerId, goldType, selectType);
        }
    }
}
