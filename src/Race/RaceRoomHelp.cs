/*
 * Opens and closes the rooms of race rounds for both race grains. StartRound pairs the round's
 * players, fetches their room roles from their player grains, starts a PK room of the race's game
 * for each pair and reports each room to the race record. LeaveRace releases the players when a
 * race or team ends, and StartRoom maps the game type to the room grain that plays it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using GameLib;
using Orleans;
using Protocols;
using Utility;

namespace Race
{
    /// <summary>The rooms that race rounds are played in: a PK room of the race's game for each pair of players.</summary>
    public static class RaceRoomHelp
    {
        /// <summary>Puts the players in pairs at random, each pair in a new race room of the game (its robots played by the room's
        /// robots); returns the player left over, 0 for none.</summary>
        public static async Task<ulong> StartRound(IGrainFactory grainFactory, EGameType gameType, ERaceType raceType, ulong raceUuid, List<stRaceRankItem> lstPlayers)
        {
            // Pairs are drawn from a copy, so the caller's list is left unchanged.
            var lstLeft = lstPlayers.ToList();
            while (lstLeft.Count >= 2)
            {
                var pair = lstLeft.RandomAndDel(2);
                // A fresh random uuid names the room and serves as its grain key.
                ulong roomUuid = (ulong)UuidHelp.RandomUuidLong();
                var lstRoleItems = (await pair.WhenAll(async item =>
                {
                    var roleItem = await grainFactory.GetGrain<IPlayerGrain>(item.playerId.ToString()).GetRoomRoleItem();
                    // The robot flags come from the rank entry, not from the player grain.
                    roleItem.isRobot = item.bRobot;
                    roleItem.bInRobotHome = item.bRobot;
                    return roleItem;
                })).ToList();
                // Rooms open one pair at a time: each room and its record event are awaited before
                // the next pair is drawn.
                await StartRoom(grainFactory, gameType, roomUuid, lstRoleItems, raceType, raceUuid);
                var ev = new EventRaceRoundStart { raceType = raceType, raceUuid = raceUuid, roomUuid = roomUuid, playeridLst = pair.Select(item => item.playerId).ToList() };
                await grainFactory.GetGrain<IRaceRecord>(0).HandleEventRaceRoundStart(ev);
            }
            // An odd count leaves one player: 5 players give two rooms and that player's id, while
            // 4 players give 0.
            return lstLeft.Count == 1 ? lstLeft[0].playerId : 0;
        }

        /// <summary>The race is over for these players: each drops the race from its list and leaves race state.</summary>
        public static Task LeaveRace(IGrainFactory grainFactory, ERaceType raceType, ulong raceUuid, List<stRaceRankItem> lstPlayers)
        {
            return lstPlayers.WhenAll(async item =>
            {
                await grainFactory.GetGrain<IPlayerRaceGrain>(item.playerId.ToString()).RemoveRaceItem(raceType, raceUuid);
                var player = grainFactory.GetGrain<IPlayerGrain>(item.playerId.ToString());
                // Exit is called only for a player still in race state, so a player already out is
                // left alone.
                if (await player.IsInRaceState())
                {
                    await player.ExitRaceState();
                }
            });
        }

        private static Task StartRoom(IGrainFactory grainFactory, EGameType gameType, ulong roomUuid, List<stRoomRoleItem> lstRoleItems, ERaceType raceType, ulong raceUuid)
        {
            string key = roomUuid.ToString();
            switch (gameType)
            {
                case EGameType.LandlordPk:
                    return grainFactory.GetGrain<ILandlordPkRoomGrain>(key).RaceFirstInit(roomUuid, lstRoleItems, raceType, raceUuid);
                case EGameType.StarlistPk:
                    return grainFactory.GetGrain<IStarlistPkRoomGrain>(key).RaceFirstInit(roomUuid, lstRoleItems, raceType, raceUuid);
                case EGameType.LinkPk:
                    return grainFactory.GetGrain<ILinkPkRoomGrain>(key).RaceFirstInit(roomUuid, lstRoleItems, raceType, raceUuid);
                case EGameType.FingerPk:
                    return grainFactory.GetGrain<IFingerPkRoomGrain>(key).RaceFirstInit(roomUuid, lstRoleItems, raceType, raceUuid);
                case EGameType.FlyBirdPk:
                    // The fly-bird room takes no race type.
                    return grainFactory.GetGrain<IFlyBirdPkRoomGrain>(key).RaceFirstInit(roomUuid, lstRoleItems, raceUuid);
                default:
                    // An unmapped game gets no room, only a warning, and StartRound still sends
                    // the round-start event for the pair.
                    Log.LogSys.Warn($"[RaceRoomHelp][StartRoom] no race room for the game {gameType}");
                    return Task.CompletedTask;
            }
        }
    }
}
