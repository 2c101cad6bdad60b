/*
 * Keeps recently fetched message packages in memory, keyed by pickup id, behind a lazily created
 * process-wide instance. StorePackage adds or replaces an entry with a UTC tick timestamp, then
 * trims the cache. Once more than ten entries exist, only the five newest are kept. Lookups return
 * null on a miss.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace PritaTo.Client.Common
{
    internal class MessagePackageCache
    {
        private class CacheEntry
        {
            /// <summary>
            /// UTC ticks at store time; the only ordering used by the purge.
            /// </summary>
            public Int64 AddedAt { get; set; }
            public Byte[] Package { get; set; }
        }

        private static MessagePackageCache s_instance;
        private static Object s_lock = new Object();

        public static MessagePackageCache Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while the instance has not been
                // created yet.
                if (s_instance == null)
                {
                    lock (s_lock)
                    {
                        if (s_instance == null)
                        {
                            s_instance = new MessagePackageCache();
                        }
                    }
                }
                return s_instance;
            }
        }

        private ConcurrentDictionary<String, CacheEntry> _cache = new ConcurrentDictionary<string, CacheEntry>();

        /// <summary>
        /// With MAX_COUNT 5, the purge starts at the 11th entry and cuts back to 5, removing 6.
        /// </summary>
        private static readonly Int32 MAX_COUNT = 5;
        private static readonly Int32 TRIGGER_PURGE_COUNT = MAX_COUNT * 2;

        private MessagePackageCache()
        {
        }

        public Boolean ContainsPackage(String pickupId)
        {
            if (_cache.ContainsKey(pickupId))
            {
                return true;
            }
            return false;
        }

        public Byte[] GetPackage(String pickupId)
        {
            CacheEntry entry;
            if (_cache.TryGetValue(pickupId, out entry))
            {
                return entry.Package;
            }

            return null;
        }

        public void StorePackage(String pickupId, Byte[] package)
        {
            var entry = new CacheEntry() { AddedAt = DateTime.UtcNow.Ticks, Package = package };
            // Storing an existing pickup id replaces the package and refreshes its timestamp; the
            // dictionary throws on a null key.
            _cache[pickupId] = entry;
            PurgeCacheIfNeeded();
        }

        private void PurgeCacheIfNeeded()
        {
            if (_cache.Count > TRIGGER_PURGE_COUNT)
            {
                // Shares the singleton's lock so concurrent purges do not interleave; entries
                // removed by another thread are skipped by TryRemove.
                lock (s_lock)
                {
                    // Sorted newest first, so skipping MAX_COUNT leaves only the older entries as
                    // removal candidates.
                    var victims = _cache.OrderByDescending(item => item.Value.AddedAt).Skip(MAX_COUNT).ToList();
                    foreach (var item in victims)
                    {
                        CacheEntry removedEntry;
                        _cache.TryRemove(item.Key, out removedEntry);
                    }
                }
            }
        }
    }
}
