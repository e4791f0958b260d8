/*
 * Checks the points reserve the plug-in computes for an order. It starts from the guest's bonus
 * balance and takes off the reserves on the guest's other orders and the bonus payments already
 * made in the order's group. The result is capped by the wallet's payment limit and by the order's
 * unpaid sum. Zero results are checked for a paid order, a zero limit and over-reservation, and a
 * reserve that was set is read back from the order and by its id.
 */
using System.Linq;
using Plugin.BeInTouch.App.Extensions.Order;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Stubs.Host;
using Xunit;

namespace Plugin.BeInTouch.App.Tests
{
    public class PointsReserveTests : PluginTest
    {
        private decimal CalcPointsReserve(IOrder order) =>
            order.CalcPointsReserve(Host, PluginContext.GuestClient, PluginContext.PosConfig);

        [Fact]
        public void ReserveIsBalanceLessOtherReservesAndGroupBonusesCapped()
        {
            var guest = AddGuestWithWallet(maxSum: 250, balance: 1000);
            var bonus = new PaymentType { Name = "Bonus", Kind = PaymentTypeKind.External };
            Host.PaymentTypes.Add(bonus);
            var order = AddOrder(guest, resultSum: 400);
            // 300 is reserved on another order of the same guest, while the 100 on another
            // client's order must not count.
            AddOrder(guest).SetPointsReserve(300, Host);
            AddOrder(AddClient()).SetPointsReserve(100, Host);
            var paid = AddOrder(guest);
            paid.Status = OrderStatus.Closed;
            paid.Payments = new[]
            {
                new PaymentItem { Type = bonus, Sum = 200 },
                new PaymentItem { Type = new PaymentType { Name = "Cash" }, Sum = 50 }
            };
            // Linking the closed order to this one puts its bonus payment of 200 into the group,
            // while the cash payment of 50 is left out of the 500.
            paid.SetParentId(order.Id);
            order.SetPointsReserve(0, Host);

            // 1000 - 300 - 200 = 500, capped by the limit of 250.
            Assert.Equal(250, CalcPointsReserve(order));

            // Capped by the unpaid 400 instead.
            PosWallet.PaymentLimit.MaxSum = 1000;
            Assert.Equal(400, CalcPointsReserve(order));

            // The parent's reserve of 300 less the 200 used in its group.
            order.SetPointsReserve(300, Host);
            // Once the order holds its own reserve, that reserve rather than the balance is the
            // starting point.
            Assert.Equal(100, CalcPointsReserve(order));
        }

        [Fact]
        public void ReserveIsZeroWhenPaidWithoutLimitOrOverReserved()
        {
            var guest = AddGuestWithWallet(maxSum: 250, balance: 1000);
            var order = AddOrder(guest, resultSum: 400);

            order.ProcessedPaymentsSum = 400;
            // A fully paid order gives zero and its limit is not stored at all, so the limit stays
            // null.
            Assert.Equal(0, CalcPointsReserve(order));
            Assert.Null(order.GetMainPaymentLimit());

            order.ProcessedPaymentsSum = 0;
            PosWallet.PaymentLimit.MaxSum = 0;
            // A wallet limit of zero gives zero even with balance left.
            Assert.Equal(0, CalcPointsReserve(order));

            PosWallet.PaymentLimit.MaxSum = 250;
            AddOrder(guest).SetPointsReserve(1200, Host);
            // Reserves of 1200 elsewhere exceed the balance of 1000; the result is zero rather
            // than negative, and a warning is logged.
            Assert.Equal(0, CalcPointsReserve(order));
            Assert.Contains(HostLog.Lines, line => line.StartsWith("WARN"));
        }

        [Fact]
        public void SetPointsReserveIsReadBackFromOrderAndCache()
        {
            var order = AddOrder();

            order.SetPointsReserve(120, Host);

            Assert.Equal(120, order.GetPointsReserve());
            // Reading it back by order id as well means the reserve is also kept in the cache.
            Assert.Equal(120, order.Id.GetPointsReserve());
        }
    }
}
