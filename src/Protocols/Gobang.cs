using ProtoBuf;

namespace Protocols.Gobang
{
    /// <summary>The stone on a point of the board: none, or a black or a white stone (black moves first).</summary>
    public enum EChessType
    {
        none = 0,
        black = 1,
        white = 2,
        Black = black,
        White = white,
    }

    /// <summary>A point of the 15 x 15 board.</summary>
    [ProtoContract]
    public class stChessPosition
    {
        [ProtoMember(1)] public int x;
        [ProtoMember(2)] public int y;
    }
}
