/*
 * Holds a player's stored free-win count and free red-package flag, with a back-reference to the
 * owning state.
 */
using GameLib;
using ProtoBuf;
using StaticData;

namespace AdventureGrains.PlayerGrain
{
    [ProtoContract]
    public class PlayerMine
    {
        private PlayerGrainState self;
        [ProtoMember(2)]
        public int freeWinCount = 0;

        [ProtoMember(3)]
        public bool bFreeRedPackageRmb=false;
        public PlayerMine(PlayerGrainState self)
        {
            this.self = self;
        }
    }

}
