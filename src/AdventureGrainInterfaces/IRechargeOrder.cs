/*
 * Declares an integer-keyed grain that builds a PayOrder from the pay fields, saves an order, and
 * reads one back by its order number.
 */
using System.Threading.Tasks;
using Orleans;
using Protocols;

namespace AdventureGrainInterfaces
{
    /// <summary>The pay orders, by their trade number.</summary>
    public interface IRechargeOrder : IGrainWithIntegerKey
    {
        /// <summary>
        /// Returns the PayOrder built from these fields; the prices are long, the ids are uint and
        /// ulong, and create_date arrives as a string.
        /// </summary>
        Task<PayOrder> AddPayOrder(string out_tarde_no, uint recharge_id, long recharge_price, string prepay_id, string create_date, ulong playerId,
            string playerName, long original_price);
        Task SaveOrderToDb(PayOrder order);
        Task<PayOrder> GetOrderAsync(string orderno);
    }
}
