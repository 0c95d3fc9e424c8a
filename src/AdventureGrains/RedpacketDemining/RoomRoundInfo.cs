/*
 * Holds one room round's state for protobuf serialization: the play state and when it began, the
 * banker and their gold change, the red packet being robbed, and the robbing roles.
 */
using System;
using System.Collections.Generic;

namespace RedpacketDemining
{
    using System;
    using System.Collections.Generic;
    using Protocols.RedpacketDemining;
    using ProtoBuf;
    
    [ProtoContract]
    public class RoomRoundInfo
    {
        [ProtoMember(1)]
        public DateTime stateStartTime = DateTime.MinValue;
        
        /// <summary>
        /// Serialized as a field, so deserializing restores it without going through the setter and
        /// without restamping stateStartTime.
        /// </summary>
        [ProtoMember(2)]
        private ERoomPlayState _playState;
        
        [ProtoMember(3)]
        public ulong bankerId = 0;
        
        [ProtoMember(4)]
        public double bankerChangeGold = 0;
        
        [ProtoMember(5)]
        public stDeminingRedpacketItem currentRobRedPacket = new stDeminingRedpacketItem();
        
        [ProtoMember(6)]
        public List<RedpacketDeminingRole> robRoleLst = new List<RedpacketDeminingRole>();
        
        /// <summary>
        /// The role list is emptied in place, so other references to it see it empty.
        /// </summary>
        public void Clear()
        {
            this.stateStartTime = DateTime.MinValue;
            // Writing the field directly keeps stateStartTime at MinValue rather than stamping the
            // current time.
            this._playState = ERoomPlayState.None;
            this.bankerChangeGold = 0;
            this.bankerId = 0;
            this.currentRobRedPacket = new stDeminingRedpacketItem();
            this.robRoleLst.Clear();
        }
        
        public ERoomPlayState roomPlayState
        {
            get { return this._playState; }
            
            // Every assignment restarts the state timer, even one that sets the same state again.
            set
            {
                this._playState = value;
                this.stateStartTime = DateTime.Now; // 更新状态时间
            }
        }
    }
}
