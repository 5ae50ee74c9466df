using System.Collections.Concurrent;
using System.Collections.Generic;
using Rhino.Geometry;

namespace HIVE.Utilities
{
    public class DataHandling
    {
        #region Private Constructors and Fields

        // Internal constructor to prevent instance creation outside the assembly
        internal DataHandling() { }

        #endregion

        /// <summary>
        /// Keeps the first value stored under a key: a later call with the same key changes nothing
        /// and reports nothing.
        /// </summary>
        internal static void TryAdd<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (!dictionary.ContainsKey(key)) { dictionary.Add(key, value); }
        }

        // Method to add a key-value pair to a concurrent dictionary in parallel
        internal static void TryAddParallel<TKey, TValue>(ConcurrentDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            // The bool result of TryAdd is discarded, so when threads race on one key the first
            // write wins silently.
            dictionary.TryAdd(key, value);
        }
    }
}
