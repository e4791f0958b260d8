/*
 * Base for the plug-in tests: each test gets its own in-memory host, a log that records lines and
 * cleared card-service stores, then starts the plug-in and disposes it afterwards. The host, the
 * log and the stores live in static contexts shared by all tests, which is why parallel runs are
 * turned off for the assembly. Helpers add orders and clients to the host and set up a guest whose
 * card holds a bonus wallet.
 */
using System;
using System.Collections.Generic;
using Clients.IikoCard.Pos;
using Clients.IikoCard.Pos.Models;
using Plugin.BeInTouch.App.Models;
using Plugin.Extension;
using Resto.Front.Api;
using Stubs.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.BeInTouch.App.Tests
{
    /// <summary>
    /// Plays the host for each test: a fresh in-memory host and log, then the plug-in's start.
    /// </summary>
    public abstract class PluginTest : IDisposable
    {
        protected readonly InMemoryOperationService Host = new();
        protected readonly RecordingLog HostLog = new();
        private readonly BeInTouchPlugin _plugin;

        /// <summary>
        /// The order of steps matters: the host, the log, the pin and the cleared stores must all
        /// be in place before the plug-in is constructed, since its start already writes a line to
        /// the host log.
        /// </summary>
        protected PluginTest()
        {
            Resto.Front.Api.PluginContext.Log = HostLog;
            Resto.Front.Api.PluginContext.Operations = Host;
            // Without this pin in Pins, the in-memory host's AuthenticateByPin throws for
            // Consts.IikoUserPin.
            Host.Pins.Add(Consts.IikoUserPin);
            IikoCardStore.Wallets.Clear();
            IikoCardStore.GuestWallets.Clear();
            IikoCardStore.ResponseTime = TimeSpan.Zero;
            _plugin = new BeInTouchPlugin();
        }

        public void Dispose() => _plugin.Dispose();

        protected Order AddOrder(Client customer = null, decimal resultSum = 0)
        {
            // Numbers count up from 1 in the order that orders are added to the host.
            var order = new Order { Number = Host.Orders.Count + 1, ResultSum = resultSum };
            if (customer != null) order.CustomerIds = new[] { customer.Id };
            Host.Orders.Add(order);
            return order;
        }

        protected Client AddClient(params Phone[] phones)
        {
            var client = new Client { Phones = phones };
            Host.Clients.Add(client);
            return client;
        }

        /// <summary>
        /// Enables the POS with a wallet of the program "Bonus"; the guest's card holds a wallet of
        /// that program (named in another case) and one of another program.
        /// </summary>
        protected Client AddGuestWithWallet(decimal maxSum, decimal balance)
        {
            var walletId = Guid.NewGuid();
            // The program name "Bonus" differs only in case from the guest wallet "BONUS", so a
            // balance of 1000 in the results shows the match ignores case; the "Other" wallet with
            // balance 5 must never be picked.
            IikoCardStore.Wallets[walletId] = new Wallet { ProgramName = "Bonus", PaymentLimit = new PaymentLimit { MaxSum = maxSum } };
            IikoCardStore.GuestWallets["+79000000001"] = new List<GuestWallet>
            {
                new() { Name = "Other", Balance = 5 },
                new() { Name = "BONUS", Balance = balance }
            };
            PluginContext.PosConfig = new PosConfig { IsEnabled = true, WalletId = walletId };
            // The guest wallets are stored under the main phone, which is second in the list; the
            // first phone has none.
            return AddClient(new Phone { Value = "+79000000009" }, new Phone { IsMain = true, Value = "+79000000001" });
        }

        /// <summary>
        /// Needs AddGuestWithWallet to have run first; if WalletId is null, reading Value throws
        /// InvalidOperationException.
        /// </summary>
        protected static Wallet PosWallet => IikoCardStore.Wallets[PluginContext.PosConfig.WalletId!.Value];
    }

    /// <summary>
    /// Keeps each line in memory with its level prefix, and only an exception's Message, so tests
    /// can compare whole lines exactly.
    /// </summary>
    public class RecordingLog : ILog
    {
        public List<string> Lines { get; } = new();
        public void Info(string message) => Lines.Add($"INFO {message}");
        public void Warn(string message) => Lines.Add($"WARN {message}");
        public void Error(string message) => Lines.Add($"ERROR {message}");
        public void Error(string message, Exception exception) => Lines.Add($"ERROR {message} {exception.Message}");
    }
}
