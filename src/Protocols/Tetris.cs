using ProtoBuf;

namespace Protocols.Tetris
{
    /// <summary>
    /// The seven block groups, in the order TetrisUtil lays them out (the room draws 1 to 7 by weight).
    /// Each has its EBGT_ name and its shape name: O is the square (ThreeDiag, 田形), J the reversed L.
    /// </summary>
    public enum EBlockGroupType
    {
        EBGT_None = 0,
        EBGT_I = 1,
        EBGT_L = 2,
        EBGT_J = 3,
        EBGT_O = 4,
        EBGT_Z = 5,
        EBGT_T = 6,
        EBGT_S = 7,

        I = EBGT_I,
        IShape = EBGT_I,
        LShape = EBGT_L,
        LReverseShape = EBGT_J,
        ThreeDiag = EBGT_O,
        ZShape = EBGT_Z,
        TShape = EBGT_T,
        SShape = EBGT_S,
    }

    /// <summary>One block group of a round's sequence: its id in the room and its type.</summary>
    [ProtoContract]
    public class BlockGroupInfo
    {
        [ProtoMember(1)] public uint id;
        [ProtoMember(2)] public EBlockGroupType type;
    }

    public enum EMoveDirection
    {
        Left = 1,
        Right = 2,
        Down = 3,
    }
}
