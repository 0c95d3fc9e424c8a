using GameLib;

namespace Protocols
{
    /// <summary>The message ids the robots compare msg.MsgId with: the numbers of their ProtoMsgId.</summary>
    public static partial class EMsgId
    {
        public const int DragonTigerFightRoundStartNtf = (int)ProtoMsgId.ID_S2C_DragonTigerFight_Round_Start;
        public const int DragonTigerFightRoundSettleNtf = (int)ProtoMsgId.ID_S2C_DragonTigerFight_Round_Settle;
    }
}
