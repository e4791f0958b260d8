/*
 * Writes an IOrder as one JSON object, then fills in fields that the plain serialization left
 * missing or empty. WriteJson builds a second serializer with the caller's settings and every
 * converter except this one, and turns the order into a JObject with it. It then rewrites Guests,
 * fills the bill code, bonus flag and payment limit, and adds the client and phone for
 * non-delivery orders, in that order. The finished token is logged together with payments and
 * items before it is written. Reading JSON back is not supported.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.BeInTouch.App.Extensions.Order;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.BeInTouch.App.Serialization
{
    /// <summary>
    /// Конвертер сериализации заказа.
    /// </summary>
    public sealed class OrderJsonConverter : JsonConverter
    {
        /// <summary>
        /// With CanRead false, Json.NET does not use this converter when deserializing, so ReadJson
        /// is normally never reached.
        /// </summary>
        public override bool CanRead => false;

        /// <summary>
        /// Matches IOrder and every type implementing it, delivery orders included; a null type
        /// returns false instead of throwing.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType != null && typeof(IOrder).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (value == null)
            {
                // A null order is written as JSON null, and nothing is normalized or logged.
                writer.WriteNull();
                return;
            }

            // Используем упрощённый сериализатор без этого конвертера
            // для создания токена, затем нормализуем его.
            var innerSerializer = CreateSerializerWithoutThisConverter(serializer);

            if (value is IOrder order)
            {
                // The inner serializer is required here: the outer one would pick this converter
                // again for the same IOrder and call WriteJson again without end.
                var token = JObject.FromObject(order, innerSerializer);

                // Гости
                NormalizeGuests(token, order, innerSerializer);

                // Поля BeInTouch и платежные лимиты
                NormalizeBitFields(token, order, innerSerializer);

                // Клиент и телефон
                NormalizeClientFields(token, order, innerSerializer);

                // Логирование
                TryLogOrder(order, token);

                // The token is written only after every normalization step and the log, so the
                // output matches the logged values.
                token.WriteTo(writer);
                return;
            }

            // Reached for any non-null value that is not an IOrder; the message names the value's
            // actual runtime type.
            throw new JsonSerializationException(
                $"{nameof(OrderJsonConverter)} ожидает объект, реализующий {nameof(IOrder)}, " +
                $"но получил: {value.GetType().FullName}");
        }

        public override object ReadJson(
            JsonReader reader,
            Type objectType,
            object existingValue,
            JsonSerializer serializer)
        {
            // Every call throws, so this converter cannot be used to read an order.
            throw new NotSupportedException($"{nameof(OrderJsonConverter)} поддерживает только сериализацию (WriteJson).");
        }

        /// <summary>
        /// Builds a fresh JsonSerializer with the outer serializer's settings and converters, but
        /// without OrderJsonConverter, so nested serialization of the order cannot come back here.
        /// </summary>
        private static JsonSerializer CreateSerializerWithoutThisConverter(JsonSerializer serializer)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Each setting is copied by hand; any setting left out of this list keeps the
            // JsonSerializer default in the inner serializer.
            var innerSerializer = new JsonSerializer
            {
                CheckAdditionalContent = serializer.CheckAdditionalContent,
                ConstructorHandling = serializer.ConstructorHandling,
                Context = serializer.Context,
                ContractResolver = serializer.ContractResolver,
                Culture = serializer.Culture,
                DateFormatHandling = serializer.DateFormatHandling,
                DateFormatString = serializer.DateFormatString,
                DateParseHandling = serializer.DateParseHandling,
                DateTimeZoneHandling = serializer.DateTimeZoneHandling,
                DefaultValueHandling = serializer.DefaultValueHandling,
                EqualityComparer = serializer.EqualityComparer,
                FloatFormatHandling = serializer.FloatFormatHandling,
                FloatParseHandling = serializer.FloatParseHandling,
                Formatting = serializer.Formatting,
                MaxDepth = serializer.MaxDepth,
                MetadataPropertyHandling = serializer.MetadataPropertyHandling,
                MissingMemberHandling = serializer.MissingMemberHandling,
                NullValueHandling = serializer.NullValueHandling,
                ObjectCreationHandling = serializer.ObjectCreationHandling,
                PreserveReferencesHandling = serializer.PreserveReferencesHandling,
                ReferenceLoopHandling = serializer.ReferenceLoopHandling,
                StringEscapeHandling = serializer.StringEscapeHandling,
                TraceWriter = serializer.TraceWriter,
                TypeNameAssemblyFormatHandling = serializer.TypeNameAssemblyFormatHandling,
                TypeNameHandling = serializer.TypeNameHandling,
                Binder = serializer.Binder,
                SerializationBinder = serializer.SerializationBinder
            };

            // Копируем конвертеры, кроме этого OrderJsonConverter.
            foreach (var converter in serializer.Converters)
            {
                // Converters are skipped by type, not by instance, so every OrderJsonConverter
                // registered on the outer serializer is left out.
                if (converter is OrderJsonConverter)
                {
                    continue;
                }

                // The same converter instances are shared with the outer serializer, and their
                // order is kept.
                innerSerializer.Converters.Add(converter);
            }

            return innerSerializer;
        }

        /// <summary>
        /// Нормализация гостей (Guests) в токене заказа.
        /// </summary>
        private static void NormalizeGuests(JObject token, IOrder source, JsonSerializer serializer)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // A null or empty Guests collection becomes an empty list, so the output always
            // carries Guests as a JSON array, [] when there are no guests.
            var guests = source.Guests?.Any() != true
                ? Enumerable.Empty<IOrderGuestItem>().ToList()
                : source.Guests;

            // Overwrites whatever the first serialization pass produced for Guests.
            token["Guests"] = JArray.FromObject(guests, serializer);
        }

        /// <summary>
        /// Нормализация полей BeInTouch заказа (BillCode, IsBonusesSpend, PaymentLimit).
        /// </summary>
        private static void NormalizeBitFields(JObject token, IOrder order, JsonSerializer serializer)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Код накладной
            if (string.IsNullOrEmpty(token["BillCode"]?.Type == JTokenType.String
                ? token["BillCode"].ToString()
                : null))
            {
                // BillCode is replaced only when it is missing, not a string, or an empty string;
                // a numeric value counts as missing. A null from GetBillCode becomes "", so the
                // property always ends up as a string.
                token["BillCode"] = JToken.FromObject(order.GetBillCode() ?? string.Empty, serializer);
            }

            // Признак использования бонусов
            if (token["IsBonusesSpend"]?.Type != JTokenType.Boolean)
            {
                // Any value that is not a JSON boolean is replaced by CheckWithBonuses(),
                // including a missing value, null, or the string "true". This guarantees the bool
                // read in TryLogOrder.
                token["IsBonusesSpend"] = JToken.FromObject(order.CheckWithBonuses(), serializer);
            }

            // Ограничения суммы заказа для данного гостя
            if (token["PaymentLimit"] == null
                || token["PaymentLimit"].Type == JTokenType.Null)
            {
                // Only a missing or null PaymentLimit is filled. Because JObject.FromObject is
                // used, the GetPaymentLimit result must serialize to a JSON object.
                token["PaymentLimit"] = JObject.FromObject(order.GetPaymentLimit(), serializer);
            }
        }

        /// <summary>
        /// Нормализация клиентских полей заказа (Client, Phone).
        /// </summary>
        private static void NormalizeClientFields(JObject token, IOrder order, JsonSerializer serializer)
        {
            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            // Delivery orders keep Client and Phone as first serialized; only other orders are
            // filled from the client lookup.
            if (order is IDeliveryOrder)
            {
                return;
            }

            // Only the first customer id is used; a null list, an empty list or a Guid.Empty first
            // id ends this step without changes.
            var customerId = order.CustomerIds?.FirstOrDefault() ?? Guid.Empty;
            if (customerId == Guid.Empty)
            {
                return;
            }

            // A null lookup result leaves both Client and Phone exactly as the first pass wrote
            // them.
            var client = PluginContext.Operations.TryGetClientById(customerId);
            if (client == null)
            {
                return;
            }

            // Подмешиваем клиента, если не десериализовался
            if (token["Client"] == null || token["Client"].Type == JTokenType.Null)
            {
                // An existing non-null Client value is kept; the looked-up client is serialized
                // with the inner serializer, so the copied converters still apply to it.
                token["Client"] = JObject.FromObject(client, serializer);
            }

            // Unlike MobileClient, this takes the first phone in the list whether or not it is
            // marked main; a client with no phones gives "".
            var phone = client.Phones?.FirstOrDefault()?.Value ?? string.Empty;

            if (token["Phone"] == null
                || token["Phone"].Type == JTokenType.Null
                || string.IsNullOrEmpty(token["Phone"].ToString()))
            {
                // Phone is replaced when it is missing, null, or its text is empty; a non-empty
                // phone already in the token is kept.
                token["Phone"] = JToken.FromObject(phone, serializer);
            }
        }

        /// <summary>
        /// Логирует заказ: основные поля и список позиций.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="token"></param>
        private static void TryLogOrder(IOrder order, JObject token)
        {
            // The whole log step is wrapped so that any failure is logged as an error and never
            // stops the order from being written.
            try
            {
                // Values are read back from the normalized token, not from the order, so the log
                // shows exactly what will be written.
                var billCode = token?["BillCode"]?.ToString() ?? string.Empty;
                // By now IsBonusesSpend is a JSON boolean, because NormalizeBitFields replaced any
                // other value.
                var isBonusesSpend = token?["IsBonusesSpend"]?.ToObject<bool>() ?? false;
                var phone = token?["Phone"]?.ToString() ?? string.Empty;
                // maxSum stays null when PaymentLimit has no MaxSum property, and then prints as
                // an empty value.
                var maxSum = token?["PaymentLimit"]?["MaxSum"]?.ToObject<decimal?>();

                var log = new StringBuilder();

                if (order is IDeliveryOrder deliveryOrder)
                {
                    // Delivery orders log their address as compact JSON, or as "" when no IAddress
                    // is available.
                    var deliveryAddress = GetDeliveryAddressForLog(deliveryOrder);
                    log
                        .AppendFormat("Delivery order {0}:{1} has been changed.\n", order.Number, order.Id)
                        .AppendFormat(" BillCode:{0}\n", billCode)
                        .AppendFormat(" IsBonusesSpend:{0}\n", isBonusesSpend)
                        .AppendFormat(" Phone:{0}\n", phone)
                        .AppendFormat(" Address:{0}\n", deliveryAddress);
                    // For delivery orders, only MaxSum is added when a phone is present; guest
                    // balance and points reserve are not logged.
                    if (!string.IsNullOrWhiteSpace(phone))
                    {
                        log.AppendFormat("  MaxSum:{0}\n", maxSum);
                    }
                }
                else
                {
                    log
                        .AppendFormat("Order {0}:{1} has been changed.\n", order.Number, order.Id)
                        .AppendFormat(" BillCode:{0}\n", billCode)
                        .AppendFormat(" IsBonusesSpend:{0}\n", isBonusesSpend)
                        .AppendFormat(" Phone:{0}\n", phone);
                    if (!string.IsNullOrWhiteSpace(phone))
                    {
                        // Non-delivery orders with a non-blank phone also log guest balance,
                        // MaxSum and points reserve. The phone may have been filled in from the
                        // client lookup.
                        log.AppendFormat("  GuestBalance:{0}\n", order.GetGuestBalance())
                           .AppendFormat("  MaxSum:{0}\n", maxSum)
                           .AppendFormat("  PointsReserve:{0}\n", order.GetPointsReserve());
                    }
                }

                if (order.Payments != null && order.Payments.Any())
                {
                    log.Append(" Payments:\n");
                    foreach (var payment in order.Payments)
                    {
                        // Each payment gives one line such as "  Cash:100", with the payment type
                        // name and sum.
                        log.AppendFormat("  {0}:{1}\n", payment.Type.Name, payment.Sum);
                    }
                }

                // Item lines come after payments and before ParentId, Status and Revision.
                // Revision is the last line and has no trailing newline.
                TryAppendOrderItemsLog(log, order);

                log
                    .AppendFormat(" ParentId:{0}\n", order.GetParentId())
                    .AppendFormat(" Status:{0}\n", order.Status)
                    .AppendFormat(" Revision:{0}", order.Revision);

                // The whole multi-line text goes out as a single Information entry.
                Serilog.Log.Information(log.ToString());
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Добавляет лог содержимого заказа (OrderItems).
        /// </summary>
        /// <param name="log"></param>
        /// <param name="order"></param>
        private static void TryAppendOrderItemsLog(StringBuilder log, IOrder order)
        {
            try
            {
                if (log == null || order == null) return;

                var items = order.Items;
                // With no items, not even the " Items:" header is written.
                if (items == null || items.Count == 0) return;

                log.Append(" Items:\n");

                // Технический дамп состава с учетом статусов
                foreach (var group in items
                             .Where(i => i != null)
                             .GroupBy(i => i.Status)
                             .OrderBy(g => g.Key))
                {
                    // Null items are left out of the counts, and groups are sorted by status
                    // value. Example: statuses A, A, B with one deleted A give "Status:A Count:2
                    // Deleted:1" and "Status:B Count:1 Deleted:0".
                    var deleted = group.Count(i => i.Deleted);
                    log.AppendFormat(
                        "  Status:{0} Count:{1} Deleted:{2}\n",
                        group.Key,
                        group.Count(),
                        deleted);
                }

                // Прямые позиции
                var count = items.Count;
                // At most the first 60 items get their own line. With 75 items, indexes 0–59 are
                // printed and the note reports 75. Null items still use up slots among the 60, so
                // fewer lines may appear.
                var maxLines = Math.Min(count, 60);
                for (var i = 0; i < maxLines; i++)
                {
                    var root = items[i];
                    if (root == null) continue;

                    AppendOrderItemLine(log, root);
                }

                if (count > maxLines)
                {
                    log.AppendFormat("  ... truncated, total items: {0}\n", count);
                }
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Writes one line for a root item, followed by its modifiers for products and compounds.
        /// The first matching case wins: product, compound, service, then a generic line, and each
        /// case returns.
        /// </summary>
        private static void AppendOrderItemLine(StringBuilder log, IOrderRootItem rootItem)
        {
            try
            {
                if (log == null || rootItem == null) return;

                // The runtime class name is used only by the generic fallback line at the end.
                var itemType = rootItem.GetType().Name;

                if (rootItem is IOrderProductItem product)
                {
                    var productName = product.Product?.Name ?? string.Empty;
                    var sizeName = product.Size?.Name ?? string.Empty;

                    log.AppendFormat(
                        "  - Product Id:{0} Status:{1} Deleted:{2} Name:\"{3}\" Size:\"{4}\" Amount:{5} Price:{6}\n",
                        product.Id,
                        product.Status,
                        product.Deleted,
                        productName,
                        sizeName,
                        product.Amount,
                        product.Price);

                    // Модификаторы позиции
                    if (product.AssignedModifiers != null && product.AssignedModifiers.Any())
                    {
                        var totalModifiers = 0;
                        var shownModifiers = 0;
                        const int maxModifiersToShow = 10;
                        var hasAnyModifierBlock = false;

                        // Null modifiers are skipped and not counted, so a list of only nulls
                        // prints no header. Past 10 shown, the loop keeps counting without
                        // printing. Example: 13 modifiers print 10 lines and then "total: 13".
                        foreach (var modifier in product.AssignedModifiers.Where(m => m != null))
                        {
                            totalModifiers += 1;

                            if (!hasAnyModifierBlock)
                            {
                                log.Append("    Modifiers:\n");
                                hasAnyModifierBlock = true;
                            }

                            if (shownModifiers >= maxModifiersToShow)
                            {
                                continue;
                            }

                            shownModifiers += 1;

                            log.AppendFormat(
                                "     * Id:{0} Deleted:{1} Name:\"{2}\" Amount:{3} Price:{4}\n",
                                modifier.Id,
                                modifier.Deleted,
                                modifier.Product?.Name ?? string.Empty,
                                modifier.Amount,
                                modifier.Price);
                        }

                        // The note appears only when more than ten non-null modifiers were
                        // counted.
                        if (hasAnyModifierBlock && totalModifiers > maxModifiersToShow)
                        {
                            log.AppendFormat(
                                "     ... truncated modifiers, total: {0}\n",
                                totalModifiers);
                        }
                    }

                    return;
                }

                if (rootItem is IOrderCompoundItem compound)
                {
                    // Primary and secondary component names fall back to "" when the component or
                    // its product is null.
                    var primaryName = compound.PrimaryComponent?.Product?.Name ?? string.Empty;
                    var secondaryName = compound.SecondaryComponent?.Product?.Name ?? string.Empty;
                    var sizeName = compound.Size?.Name ?? string.Empty;

                    log.AppendFormat(
                        "  - Compound Id:{0} Status:{1} Deleted:{2} Amount:{3} Size:\"{4}\" Primary:\"{5}\" Secondary:\"{6}\"\n",
                        compound.Id,
                        compound.Status,
                        compound.Deleted,
                        compound.Amount,
                        sizeName,
                        primaryName,
                        secondaryName);

                    if (compound.CommonModifiers != null && compound.CommonModifiers.Any())
                    {
                        var totalModifiers = 0;
                        var shownModifiers = 0;
                        const int maxModifiersToShow = 10;
                        var hasAnyModifierBlock = false;

                        // Common modifiers follow the same rules as product modifiers: nulls are
                        // skipped, at most 10 lines are shown, and the full total goes in the
                        // note.
                        foreach (var modifier in compound.CommonModifiers.Where(m => m != null))
                        {
                            totalModifiers += 1;

                            if (!hasAnyModifierBlock)
                            {
                                log.Append("    CommonModifiers:\n");
                                hasAnyModifierBlock = true;
                            }

                            if (shownModifiers >= maxModifiersToShow)
                            {
                                continue;
                            }

                            shownModifiers += 1;

                            log.AppendFormat(
                                "     * Id:{0} Deleted:{1} Name:\"{2}\" Amount:{3} Price:{4}\n",
                                modifier.Id,
                                modifier.Deleted,
                                modifier.Product?.Name ?? string.Empty,
                                modifier.Amount,
                                modifier.Price);
                        }

                        if (hasAnyModifierBlock && totalModifiers > maxModifiersToShow)
                        {
                            log.AppendFormat(
                                "     ... truncated modifiers, total: {0}\n",
                                totalModifiers);
                        }
                    }

                    return;
                }

                if (rootItem is IOrderServiceItem service)
                {
                    // Service items log only id, status, deleted flag and price, with no amount or
                    // name.
                    log.AppendFormat(
                        "  - Service Id:{0} Status:{1} Deleted:{2} Price:{3}\n",
                        service.Id,
                        service.Status,
                        service.Deleted,
                        service.Price);
                    return;
                }

                // Any other root item type gets a generic line with its runtime class name.
                log.AppendFormat(
                    "  - ItemType:{0} Id:{1} Status:{2} Deleted:{3}\n",
                    itemType,
                    rootItem.Id,
                    rootItem.Status,
                    rootItem.Deleted);
            }
            catch (Exception e)
            {
                // An error on one item is logged, and TryAppendOrderItemsLog then moves on to the
                // next item.
                Serilog.Log.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Получение строки JSON с адресом доставки для логов.
        /// </summary>
        /// <param name="deliveryOrder"></param>
        /// <returns></returns>
        private static string GetDeliveryAddressForLog(IDeliveryOrder deliveryOrder)
        {
            try
            {
                // Anything that is not an IAddress, or a null order, yields "".
                var address = deliveryOrder?.Address as IAddress;
                if (address == null)
                {
                    return string.Empty;
                }

                // Serialized compactly, without null properties; reference loops are ignored
                // rather than throwing. Any other exception from serialization makes the method
                // return "".
                return JsonConvert.SerializeObject(
                    address,
                    new JsonSerializerSettings
                    {
                        Formatting = Formatting.None,
                        NullValueHandling = NullValueHandling.Ignore,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                        PreserveReferencesHandling = PreserveReferencesHandling.None,
                        ObjectCreationHandling = ObjectCreationHandling.Replace
                    });
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
