using ProtoBuf;

namespace Protocols
{
    /// <summary>The body of a message to a client (a notification such as PlayerCurrencyChangeNtf).</summary>
    [ProtoContract]
    public abstract class ProtoBody
    {
    }

    /// <summary>Whether a game is played online against others or alone.</summary>
    public enum EGameNetType
    {
        Online = 1,
        EOnline = Online,
        SingleMenu = 2,
    }

    /// <summary>The kinds of personal mail message; each value is the id of its text in the msgConfig table.</summary>
    public enum EMsgType
    {
        EMsgGameXSRank = 1,
        kGroupRaceLeave = 2,
    }
}
