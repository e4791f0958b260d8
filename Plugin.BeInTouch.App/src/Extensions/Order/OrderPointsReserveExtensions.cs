/*
 * Keeps a bonus points reserve per order and calculates how many bonus points an order may still
 * reserve for its guest. SetPointsReserve writes the value both to the order's external data and
 * to the blob cache, so it can later be read from an IOrder or from an order id alone.
 * CalcPointsReserve refreshes the payment limit, gathers the guest's other open orders, and
 * subtracts their reserves and the bonuses already paid within the same parent group from the
 * guest's balance. It then caps the result by the unpaid sum, the payment limit and, for grouped
 * orders, the parent's remaining reserve.
 */
using System;
using JetBrains.Annotations;
using Plugin.BeInTouch.App.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using Clients.IikoCard.Pos.Interfaces;
using System.Linq;

namespace Plugin.BeInTouch.App.Extensions.Order
{
    [PublicAPI]
    public static class OrderPointsReserveExtensions
    {
        private const string PointsReserveKey = "PointsReserve";
        public static IOrder? SetPointsReserve(this IOrder order, decimal? value, IOperationService operationService)
        {
            // The cache copy lets GetPointsReserve(Guid) read a parent order's reserve when only
            // its id is known, as CalcPointsReserve does below.
            order.Id.CacheInsert(PointsReserveKey, value, PluginContext.BlobCache);
            return order.TrySetExternalData(PointsReserveKey, value, operationService ?? PluginContext.Operations);
        }

        public static decimal? GetPointsReserve(this IOrder order)
        {
            try
            {
                // Reads the external-data copy; a failed read is logged and returns null.
                return order.GetExternalData<decimal?>(PointsReserveKey, PluginContext.Operations);                
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return null; 
            }
        }

        /// <summary>
        /// Reads the blob-cache copy, and null means nothing was stored for that id.
        /// </summary>
        public static decimal? GetPointsReserve(this Guid orderId)
        {
            try
            {
                return orderId.CacheGet<decimal?>(PointsReserveKey, PluginContext.BlobCache);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return null; 
            }
        }
        
        public static decimal CalcPointsReserve(this IOrder order, 
                                                IOperationService operationService, 
                                                IGuestClient guestClient, 
                                                IPosConfig posConfig)
        {
            
            // For example, ResultSum 1000 with 200 already processed leaves 800; if nothing is
            // left to pay, the reserve is 0.
            var notProcessedSum = order.ResultSum - order.ProcessedPaymentsSum;
            if (notProcessedSum <= 0) return 0;
            
            // Refreshes and stores the limit first, so a lookup failure inside UpdatePaymentLimits
            // leaves a zero limit and ends the calculation at the next check.
            order = order.UpdatePaymentLimits(guestClient, posConfig, operationService);
            var paymentLimit = order.GetMainPaymentLimit()?.MaxSum ?? 0.0M;
            if (paymentLimit <= 0) 
            {
                Log.Information("Бонусный лимит по заказу меньше либо равен 0, бонусный резерв для заказа так же равен нулю.");
                return 0;
            }

            var bonusType = operationService.GetBonusPaymentType();
            var openedOrdersInSystem = operationService.GetOrders(false, false);
            // Other open orders of the same customer, excluding this order and the order whose id
            // equals this order's parent id.
            var guestOrders = openedOrdersInSystem
                                .Where(item => item.GetCustomer(operationService) != null
                                    && item.GetCustomer(operationService)?.Id == order.GetCustomer(operationService)?.Id 
                                    && item.Id != order.Id
                                    && item.Id != order.GetParentId());
            Log.Information("Заказы принадлежащие гостю на момент расчета: {@OrderNumList}.", guestOrders.Select(item => item.Number));

            // True when another of the guest's orders shares this order's parent id. In that case
            // the balance is read for the parent id instead of for the order.
            var hasParent = guestOrders.Any(item => item.GetParentId() == order.GetParentId());
            var balanceOnlyForGuest = hasParent ? order.GetParentId()!.Value.GetGuestBalance() : order.GetGuestBalance();
            if (hasParent)
                Log.Information("Баланс гостя на момент расчета родительского заказа: {GuestBalance}.", balanceOnlyForGuest);
            else
                Log.Information("Баланс гостя на момент расчета: {GuestBalance}.", balanceOnlyForGuest);

            // Reserves held by the guest's New or Bill orders outside this order's parent group.
            var totalPointsReserveFromNoPayedGuestOrders = guestOrders
                        .Where(item => item.Status == OrderStatus.New || item.Status == OrderStatus.Bill)
                        .Where(item => order.GetParentId() != item.GetParentId())
                        .Sum(item => item.GetPointsReserve() ?? 0.0M);
            Log.Information("Общая сумма резерва для гостя (без учета текущего заказа {OrderNum}:{OrderId}): {TotalPointsReserve}.", order.Number, order.Id, totalPointsReserveFromNoPayedGuestOrders);

            // Bonus payments already made in orders of the same parent group, matched to the bonus
            // payment type by Id.
            var totalUsedPointsFromPayedGuestOrders = guestOrders
                        .Where(item => order.GetParentId() == item.GetParentId())
                        .SelectMany(item => item.Payments)
                        .Where(item => item.Type.Id == bonusType.Id)
                        .Sum(item => item.Sum);
            Log.Information("Общая сумма использованных бонусов в закрытых заказах с id родителя таким же как у текущего заказа {OrderNum}:{OrderId}: {TotalPointsReserve}.", order.Number, order.Id, totalUsedPointsFromPayedGuestOrders);


            // If other orders already reserve more than the guest's balance, the reserve is 0.
            if (balanceOnlyForGuest < totalPointsReserveFromNoPayedGuestOrders)
            {
                Log.Warning("Общий резерв баллов превысил баланс гостя! Вероятно не удалось запросить баланс гостя. Order:{OrderNum}:{OrderId}", order.Number, order.Id);
                return 0;
            }

            // For example, a balance of 1000 with 300 reserved elsewhere and 100 already paid in
            // the group gives 600. That is within the unpaid 800, and with a limit of 500 the
            // result becomes 500.
            var currentBalance = balanceOnlyForGuest - totalPointsReserveFromNoPayedGuestOrders - 
                                                        totalUsedPointsFromPayedGuestOrders;
            Log.Information("Предварительный расчет резерва для заказа {OrderNum}:{OrderId}: {CurrentBalance}.", order.Number, order.Id, currentBalance);
                    
            if (currentBalance > notProcessedSum) 
            {
                currentBalance = notProcessedSum;
                Log.Information("Расчет резерва превысил сумму заказа {OrderNum}:{OrderId} не покрытую платежами: {NotProcessedSum}. Резерв был ограничен этой суммой.", order.Number, order.Id, notProcessedSum);
            }
            if (currentBalance < 0) 
            {
                Log.Information("Расчет резерва для заказа {OrderNum}:{OrderId} получился меньше нуля: {CurrentBalance}.", order.Number, order.Id, currentBalance);
                return 0;
            }
            // The cap applies when the value reaches the limit, not only when it exceeds it.
            if (currentBalance >= paymentLimit) 
            {
                Log.Information("Расчет резерва для заказа {OrderNum}:{OrderId} привысил сумму лимита: {Limit}. Резерв был ограничен этой суммой.", order.Number, order.Id, paymentLimit);
                currentBalance = paymentLimit;
            }
            if (hasParent) {
                // Assumes the parent's reserve was cached; a missing value throws here and is not
                // caught in this method. With a parent reserve of 400 and 100 already used, the
                // 500 from the example above drops to 300.
                var pointsReserveFromParentOrder = order.GetParentId()!.Value.GetPointsReserve()!.Value;
                if (pointsReserveFromParentOrder > 0 && currentBalance > (pointsReserveFromParentOrder - totalUsedPointsFromPayedGuestOrders)) 
                {
                    Log.Information("Расчет резерва для заказа {OrderNum}:{OrderId} привысил сумму резерва родительского: {Limit}. Резерв был ограничен этой суммой.", order.Number, order.Id, pointsReserveFromParentOrder - totalUsedPointsFromPayedGuestOrders);
                    currentBalance = pointsReserveFromParentOrder - totalUsedPointsFromPayedGuestOrders;
                }
            }
            Log.Information("Расчет резерва для заказа {OrderNum}:{OrderId}: {CurrentBalance}.", order.Number, order.Id, currentBalance);
            return currentBalance;
        }
    }
}
