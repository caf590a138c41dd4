using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the IDictionary generic
    /// </summary>
    public static class System_Collections_Generic_IDictionary
    {
        /// <summary>
        /// Trys to retreive value from the dictionary and creates it
        /// in the dictionary if it doesn't exist
        /// </summary>
        /// <typeparam name="TKey">The type of key used in the dictionary.</typeparam>
        /// <typeparam name="TValue">The type of value used in the dictionary.</typeparam>
        /// <param name="objDict">The dictionary to perform the try get on.</param>
        /// <param name="varKey">Key to retreive the value for.</param>
        /// <param name="fnCreate">Factory function for the default value.</param>
        public static TValue EnsuredGetSafe<TKey, TValue>(this IDictionary<TKey, TValue> objDict, TKey varKey, Func<TValue> fnCreate)
        {
            // Locking on the non-generic SyncRoot requires the dictionary to also implement
            // ICollection, otherwise the cast throws. Both the lookup and the add run under the
            // lock, so two callers cannot both create a value for the same key.
            lock (((ICollection)objDict).SyncRoot)
            {
                if (!objDict.TryGetValue(varKey, out TValue objValueStored))
                {
                    // The factory runs inside the lock, so a slow or re-entrant factory holds up
                    // every other caller locking the same dictionary.
                    objValueStored = fnCreate();

                    objDict.Add(varKey, objValueStored);
                }

                return objValueStored;
            }
        }

        public static bool TryGetValue<TKey, TValue, TResult>(this IDictionary<TKey, TValue> objDict, TKey varKey, out TResult varValue) where TResult : TValue
        {
            if (objDict.TryGetValue(varKey, out TValue objValue))
            {
                // A stored null passes this test because "is" is false for null, so a present key
                // holding null still reports success with a default result.
                if (objValue is TResult || objValue is null)
                {
                    varValue = (TResult)objValue;
                    return true;
                }
            }

            // A missing key and a value of the wrong type both end here, so callers cannot tell
            // the two apart.
            varValue = default(TResult);
            return false;
        }

        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> objDict, TKey varKey, TValue varDefault)
        {
            if (objDict.TryGetValue(varKey, out TValue objValue))
            {
                return objValue;
            }

            return varDefault;
        }

        public static TValue EnsuredGet<TKey, TValue>(this IDictionary<TKey, TValue> objDict, TKey varKey, Func<TValue> fnCreate)
        {
            if (!objDict.TryGetValue(varKey, out TValue objValue))
            {
                // There is no lock here, so concurrent callers may both run the factory and the
                // second Add throws on the duplicate key.
                objDict.Add(varKey, objValue = fnCreate());
            }

            return objValue;
        }

        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> objDict)
        {
            return new ReadOnlyDictionary<TKey, TValue>(objDict);
        }
    }
}
