/*
 * Marks whether an order is paid with bonuses, using a boolean in the order's external data under
 * WithBonusesKey. Each method catches and logs its own exceptions.
 */
using System;
using JetBrains.Annotations;
using Plugin.BeInTouch.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;

namespace Plugin.BeInTouch.App.Extensions.Order
{
    [PublicAPI]
    public static class OrderWithBonusesExtensions
    {
        internal const string WithBonusesKey = "WithBonuses";

        /// <summary>
        /// Refreshes the payment limits before setting the flag. If either step throws, the
        /// original order is returned and the flag is left as it was.
        /// </summary>
        public static IOrder AsWithBonuses(this IOrder order)
        {
            try
            {
                var updatedOrder = order.UpdatePaymentLimits(PluginContext.GuestClient, PluginContext.PosConfig, PluginContext.Operations);
                return updatedOrder.TrySetExternalData(WithBonusesKey, true,  PluginContext.Operations);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            return order;
        }
        
        public static IOrder AsWithoutBonuses(this IOrder order)
        {
            try
            {
                // Clears the flag without touching the stored limits.
                order = order.TrySetExternalData(WithBonusesKey, false,  PluginContext.Operations);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }
            return order;
        }
        
        public static bool CheckWithBonuses(this IOrder order)
        {
            try
            {
                // An unset flag or a failed read both count as not paid with bonuses.
                var result = order.GetExternalData<bool?>(WithBonusesKey,  PluginContext.Operations);
                return result ?? false;
            }
            catch (Exception ex) 
            {
                Log.Error(ex, ex.Message);
                return false;
            }
            
        }
    }
}
