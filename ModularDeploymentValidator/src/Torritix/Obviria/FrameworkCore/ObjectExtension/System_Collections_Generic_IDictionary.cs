/*
 * Extension helpers for IDictionary that fetch a value or a fallback, create and store a missing
 * value on demand, narrow a stored value to a subtype, or wrap the dictionary in a read-only view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Collections_Generic_IDictionary
    {
        public static TValue EnsuredGetSafe<TKey, TValue>(this IDictionary<TKey, TValue> objDict, TKey varKey, Func<TValue> fnCreate)
        {
            // Locking on SyncRoot makes the lookup, fnCreate and Add one step for callers taking
            // the same lock; the cast throws InvalidCastException if the dictionary does not
            // implement non-generic ICollection.
            lock(((ICollection)objDict).SyncRoot)
            {
                if(!objDict.TryGetValue(varKey, out TValue varValue))
                {
                    varValue = fnCreate.Invoke();
                    objDict.Add(varKey, varValue);
                }
                return varValue;
            }
        }
        public static bool TryGetValue<TKey, TValue, TResult>(this IDictionary<TKey, TValue> objDict, TKey varKey, out TResult varValue) where TResult : TValue
        {
            if(objDict.TryGetValue(varKey, out TValue varStoredValue))
            {
                // A stored null counts as found and returns true, while a value of another type
                // returns false with the default of TResult.
                if(varStoredValue is TResult || varStoredValue == null)
                {
                    varValue = (TResult)varStoredValue;
                    return true;
                }
            }
            varValue = default(TResult);
            return false;
        }
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> objDict, TKey varKey, TValue varDefault)
        {
            if(objDict.TryGetValue(varKey, out TValue varValue))
            {
                return varValue;
            }
            return varDefault;
        }
        /// <summary>
        /// Unlocked counterpart of EnsuredGetSafe: fnCreate runs only on a miss, and its result is
        /// both stored and returned.
        /// </summary>
        public static TValue EnsuredGet<TKey, TValue>(this IDictionary<TKey, TValue> objDict, TKey varKey, Func<TValue> fnCreate)
        {
            if(!objDict.TryGetValue(varKey, out TValue varValue))
            {
                objDict.Add(varKey, varValue = fnCreate.Invoke());
            }
            return varValue;
        }
        /// <summary>
        /// ReadOnlyDictionary wraps rather than copies, so later changes to objDict show through
        /// the returned view.
        /// </summary>
        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> objDict)
        {
            return new ReadOnlyDictionary<TKey, TValue>(objDict);
        }
    }
}
