/*
 * Stores the loyalty payment limit for an order in the order's external data and refreshes it from
 * the POS loyalty client. UpdatePaymentLimits re-reads the order, fetches the configured wallet's
 * limit and program name, optionally writes the guest's balance in that program, and then stores
 * the limit through SetMainPaymentLimit. Any failure other than an authentication error stores a
 * zero limit, which later makes bonus reserve calculations return 0. GetMainPaymentLimit and
 * GetPaymentLimit read the stored value back.
 */
using System;
using System.Linq;
using Clients.IikoCard.Pos.Extensions;
using Clients.IikoCard.Pos.Interfaces;
using Clients.IikoCard.Pos.Models;
using JetBrains.Annotations;
using Plugin.BeInTouch.App.Interfaces;
using Resto.Front.Api;
using Polly;
using Clients.IikoCard.Pos.Exceptions;
using Resto.Front.Api.Data.Orders;
using Serilog;
using Resto.Front.Api.Data.Brd;

namespace Plugin.BeInTouch.App.Extensions.Order
{
    [PublicAPI]
    public static class OrderMainPaymentLimitExtensions
    {
        /// <summary>
        /// External-data key under which the limit is written and read.
        /// </summary>
        private const string MainPaymentLimitKey = "MainPaymentLimit";
        public static IOrder? SetMainPaymentLimit(this IOrder order,
            PaymentLimit? paymentLimit,
            IOperationService operationService)
        {
            // Writes through TrySetExternalData and returns whatever order version that call
            // returns, which may be null.
            return order.TrySetExternalData(MainPaymentLimitKey, paymentLimit, operationService);
        }
        
        public static PaymentLimit? GetMainPaymentLimit(this IOrder order)
        {
            // Reads through PluginContext.Operations rather than a passed-in service; a failed
            // read is logged and yields null, which callers treat as no limit.
            try
            {
                return order.GetExternalData<PaymentLimit?>(MainPaymentLimitKey, PluginContext.Operations);                
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return null; 
            }
        }

        /// <summary>
        /// The stored limit, or an empty one, so that the order's JSON always carries an object.
        /// </summary>
        public static PaymentLimit GetPaymentLimit(this IOrder order)
        {
            return order.GetMainPaymentLimit() ?? new PaymentLimit();
        }
        
        /// <summary>
        /// Each write returns a new order version, so order is reassigned after every one, and the
        /// final version is what gets returned.
        /// </summary>
        public static IOrder? UpdatePaymentLimits(this IOrder order,
            [NotNull] IGuestClient guestClient,
            [NotNull] IPosConfig posConfig,
            [NotNull] IOperationService operationService)
        {
            try
            {
                // Retries up to 10 times, 500 ms apart, when a WalletIdNotFoundException occurs or
                // when the PaymentLimitNotFoundException condition set through OrInner matches,
                // which allows up to 11 attempts in all. If the last attempt also fails, the
                // exception reaches the matching catch below.
                Polly.Retry.RetryPolicy retryPolicy = Policy
                    .Handle<WalletIdNotFoundException>()
                    .OrInner<PaymentLimitNotFoundException>()
                    .WaitAndRetry(10, retryAttempt =>
                        {
                            return TimeSpan.FromMilliseconds(500);
                        } , (ex, timeSpan, retryNumber, context) => Log.Information(
                            "Get limits failed. Error: {Error}. Waiting {TimeSpan} before retrying. Attempt number {RetryNumber}. ",
                            ex.GetType().Name, timeSpan, retryNumber));
                // The pessimistic strategy abandons an attempt after 3 seconds even if the
                // delegate ignores cancellation.
                var timeoutPolicy = Polly.Policy.Timeout(3, Polly.Timeout.TimeoutStrategy.Pessimistic);
                
                // Works on the latest version of the order; if none is available, null is returned
                // and nothing is written.
                order = order.TryGetCurrentVersion();
                if (order is null) return null;
              
                // A null IsEnabled counts as disabled, and the order is returned without changing
                // its limit.
                if (!posConfig.IsEnabled.GetValueOrDefault())
                {
                    Log.Information("Обращение к POS пропущено так как POS отключен в конфигурации плагина.");
                    return order;
                }
              
                Guid? mainWalletId = posConfig.WalletId;
                // When no WalletId is configured, no limit or balance is written and the re-read
                // order is returned.
                if (mainWalletId is not null)
                {
                    // Thread sleep for 1 second to wait while iikoFront updates order
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));

                    Log.Information("Для поиска будет использован WalletId со значением: {WalletId}", mainWalletId);
                    // The retry wraps the timeout, so each attempt gets its own 3 seconds.
                    // TimeoutRejectedException is not a retried exception, so one timed-out
                    // attempt goes straight to its catch.
                    var walletInfo = retryPolicy
                        .Wrap(timeoutPolicy)
                        .Execute(() => order.GetWallet(mainWalletId.Value));
                    var programName = walletInfo.ProgramName;
                    var paymentLimit = walletInfo.PaymentLimit;
                    var customer = order.GetCustomer(operationService);
                    // The guest's main phone number is used as the card number for the wallet
                    // lookup.
                    var guestCardNumber = customer?.Phones.FirstOrDefault(item => item.IsMain)?.Value;
                    if (!string.IsNullOrWhiteSpace(guestCardNumber))
                    {
                        var userWallets = guestClient.GetWallets(guestCardNumber);
                        // The wallet whose name equals the program name, compared without regard
                        // to case, supplies the balance. For example, program "Bonus" matches
                        // wallet "BONUS"; with no wallets or no match the balance is 0.
                        decimal guestMainWalletBalance = userWallets?.Data.Wallets?
                            .FirstOrDefault(item => item.Name.Equals(programName, StringComparison.OrdinalIgnoreCase))
                            ?.Balance
                            ?? 0.0M;
                        order = order.SetClientBalance(guestMainWalletBalance, operationService);
                    }
                  
                    // The limit is stored even when no phone was found and the balance was not
                    // updated.
                    order = order.SetMainPaymentLimit(paymentLimit, operationService);
                    
                }
                return order;
            }
            catch(Resto.Front.Api.Exceptions.AuthenticationException)
            {
                // An authentication failure returns the order as it stands and does not store the
                // zero limit that the other failures store.
                return order;
            } 
            catch (Polly.Timeout.TimeoutRejectedException)
            {
                Log.Information("Не удалось обновить бонусные лимиты для заказа {OrderNumber}:{OrderId} из-за ошибки: {ExceptionName}",
                    order.Number, order.Id, nameof(Polly.Timeout.TimeoutRejectedException));
                // A zero MaxSum makes CalcPointsReserve stop at its limit check and return a
                // reserve of 0.
                order = order.SetMainPaymentLimit(new PaymentLimit(){ MaxSum = 0, MinSum = 0 }, operationService);
                return order;
            } 
            catch (WalletIdNotFoundException)
            {
                Log.Information("Не удалось обновить бонусные лимиты для заказа {OrderNumber}:{OrderId} из-за ошибки: {ExceptionName}",
                    order.Number, order.Id, nameof(WalletIdNotFoundException));
                order = order.SetMainPaymentLimit(new PaymentLimit(){ MaxSum = 0, MinSum = 0 }, operationService);
                return order;
            }
            catch (PaymentLimitNotFoundException)
            {
                Log.Information("Не удалось обновить бонусные лимиты для заказа {OrderNumber}:{OrderId} из-за ошибки: {ExceptionName}",
                    order.Number, order.Id, nameof(PaymentLimitNotFoundException));
                order = order.SetMainPaymentLimit(new PaymentLimit(){ MaxSum = 0, MinSum = 0 }, operationService);
                return order;
            }
            catch (Exception ex)
            {
                // Any other failure falls back to the same zero limit but is logged as a warning
                // with the exception attached.
                Log.Warning(ex, "Не удалось обновить бонусные лимиты для заказа {OrderNumber}:{OrderId} из-за ошибки: {ErrorMessage}",
                    order.Number, order.Id, ex.Message);
                order = order.SetMainPaymentLimit(new PaymentLimit(){ MaxSum = 0, MinSum = 0 }, operationService);
                return order;
            }
        }
    }
}
