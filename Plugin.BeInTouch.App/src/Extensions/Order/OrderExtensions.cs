using System;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Plugin.BeInTouch.App.Extensions.Order
{
    [PublicAPI]
    public static class OrderExtensions
    {
        private const string BillCodeKey = "BillCode";

        /// <summary>
        /// Stores the value as JSON in the order's private external data and returns the order's
        /// current version. Errors reach the caller.
        /// </summary>
        public static IOrder? TrySetExternalData<T>(this IOrder order, string key, T value, IOperationService operationService)
        {
            operationService.AddOrderExternalData(key, JsonConvert.SerializeObject(value), false, order, PluginContext.Credentials);
            return order.TryGetCurrentVersion();
        }

        /// <summary>
        /// Default when the order has no data under the key.
        /// </summary>
        public static T? GetExternalData<T>(this IOrder order, string key, IOperationService operationService)
        {
            var json = operationService.TryGetOrderExternalDataByKey(order, key);
            return json is null ? default : JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Null when the host no longer has the order.
        /// </summary>
        public static IOrder? TryGetCurrentVersion(this IOrder order)
        {
            return PluginContext.Operations.TryGetOrderById(order.Id);
        }

        /// <summary>
        /// The first of the order's customers, or null without one.
        /// </summary>
        public static IClient? GetCustomer(this IOrder order, IOperationService operationService)
        {
            var customerId = order.CustomerIds?.FirstOrDefault() ?? Guid.Empty;
            return customerId == Guid.Empty ? null : operationService.TryGetClientById(customerId);
        }

        /// <summary>
        /// Код накладной.
        /// </summary>
        public static string? GetBillCode(this IOrder order)
        {
            return order.GetExternalData<string>(BillCodeKey, PluginContext.Operations);
        }

        /// <summary>
        /// Бонусный тип оплаты: the payment type of kind External.
        /// </summary>
        public static IPaymentType? GetBonusPaymentType(this IOperationService operationService)
        {
            return operationService.GetPaymentTypes().FirstOrDefault(item => item.Kind == PaymentTypeKind.External);
        }
    }
}
