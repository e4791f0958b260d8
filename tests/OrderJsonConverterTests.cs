/*
 * Serialises stub orders with OrderJsonConverter and checks what the JSON carries. It includes the
 * plug-in's own fields (the bill code from external data, the bonus flag and the payment limit),
 * the customer and a phone. The change log the converter writes lists payments and caps items at
 * 60 and modifiers at 10. Reading JSON back is expected to throw. MobileModelTests checks the
 * mobile client and coupon wrappers directly, without the host.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Clients.IikoCard.Pos.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.BeInTouch.App.Extensions.Order;
using Plugin.BeInTouch.App.Models;
using Plugin.BeInTouch.App.Serialization;
using Resto.Front.Api.Data.Orders;
using Stubs.Host;
using Xunit;

namespace Plugin.BeInTouch.App.Tests
{
    public class OrderJsonConverterTests : PluginTest
    {
        /// <summary>
        /// Passes through a string into a JObject so the assertions can index fields by name.
        /// </summary>
        private static JObject ToJson(IOrder order) =>
            JObject.Parse(JsonConvert.SerializeObject(order, new OrderJsonConverter()));

        [Fact]
        public void OrderJsonCarriesPluginFieldsAndCustomer()
        {
            // The non-main phone comes first and the main phone second; the JSON's Phone is
            // expected to be the first one, not the main one.
            var client = AddClient(new Phone { Value = "+79000000002" }, new Phone { IsMain = true, Value = "+79000000003" });
            var order = AddOrder(client);
            order.TrySetExternalData("BillCode", "B-1", Host);
            order.AsWithBonuses();
            order.SetMainPaymentLimit(new PaymentLimit { MaxSum = 250 }, Host);

            var json = ToJson(order);

            Assert.Equal(JTokenType.Array, json["Guests"].Type);
            Assert.Equal("B-1", (string)json["BillCode"]);
            Assert.True((bool)json["IsBonusesSpend"]);
            Assert.Equal(250, (decimal)json["PaymentLimit"]["MaxSum"]);
            Assert.Equal(client.Id, (Guid)json["Client"]["Id"]);
            Assert.Equal("+79000000002", (string)json["Phone"]);
        }

        [Fact]
        public void DeliveryOrderKeepsItsOwnPhoneAndGetsAnEmptyLimit()
        {
            // The customer is a known client, yet the JSON is expected to have no Client and to
            // keep the delivery order's own Phone.
            var order = new DeliveryOrder { Phone = "+79000000004", CustomerIds = new[] { AddClient(new Phone { Value = "+79000000002" }).Id } };
            Host.Orders.Add(order);

            var json = ToJson(order);

            Assert.Null(json["Client"]);
            Assert.Equal("+79000000004", (string)json["Phone"]);
            // With no limit ever set, PaymentLimit still appears as an empty object, not as null.
            Assert.Equal(JTokenType.Object, json["PaymentLimit"].Type);
            Assert.False((bool)json["IsBonusesSpend"]);
        }

        [Fact]
        public void OrderLogListsPaymentsAndCapsItemsAndModifiers()
        {
            var order = AddOrder();
            order.Payments = new[] { new PaymentItem { Type = new PaymentType { Name = "Cash" }, Sum = 50 } };
            // Eleven modifiers on the first item and 61 items in all: each count is one over the
            // cap the log keeps, so both truncation notes must appear with their totals.
            var modifiers = Enumerable.Range(0, 11).Select(i => new OrderModifierItem { Product = new Product { Name = $"M{i}" } }).ToArray();
            order.Items = Enumerable.Range(0, 61)
                .Select(i => new OrderProductItem { Product = new Product { Name = $"P{i}" }, AssignedModifiers = i == 0 ? modifiers : new OrderModifierItem[0] })
                .ToArray();

            // Only the log written while serialising is checked here; the JSON itself is
            // discarded.
            ToJson(order);

            // Single requires exactly one change line, so serialising once must log exactly once.
            var log = HostLog.Lines.Single(line => line.Contains("has been changed"));
            Assert.Contains(" Payments:\n  Cash:50\n", log);
            Assert.Equal(60, Regex.Matches(log, "  - Product ").Count);
            Assert.Contains("truncated, total items: 61", log);
            Assert.Equal(10, Regex.Matches(log, @"     \* Id:").Count);
            Assert.Contains("truncated modifiers, total: 11", log);
        }

        [Fact]
        public void ReadingAnOrderIsRefused()
        {
            // Every argument is null, so the refusal is expected before any of them is used.
            Assert.Throws<NotSupportedException>(() => new OrderJsonConverter().ReadJson(null, typeof(IOrder), null, null));
        }
    }

    public class MobileModelTests
    {
        [Fact]
        public void MobileModelsKeepMainPhoneAndCouponNumber()
        {
            // Unlike the order JSON, the mobile client keeps the main phone, here the second one.
            var client = new Client { Phones = new[] { new Phone { Value = "+79000000002" }, new Phone { IsMain = true, Value = "+79000000003" } } };
            Assert.Equal("+79000000003", new MobileClient(client).Phones);

            var info = new IikoCard51OrderInfo { Coupon = new IikoCard51Coupon { Number = "C-7" } };
            Assert.Equal("C-7", new MobileIikoCard51OrderInfo(info).Coupon);
            // A missing coupon gives an empty string, not null.
            Assert.Equal("", new MobileIikoCard51OrderInfo(new IikoCard51OrderInfo()).Coupon);
        }
    }
}
