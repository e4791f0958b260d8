// Stand-in for the host's SDK (Resto.Front.Api): the plug-in's entry points,
// the host's log and the operation service, with only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api
{
    /// <summary>
    /// What the host hands to its plug-ins; the host sets both before it creates them.
    /// </summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }

        public static IOperationService Operations { get; set; }
    }

    /// <summary>
    /// The class that the host creates, through its public parameterless constructor.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false, bool excludeDeliveryOrders = false);
        IOrder TryGetOrderById(Guid orderId);
        IClient TryGetClientById(Guid clientId);
        IClient TryGetClientByPhone(string phone, ICredentials credentials);
        void AddClientToOrder(IOrder order, IClient client, ICredentials credentials);
        ICredentials AuthenticateByPin(string pin);
        IReadOnlyList<IPaymentType> GetPaymentTypes();
        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface ICredentials
    {
    }
}
