// Named by a using of the Gobang room grain; it holds nothing the game uses.
namespace Protocols.ProtoMessage
{
}
