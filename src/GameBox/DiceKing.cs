using GameLib;

namespace GameBox.Common
{
    /// <summary>The DiceKing client message ids the robot grain compares with, the same values as ProtoMsgId.</summary>
    public class ESSPMessageDescriptor
    {
        /// <summary>
        /// The values are cast from ProtoMsgId, so a change there moves them too. The numbers in
        /// the names are only labels.
        /// </summary>
        public enum ID
        {
            _29002_DiceKingRoundStartNtf = (int)ProtoMsgId.ID_S2C_DiceKing_Round_Start,
            _29009_DiceKingRoundSettleNtf = (int)ProtoMsgId.ID_S2C_DiceKing_Round_Settle,
        }
    }
}
