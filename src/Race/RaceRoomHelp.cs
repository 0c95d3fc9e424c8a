using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AdventureGrainInterfaces;
using AdventureGrainInterfaces.PlayerGrain;
using Event;
using Orleans;
using Protocols;
using Utility;

namespace Race
{
    /// <summary>The rooms that race rounds are played in: a PK room of the race's game for each pair of players.</summary>
    public static class RaceRoomHelp
    {
        /// <summary>Puts the players in pairs at random, each pair in a new race room of the game; returns the player left over, 0 for none.</summary>
        public static async Task<ulong> StartRound(IGrainFactory grainFactory, EGameType gameType, ERaceType raceType, ulong raceUuid, List<ulong> lstPlayerIds)
        {
            var lstLeft = lstPlayerIds.ToList();
            while (lstLeft.Count >= 2)
            {
                var pair = lstLeft.RandomAndDel(2);
                ulong roomUuid = (ulong)RandomHelp.RandomInt(100000000, int.MaxValue);
                var lstRoleItems = (await pair.WhenAll(id => grainFactory.GetGrain<IPlayerGrain>(id.ToString()).GetRoomRoleItem())).ToList();
                await StartRoom(grainFactory, gameType, roomUuid, lstRoleItems, raceType, raceUuid);
                var ev = new EventRaceRoundStart { raceType = raceType, raceUuid = raceUuid, roomUuid = roomUuid, playeridLst = pair };
                await grainFactory.GetGrain<IRaceRecord>(0).HandleEventRaceRoundStart(ev);
            }
            return lstLeft.Count == 1 ? lstLeft[0] : 0;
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
                    return grainFactory.GetGrain<IFlyBirdPkRoomGrain>(key).RaceFirstInit(roomUuid, lstRoleItems, raceUuid);
                default:
                    Log.LogSys.Warn($"[RaceRoomHelp][StartRoom] no race room for the game {gameType}");
                    return Task.CompletedTask;
            }
        }
    }
}
