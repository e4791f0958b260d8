using System;
using JetBrains.Annotations;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.BeInTouch.App.Extensions.Order
{
    [PublicAPI]
    public static class OrderGuestBalanceExtensions
    {
        private const string GuestBalanceKey = "GuestBalance";

        /// <summary>
        /// Writes to both the local cache and the order's external data, like SetPointsReserve.
        /// The Guid overload reads the cache and the IOrder overload reads the external data.
        /// </summary>
        public static IOrder? SetClientBalance(this IOrder order, decimal balance, IOperationService operationService)
        {
            order.Id.CacheInsert(GuestBalanceKey, balance, PluginContext.BlobCache);
            return order.TrySetExternalData(GuestBalanceKey, balance, operationService);
        }

        /// <summary>
        /// 0 when no balance is stored.
        /// </summary>
        public static decimal GetGuestBalance(this IOrder order)
        {
            return order.GetExternalData<decimal?>(GuestBalanceKey, PluginContext.Operations) ?? 0.0M;
        }

        public static decimal GetGuestBalance(this Guid orderId)
        {
            return orderId.CacheGet<decimal?>(GuestBalanceKey, PluginContext.BlobCache) ?? 0.0M;
        }
    }
}
