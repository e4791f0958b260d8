// Stand-in for the iikoCard POS client and its loyalty server: the wallet models, the two
// exceptions, the guest client and the wallet lookup, answered from an in-memory store that
// whoever runs it fills.
using System;
using System.Collections.Generic;
using Clients.IikoCard.Pos.Exceptions;
using Clients.IikoCard.Pos.Interfaces;
using Clients.IikoCard.Pos.Models;
using Resto.Front.Api.Data.Orders;

namespace Clients.IikoCard.Pos
{
    /// <summary>
    /// The server's data: wallets by id, and each guest's wallets by card number.
    /// </summary>
    public static class IikoCardStore
    {
        public static Dictionary<Guid, Wallet> Wallets { get; } = new();
        public static Dictionary<string, List<GuestWallet>> GuestWallets { get; } = new();
        /// <summary>How long the server takes to answer a wallet lookup.</summary>
        public static TimeSpan ResponseTime { get; set; }
    }

    public class GuestClient : IGuestClient
    {
        public GuestWalletsResponse GetWallets(string cardNumber)
        {
            IikoCardStore.GuestWallets.TryGetValue(cardNumber, out var wallets);
            return new GuestWalletsResponse { Data = new GuestWallets { Wallets = wallets } };
        }
    }
}

namespace Clients.IikoCard.Pos.Models
{
    public class PaymentLimit
    {
        public decimal MaxSum { get; set; }
        public decimal MinSum { get; set; }
    }

    public class Wallet
    {
        public string ProgramName { get; set; }
        public PaymentLimit PaymentLimit { get; set; }
    }

    public class GuestWallet
    {
        public string Name { get; set; }
        public decimal Balance { get; set; }
    }

    public class GuestWallets
    {
        public List<GuestWallet> Wallets { get; set; }
    }

    public class GuestWalletsResponse
    {
        public GuestWallets Data { get; set; }
    }
}

namespace Clients.IikoCard.Pos.Exceptions
{
    public class WalletIdNotFoundException : Exception
    {
        public WalletIdNotFoundException(Guid walletId) : base($"Wallet {walletId} not found")
        {
        }
    }

    public class PaymentLimitNotFoundException : Exception
    {
        public PaymentLimitNotFoundException(Guid walletId) : base($"Wallet {walletId} has no payment limit")
        {
        }
    }
}

namespace Clients.IikoCard.Pos.Interfaces
{
    public interface IGuestClient
    {
        GuestWalletsResponse GetWallets(string cardNumber);
    }
}

namespace Clients.IikoCard.Pos.Extensions
{
    public static class OrderWalletExtensions
    {
        public static Wallet GetWallet(this IOrder order, Guid walletId)
        {
            System.Threading.Thread.Sleep(IikoCardStore.ResponseTime);
            if (!IikoCardStore.Wallets.TryGetValue(walletId, out var wallet))
                throw new WalletIdNotFoundException(walletId);
            if (wallet.PaymentLimit is null)
                throw new PaymentLimitNotFoundException(walletId);
            return wallet;
        }
    }
}
