/*
 * Exercises the per-order cache extension methods against the plug-in's blob cache. Values are
 * stored under an order id and a key, read back, cleared one key at a time or all at once, and
 * expired by age. A cache whose reads answer late shows that a read gives up after its timeout.
 * The last test checks that an order's parent id defaults to its own id and can be set or read
 * through either the order or its Guid.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Plugin.BeInTouch.App.Extensions.Order;
using Xunit;

namespace Plugin.BeInTouch.App.Tests
{
    public class CacheTests : PluginTest
    {
        /// <summary>
        /// Expression-bodied, so it is evaluated on each access and always follows whatever
        /// PluginContext.BlobCache holds at that moment.
        /// </summary>
        private static IBlobCache Cache => PluginContext.BlobCache;

        [Fact]
        public void ValuesAreKeptPerOrderAndKeyUntilCleared()
        {
            // Two orders use the same key "Key" to show that entries are kept apart by order id.
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            first.CacheInsert("Key", 1.5m, Cache);
            second.CacheInsert("Key", 2m, Cache);

            Assert.Equal(1.5m, first.CacheGet<decimal?>("Key", Cache));
            Assert.Equal(2m, second.CacheGet<decimal?>("Key", Cache, timeout: 5));
            // A key that was never inserted reads back as null rather than throwing.
            Assert.Null(first.CacheGet<decimal?>("Missing", Cache));

            // Clearing one order's key leaves the same key of the other order intact.
            first.CacheClear("Key", Cache);
            Assert.Null(first.CacheGet<decimal?>("Key", Cache));
            Assert.Equal(2m, second.CacheGet<decimal?>("Key", Cache));

            // CacheClearAll drops the entries of every order, not just one.
            Cache.CacheClearAll();
            Assert.Null(second.CacheGet<decimal?>("Key", Cache));

            // A read that stalls past the timeout gives default instead of holding the caller.
            var stalledRead = Task.Run(() => first.CacheGet<decimal?>("Key", new StalledCache(), timeout: 1));
            // The stalled cache answers only after ten seconds, so with a one-second timeout the
            // read should end well inside this five-second wait, and its result is the default,
            // null.
            Assert.True(stalledRead.Wait(TimeSpan.FromSeconds(5)));
            Assert.Null(stalledRead.Result);
        }

        [Fact]
        public void ClearOldDataRemovesOnlyEntriesOlderThanThreshold()
        {
            Guid old = Guid.NewGuid(), fresh = Guid.NewGuid();
            old.CacheInsert("Key", 1, Cache);
            // Sleeping 400 ms puts the first entry past the 200 ms threshold used below, while the
            // second entry, written just after, stays inside it.
            Thread.Sleep(400);
            fresh.CacheInsert("Key", 2, Cache);

            Cache.CacheClearOldData(TimeSpan.FromMilliseconds(200));

            Assert.Null(old.CacheGet<int?>("Key", Cache));
            Assert.Equal(2, fresh.CacheGet<int?>("Key", Cache));
        }

        [Fact]
        public void OrderIsItsOwnParentUntilLinked()
        {
            var order = AddOrder();
            var parentId = Guid.NewGuid();
            Assert.Equal(order.Id, order.GetParentId());

            order.SetParentId(parentId);
            // Set through the order and read through the Guid, so the link is kept by order id
            // rather than by the order object.
            Assert.Equal(parentId, order.Id.GetParentId());

            // Once the parent link is cleared, the order falls back to being its own parent.
            order.ClearParentIdCache();
            Assert.Equal(order.Id, order.GetParentId());

            order.Id.SetParentId(parentId);
            Assert.Equal(parentId, order.GetParentId());
        }

        /// <summary>
        /// Only GetObject answers, and only after ten seconds; every other member throws, so the
        /// stalled read can reach nothing but GetObject.
        /// </summary>
        private class StalledCache : IBlobCache
        {
            public IObservable<T> GetObject<T>(string key) => Observable.Return(default(T)).Delay(TimeSpan.FromSeconds(10));
            public IObservable<Unit> InsertObject<T>(string key, T value) => throw new NotSupportedException();
            public IObservable<DateTimeOffset?> GetObjectCreatedAt<T>(string key) => throw new NotSupportedException();
            public IObservable<IEnumerable<string>> GetAllKeys() => throw new NotSupportedException();
            public IObservable<Unit> Invalidate(string key) => throw new NotSupportedException();
            public IObservable<Unit> InvalidateAll() => throw new NotSupportedException();
        }
    }
}
