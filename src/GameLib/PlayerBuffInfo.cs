using ProtoBuf;
using Protocols;

namespace GameLib
{
    public enum ESystemBankerPlayerBuffType
    {
        None = 0,
    }

    public enum EPlayerBankerPlayerBuffType
    {
        None = 0,
    }

    /// <summary>A player's red-packet buffs in one match: gold got under them, how often they took effect.</summary>
    [ProtoContract]
    public class PlayerBuffInfo
    {
        [ProtoMember(1)] public double playerRobGetGold;
        [ProtoMember(2)] public double playerSendGetGold;
        [ProtoMember(3)] public int getMinePercent;
        [ProtoMember(4)] public ESystemBankerPlayerBuffType systemBankerPlayerBuff;
        [ProtoMember(5)] public EPlayerBankerPlayerBuffType playerBankerPlayerBuff;
        [ProtoMember(6)] public int robTakeEffectCount;
        [ProtoMember(7)] public int sendTakeEffectCount;
    }
}
