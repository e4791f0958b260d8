// Stand-in for Akavache: the blob cache interface, with the calls that the plug-in makes, and
// one in-memory cache that keeps each value as JSON with its creation time.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> InsertObject<T>(string key, T value);
        IObservable<T> GetObject<T>(string key);
        IObservable<DateTimeOffset?> GetObjectCreatedAt<T>(string key);
        IObservable<IEnumerable<string>> GetAllKeys();
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> InvalidateAll();
    }

    /// <summary>
    /// Inserts and invalidations are done at once, before the observable is returned.
    /// </summary>
    public class InMemoryBlobCache : IBlobCache
    {
        private readonly ConcurrentDictionary<string, (string Json, DateTimeOffset CreatedAt)> _entries = new();

        public IObservable<Unit> InsertObject<T>(string key, T value)
        {
            _entries[key] = (JsonConvert.SerializeObject(value), DateTimeOffset.Now);
            return Observable.Return(Unit.Default);
        }

        public IObservable<T> GetObject<T>(string key) =>
            _entries.TryGetValue(key, out var entry)
                ? Observable.Return(JsonConvert.DeserializeObject<T>(entry.Json))
                : Observable.Throw<T>(new KeyNotFoundException($"The key {key} is not in the cache"));

        public IObservable<DateTimeOffset?> GetObjectCreatedAt<T>(string key) =>
            Observable.Return(_entries.TryGetValue(key, out var entry) ? entry.CreatedAt : (DateTimeOffset?)null);

        public IObservable<IEnumerable<string>> GetAllKeys() => Observable.Return(_entries.Keys.ToList());

        public IObservable<Unit> Invalidate(string key)
        {
            _entries.TryRemove(key, out _);
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InvalidateAll()
        {
            _entries.Clear();
            return Observable.Return(Unit.Default);
        }
    }
}
