/*
 * Holds the player's current race identity and the race entries shown to the client, and keeps the
 * client informed of near-start changes. Both methods look up an entry by race type and race uuid
 * through the owning state, then push an InviteRaceNearNtf after changing it.
 */
using static AdventureGrainInterfaces.GrainHelp;
using GameLib;
using Microsoft.Extensions.Logging;
using Orleans;
using Protocols;
using ProtoBuf;
using StaticData;
using System.Collections.Generic;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerRace
    {
        private PlayerGrainState self;
        [ProtoMember(1)]
        public ulong raceUuid = 0;
        [ProtoMember(2)]
        public ERaceType raceType = ERaceType.ERaceType_Lobby;
        [ProtoMember(3)]
        public uint raceIdNotUse = 0;

        [ProtoMember(4)]
        public List<Protocols.GameBox.Race.stRoleRaceItem> lstRaceItems = new List<Protocols.GameBox.Race.stRoleRaceItem>();

        public PlayerRace(PlayerGrainState self)
        {
            this.self = self;
        }


        /// <summary>
        /// Does nothing, and sends nothing, if no entry matches. Otherwise stores the flag and
        /// sends the entry's id, type and new flag.
        /// </summary>
        public void SetRaceNear(Protocols.ERaceType raceType,ulong raceUuid, bool raceNear)
        {
            var item = self.mRace.lstRaceItems.Find(x => x.raceType == raceType && x.raceUuid == raceUuid);
            if (item==null)
            {
                return;
            }
            item.raceNear = raceNear;
            //到客户端
            Protocols.GameBox.Race.InviteRaceNearNtf data = new Protocols.GameBox.Race.InviteRaceNearNtf();
            data.raceId = item.raceId;
            data.raceType = item.raceType;
            data.bNear = item.raceNear;
            self.SendMsgToClient(data);
        }

        /// <summary>
        /// Removes the first matching entry, then sends a notice with bNear false so the client no
        /// longer shows it as near. Returns false without sending anything when nothing matches.
        /// </summary>
        public bool RemoveRace(Protocols.ERaceType raceType, ulong raceUuid)
        {
            var item = self.mRace.lstRaceItems.Find(x => x.raceType == raceType && x.raceUuid == raceUuid);
            if (item == null)
            {
                return false;
            }
            self.mRace.lstRaceItems.Remove(item);

            Protocols.GameBox.Race.InviteRaceNearNtf data = new Protocols.GameBox.Race.InviteRaceNearNtf();
            data.raceId = item.raceId;
            data.raceType = item.raceType;
            data.bNear = false;
            self.SendMsgToClient(data);

            return true;
        }
    }

}
