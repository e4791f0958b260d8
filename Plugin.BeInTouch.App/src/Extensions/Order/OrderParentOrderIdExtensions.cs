/*
 * Attaches a guest found by phone number to an order, and keeps each order's parent order id in
 * the blob cache under "ParentOrderId-{orderId}". When no parent is stored, an order reports its
 * own id, so a parent order and the orders that point to it all return the same id.
 * CalcPointsReserve uses this shared id to group a guest's related orders.
 */
using System;
using JetBrains.Annotations;
using Resto.Front.Api;
using Serilog;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;

namespace Plugin.BeInTouch.App.Extensions.Order
{
    [PublicAPI]
    public static class OrderParentOrderIdExtensions
    {
        private const string ParentOrderIdKey = "ParentOrderId";
        public static IOrder AddClient(this IOrder order, string guestPhone)
        {
            // Throws InvalidOperationException when no client matches the phone. Otherwise it
            // returns the order version read before the client was added.
            order = order.TryGetCurrentVersion();

            var customer = PluginContext.Operations
                .TryGetClientByPhone(guestPhone, PluginContext.Credentials);
            
            if (customer is null)
                throw new InvalidOperationException("Номер телефона гостя не найден в системе");
            
            PluginContext.Operations.AddClientToOrder(order, customer, PluginContext.Credentials);

            return order;
        }
        
        public static void SetParentId(this IOrder order, Guid parentOrderId)
        {
            order.Id.CacheInsert(ParentOrderIdKey, parentOrderId, PluginContext.BlobCache);
        }
        
        public static void SetParentId(this Guid orderId, Guid parentOrderId)
        {
            orderId.CacheInsert(ParentOrderIdKey, parentOrderId, PluginContext.BlobCache);
        }

        public static Guid? GetParentId(this IOrder order)
        {
            var parentOrderId =order.Id.CacheGet<Guid?>(ParentOrderIdKey, PluginContext.BlobCache);
            // For example, an order with id A and no cached parent returns A, while one cached
            // with parent P returns P.
            return parentOrderId ?? order.Id;
        }
        
        public static Guid? GetParentId(this Guid orderId)
        {
            var parentOrderId = orderId.CacheGet<Guid?>(ParentOrderIdKey, PluginContext.BlobCache);
            return parentOrderId ?? orderId;
        }
       
        public static void ClearParentIdCache(this IOrder order)
        {
            // After this call, GetParentId falls back to the order's own id.
            order.Id.CacheClear(ParentOrderIdKey, PluginContext.BlobCache);
        }
    }
}
