/*
 * Protobuf-net contract of a recharge pay order: the player, the recharge item, two prices, the
 * trade number, the prepay id and the creation date as text.
 */
using ProtoBuf;

namespace Protocols
{
    public enum POrderStatus
    {
        PTO_UN_BUY = 0,
    }

    [ProtoContract]
    public class PayOrder
    {
        /// <summary>
        /// A fresh order holds 0 here, the value of POrderStatus.PTO_UN_BUY. This field is a uint,
        /// not the enum, so comparing the two needs a cast.
        /// </summary>
        [ProtoMember(1)] public uint order_status;
        [ProtoMember(2)] public string out_trade_no = "";
        [ProtoMember(3)] public uint recharge_id;
        [ProtoMember(4)] public long recharge_price;
        [ProtoMember(5)] public string prepay_id = "";
        [ProtoMember(6)] public string create_date = "";
        [ProtoMember(7)] public ulong playerId;
        [ProtoMember(8)] public string playerName = "";
        [ProtoMember(9)] public long original_price;
    }
}
