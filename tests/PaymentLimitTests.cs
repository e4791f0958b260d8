/*
 * Checks how an order's payment limit and guest balance are fetched from the card service and
 * stored. It also covers when that step is skipped, when a zero limit is stored, how the
 * with-bonuses flag brings a fresh limit along and how a client is attached by phone. Wallets and
 * the response delay come from IikoCardStore, which PluginTest resets before every test.
 */
using System;
using Clients.IikoCard.Pos;
using Plugin.BeInTouch.App.Extensions.Order;
using Plugin.BeInTouch.App.Models;
using Stubs.Host;
using Xunit;

namespace Plugin.BeInTouch.App.Tests
{
    public class PaymentLimitTests : PluginTest
    {
        [Fact]
        public void UpdatePaymentLimitsStoresLimitAndBalanceOfProgramWallet()
        {
            var order = AddOrder(AddGuestWithWallet(maxSum: 250, balance: 1000));

            // Of the guest's two wallets, the balance of 1000 comes from "BONUS", which matches
            // the POS wallet's program "Bonus" despite the case; it can be read both from the
            // returned order and by the order id.
            var updated = order.UpdatePaymentLimits(PluginContext.GuestClient, PluginContext.PosConfig, Host);

            Assert.Equal(250, updated.GetMainPaymentLimit().MaxSum);
            Assert.Equal(1000, updated.GetGuestBalance());
            Assert.Equal(1000, order.Id.GetGuestBalance());
        }

        [Fact]
        public void UpdatePaymentLimitsSkipsDisabledPosStoresZeroForUnknownOrSlowWalletAndNeedsCurrentOrder()
        {
            var order = AddOrder(AddGuestWithWallet(maxSum: 250, balance: 1000));
            var guestClient = PluginContext.GuestClient;

            // A new Order that was never added to the host gives null, so an update works only on
            // an order the host knows.
            Assert.Null(new Order().UpdatePaymentLimits(guestClient, PluginContext.PosConfig, Host));

            // With the POS disabled nothing is stored, so the limit stays null.
            order.UpdatePaymentLimits(guestClient, new PosConfig { IsEnabled = false, WalletId = PluginContext.PosConfig.WalletId }, Host);
            Assert.Null(order.GetMainPaymentLimit());

            // An unknown wallet id still stores a limit, but with MaxSum zero.
            order.UpdatePaymentLimits(guestClient, new PosConfig { IsEnabled = true, WalletId = Guid.NewGuid() }, Host);
            Assert.Equal(0, order.GetMainPaymentLimit().MaxSum);

            // A lookup slower than the three-second timeout stores a zero limit too.
            IikoCardStore.ResponseTime = TimeSpan.FromSeconds(5);
            order.UpdatePaymentLimits(guestClient, PluginContext.PosConfig, Host);
            Assert.Equal(0, order.GetMainPaymentLimit().MaxSum);
        }

        [Fact]
        public void WithBonusesFlagIsSetWithFreshLimitAndCleared()
        {
            var order = AddOrder(AddGuestWithWallet(maxSum: 250, balance: 1000));
            Assert.False(order.CheckWithBonuses());

            // AsWithBonuses fetches the limit itself, so 250 is there without a separate
            // UpdatePaymentLimits call.
            Assert.True(order.AsWithBonuses().CheckWithBonuses());
            Assert.Equal(250, order.GetMainPaymentLimit().MaxSum);

            Assert.False(order.AsWithoutBonuses().CheckWithBonuses());
        }

        [Fact]
        public void AddClientPutsTheGuestWithThisPhoneOnTheOrder()
        {
            var client = AddClient(new Phone { Value = "+79000000002" });
            var order = AddOrder();

            // The client is found by phone through the host, and GetCustomer reads that customer
            // back from the host.
            order.AddClient("+79000000002");
            Assert.Equal(client.Id, order.GetCustomer(Host).Id);

            // A phone that belongs to no client is expected to raise InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => order.AddClient("+79000000003"));
        }
    }
}
