/*
 * Keeps per-order values in an Akavache blob cache and also clears the whole cache or only entries
 * older than a threshold. Per-order entries live under the key "{key}-{orderId}", so CacheInsert,
 * CacheGet and CacheClear reach the same entry when given the same key and order id, and one key
 * name can be used for many orders without collisions. Each method catches its own exceptions and
 * logs them through Serilog instead of rethrowing; reads fall back to the default of the requested
 * type. Durations come from a Stopwatch started before the cache call and are logged in seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive;
using System.Reactive.Linq;
using Akavache;
using JetBrains.Annotations;
using Serilog;

namespace Plugin.BeInTouch.App.Extensions.Order
{
    [PublicAPI]
    public static class OrderBlobCacheExtensions
    {
        public static void CacheInsert<T>(this Guid orderId,
            [NotNull] object key,
            [NotNull] T data,
            [NotNull] IBlobCache cache)
        {
            // For example, key "ParentOrderId" and order id g give the entry "ParentOrderId-g",
            // and every other method in this class builds its key the same way.
            var cacheKey = $"{key}-{orderId}";
            var sw = Stopwatch.StartNew();
            try
            {
                cache.InsertObject(cacheKey, data);
                // The elapsed time is read after InsertObject returns, so the log shows how long
                // that call took.
                Log.Information("По ключу {CacheKey} было записано значение {Data} | Затраченное время: {Sw} сек.",
                    cacheKey, data.ToString(), sw.Elapsed.TotalSeconds);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При записи в локальный кэш по ключу {CacheKey} произошла ошибка: {ErrorMessage}", cacheKey, ex.Message);
            }
        }

        /// <summary>
        /// The timeout is in seconds; a null timeout makes the calling thread block until the cache
        /// observable completes.
        /// </summary>
        public static T? CacheGet<T>(this Guid orderId,
            [NotNull] object key,
            [NotNull] IBlobCache cache,
            int? timeout = default)
        {
            var cacheKey = $"{key}-{orderId}";
            try
            {
                // A missing entry surfaces as KeyNotFoundException and returns default without a
                // log entry; every other failure is logged first.
                T? data = default;
                if (timeout != null) {
                    // The token source is disposed when the if block ends, after the wait has
                    // finished or thrown.
                    using var cts = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(timeout.Value));
                    var task = System.Threading.Tasks.Task.Run(() => {
                        // The read runs on a pool task and assigns the captured outer variable,
                        // which is how its value reaches the return below.
                        data = cache.GetObject<T?>(cacheKey).Wait();
                    }, cts.Token);
                    
                    // When the token fires first, this Wait throws OperationCanceledException,
                    // which the general catch logs before returning default.
                    task.Wait(cts.Token);
                } else {
                    data = cache.GetObject<T?>(cacheKey).Wait();
                }
                return data;
            }
            catch (Exception ex) when ( ex is KeyNotFoundException)
            {
                return default;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При получении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}", cacheKey, ex.Message);
                return default;
            }
        }

        public static void CacheClear(this Guid orderId,
            [NotNull] object key,
            [NotNull] IBlobCache cache)
        {
            var cacheKey = $"{key}-{orderId}";
            var sw = Stopwatch.StartNew();
            try
            {
                cache.Invalidate(cacheKey);
                Log.Information("По ключу {CacheKey} было удалено значение | Затраченное время: {Sw} сек.",
                    cacheKey, sw.Elapsed.TotalSeconds);
            } 
            catch (Exception ex) when (ex is KeyNotFoundException)
            {
                return;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При удалении данных из локального кэша по ключу {CacheKey} произошла ошибка: {ErrorMessage}", cacheKey, ex.Message);
            }
        }

        public static void CacheClearAll(this IBlobCache cache)
        {
            var sw = Stopwatch.StartNew();
            try
            {   
                // Removes every entry, so this also drops all per-order values written by the
                // methods above.
                cache.InvalidateAll();
                Log.Information("Локальный кэш был польностью отчищен | Затраченное время: {Sw} сек.",
                    sw.Elapsed.TotalSeconds);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При полной отчистке локального кэша произошла ошибка: {ErrorMessage}", ex.Message);
            }
        }

        public static void CacheClearOldData(this IBlobCache cache, TimeSpan staleThreshold)
        {
            var sw = Stopwatch.StartNew();
            // For example, with a 24-hour threshold at 12:00 the cut-off is 12:00 the previous
            // day, and only entries created before that moment are removed.
            var cutOff = DateTimeOffset.Now.Subtract(staleThreshold);
            try
            {
                // The key list is taken once, and each key's creation time is then read with its
                // own blocking call.
                var keys = cache.GetAllKeys().Wait();
                var removedKeysCount = 0;
                foreach (var key in keys)
                {
                    var objectCreatedAt = cache.GetObjectCreatedAt<DateTimeOffset?>(key).Wait();
                    // Entries with no recorded creation time are kept.
                    if (objectCreatedAt is not null && objectCreatedAt < cutOff)
                    {
                        cache.Invalidate(key);
                        removedKeysCount++;
                    }
                }
                Log.Information("Было удалено {KeysCount} ключей, созданных ранее чем {Hours} часов назад | Затраченное время: {Sw} сек.",
                    removedKeysCount, staleThreshold.TotalHours, sw.Elapsed.TotalSeconds);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "При удалении данных из локального кэша по временному промежутку произошла ошибка: {ErrorMessage}", ex.Message);
            }
        }
    }
}
