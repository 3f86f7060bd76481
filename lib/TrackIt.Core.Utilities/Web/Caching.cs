using System;
using System.Collections.Concurrent;

namespace TrackIt.Core.Utilities.Web
{
    /// <summary>
    /// Keeps objects under keys for reuse.
    /// </summary>
    public interface ICacheService
    {
        /// <summary>
        /// The object kept under the key; made by the factory and kept when there is none.
        /// </summary>
        T GetOrSet<T>(string key, Func<T> factory);
    }

    /// <summary>
    /// A cache held in this instance's memory.
    /// </summary>
    public class InMemoryCache : ICacheService
    {
        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();

        public T GetOrSet<T>(string key, Func<T> factory)
        {
            return (T)this.items.GetOrAdd(key, k => factory());
        }
    }

    public static class CacheKeys
    {
        /// <summary>
        /// The key of an object of the type made for the record with that id.
        /// </summary>
        public static string GetObjectKey(Type type, int id)
        {
            return type.FullName + ":" + id;
        }
    }
}
