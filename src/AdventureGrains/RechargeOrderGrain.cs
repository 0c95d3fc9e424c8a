/*
 * Creates, stores and reads recharge payment orders in Redis. A new order starts in the PTO_UN_BUY
 * state, its trade number is appended to the all_recharges list, and the order is written as one
 * binary blob under recharge_order_ plus that number. Later saves with the same number overwrite
 * that blob, and reads look it up by the same key.
 */
using ProtoBuf;
using System;
using System.Threading.Tasks;
using Orleans;
using Microsoft.Extensions.Logging;
using AdventureGrainInterfaces;
using AdventureService;
using Orleans.Runtime;
using Protocols;
using Redis;
using static Redis.RedisName;
using static AdventureGrainInterfaces.GrainHelp;
using static Protocols.GameBox.EGameSubType;
using GameLib;
using static GameLib.GameHelp;

namespace AdventureGrains
{
    public class RechargeOrderGrain : Grain, AdventureGrainInterfaces.IRechargeOrder
    {
        private readonly IRedisServiceClient redisDb;
        private ILogger logger;
        public RechargeOrderGrain(IGrainActivationContext grainActivationContext, IRedisServiceClient redisDb,  ILoggerFactory loggerFactory)
        {
            this.redisDb = redisDb;
            logger = loggerFactory.CreateLogger<RechargeOrderGrain>();
        }

        #region interface
        Task<PayOrder> IRechargeOrder.AddPayOrder(string out_tarde_no, uint recharge_id, long recharge_price,string prepay_id,string create_date, ulong playerId,
            string playerName, long original_price)
        {
            var order = new PayOrder();
            order.order_status = (uint)POrderStatus.PTO_UN_BUY;
            order.out_trade_no = out_tarde_no;
            order.recharge_id = recharge_id;
            order.recharge_price = recharge_price;
            order.prepay_id = prepay_id;
            order.create_date = create_date;
            order.playerId = playerId;
            order.playerName = playerName;
            order.original_price = original_price;

            // Neither store call is awaited here, so the order is returned to the caller without
            // waiting on the list append or the blob write.
            redisDb.ListAdd("all_recharges", order.out_trade_no);
            SaveOrderToDb(order);
            return Task.FromResult(order);
        }

        Task IRechargeOrder.SaveOrderToDb(PayOrder order)
        {
            SaveOrderToDb(order);
            return Task.CompletedTask;
        }

        private void SaveOrderToDb(PayOrder order)
        {
            // An order that fails to serialize is not written, and the caller is not told.
            if (!order.SerializeToBinary(out var bytes))
            {
                return;
            }
            string dbkey = "recharge_order_" + order.out_trade_no;
            redisDb.SaveBinary(dbkey, bytes);
        }

        async Task<PayOrder> IRechargeOrder.GetOrderAsync(string orderno)
        {
            PayOrder order = new PayOrder();
            order.out_trade_no = orderno;
            string dbkey = "recharge_order_" + order.out_trade_no;
            var value = await redisDb.Loadbinary(dbkey);
            // out_trade_no is set before loading, and null is returned whenever
            // SerializeFromBinary reports failure for the loaded bytes.
            if (!order.SerializeFromBinary(value))
            {
                return null;
            }

            return order;
        }

        #endregion interface

    }
}
