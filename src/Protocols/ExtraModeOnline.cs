namespace Protocols.ExtraModeOnline
{
    /// <summary>The message ids as the Starlist robot compares them with ProtoMsg.MsgId.</summary>
    public enum EOpCode
    {
        HandleStarlistOnlineMatchSuccessNtf = (int)GameLib.ProtoMsgId.ID_S2C_StarlistOnline_Match_Success,
        HandleStarlistOnlineRoundStartNtf = (int)GameLib.ProtoMsgId.ID_S2C_StarlistOnline_Round_Start,
    }
}
