using ProtoBuf;

namespace GameLib
{
    /// <summary>A player of a race: a robot or not, kicked out at the start or not, still in the rounds or out, and its score.</summary>
    [ProtoContract]
    public class stRaceRankItem
    {
        [ProtoMember(1)] public ulong playerId;
        [ProtoMember(2)] public bool bRobot;
        [ProtoMember(3)] public bool bKickOut;
        [ProtoMember(4)] public bool isRoundPlayer;
        [ProtoMember(5)] public int score;

        public bool isRealPlayer => !bRobot;
    }
}
