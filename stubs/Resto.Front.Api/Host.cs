// Stand-in for the host program itself: an in-memory operation service, plain classes
// for the objects it hands out, and a log that writes each line with its level to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;

namespace Stubs.Host
{
    public class ConsoleLog : ILog
    {
        public void Info(string message) => Console.WriteLine($"INFO {message}");
        public void Warn(string message) => Console.WriteLine($"WARN {message}");
        public void Error(string message) => Console.WriteLine($"ERROR {message}");
        public void Error(string message, Exception exception) => Console.WriteLine($"ERROR {message} {exception}");
    }

    /// <summary>
    /// Orders, clients, users' pins and payment types are filled by whoever runs the host.
    /// </summary>
    public class InMemoryOperationService : IOperationService
    {
        private sealed class Credentials : ICredentials
        {
        }

        private readonly Dictionary<(Guid OrderId, string Key), string> _externalData = new();

        public List<Order> Orders { get; } = new();
        public List<Client> Clients { get; } = new();
        public HashSet<string> Pins { get; } = new();
        public List<IPaymentType> PaymentTypes { get; } = new();

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool excludeDeliveryOrders = false) =>
            Orders.Where(o => (includeDeleted || o.Status != OrderStatus.Deleted)
                              && !(excludeDeliveryOrders && o is IDeliveryOrder)).ToList();

        public IOrder TryGetOrderById(Guid orderId) => Orders.FirstOrDefault(o => o.Id == orderId);

        public IClient TryGetClientById(Guid clientId) => Clients.FirstOrDefault(c => c.Id == clientId);

        public IClient TryGetClientByPhone(string phone, ICredentials credentials) =>
            Clients.FirstOrDefault(c => c.Phones.Any(p => p.Value == phone));

        public void AddClientToOrder(IOrder order, IClient client, ICredentials credentials)
        {
            var stored = Orders.First(o => o.Id == order.Id);
            stored.CustomerIds = stored.CustomerIds.Append(client.Id).ToList();
            stored.Revision++;
        }

        public ICredentials AuthenticateByPin(string pin) =>
            Pins.Contains(pin) ? new Credentials() : throw new AuthenticationException("Unknown pin");

        public IReadOnlyList<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            _externalData[(order.Id, key)] = value;
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            _externalData.TryGetValue((order.Id, key), out var value) ? value : null;
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public int Revision { get; set; }
        public decimal ResultSum { get; set; }
        public decimal ProcessedPaymentsSum { get; set; }
        public IReadOnlyList<IPaymentItem> Payments { get; set; } = new IPaymentItem[0];
        public IReadOnlyList<IOrderRootItem> Items { get; set; } = new IOrderRootItem[0];
        public IReadOnlyList<IOrderGuestItem> Guests { get; set; } = new IOrderGuestItem[0];
        public IReadOnlyList<Guid> CustomerIds { get; set; } = new Guid[0];
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public IAddress Address { get; set; }
        public string Phone { get; set; }
    }

    public class OrderProductItem : IOrderProductItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public OrderItemStatus Status { get; set; }
        public bool Deleted { get; set; }
        public IProduct Product { get; set; }
        public IProductSize Size { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; set; } = new IOrderModifierItem[0];
    }

    public class OrderModifierItem : IOrderModifierItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
    }

    public class Product : IProduct
    {
        public string Name { get; set; }
    }

    public class Client : IClient
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public IReadOnlyList<IPhone> Phones { get; set; } = new IPhone[0];
    }

    public class Phone : IPhone
    {
        public bool IsMain { get; set; }
        public string Value { get; set; }
    }

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
    }

    public class PaymentItem : IPaymentItem
    {
        public IPaymentType Type { get; set; }
        public decimal Sum { get; set; }
    }

    public class IikoCard51OrderInfo : IIikoCard51OrderInfo
    {
        public IIikoCard51Coupon Coupon { get; set; }
    }

    public class IikoCard51Coupon : IIikoCard51Coupon
    {
        public string Number { get; set; }
    }
}
