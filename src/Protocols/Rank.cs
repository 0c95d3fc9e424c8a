// Named by a using of the Finger room and role; the rank types they use (RankPosInfo) stand in Protocols.
namespace Protocols.Rank
{
}
