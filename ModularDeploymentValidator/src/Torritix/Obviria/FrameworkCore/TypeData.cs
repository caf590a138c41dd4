/*
 * Per-type storage of lazily created values, reachable by string key or by integer index. String
 * keys live in a ConcurrentDictionary. Indexed values live in an array that EnsuredGetSafe grows
 * under a lock and fills with double-checked locking. The plain indexers read and write the array
 * directly without growing it, so an index must first be reached through EnsuredGetSafe. CreateKey
 * builds string keys from an operation, a name and type names.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using FuncStrObj = System.Func<string, object>;
using FuncVoidObj = System.Func<object>;

namespace Torritix.Obviria.FrameworkCore
{
    public class TypeData
    {
        private readonly ConcurrentDictionary<string, object> _KeyToValueDict = new ConcurrentDictionary<string, object>();

        public object EnsuredGetSafe(string strKey, FuncVoidObj fnCreate)
        {
            // GetOrAdd can run fnCreate more than once when threads race, but only one result is
            // stored and returned to all of them.
            return _KeyToValueDict.GetOrAdd(strKey, key => fnCreate());
        }

        public bool TryGetValue(string strKey, out object objValue)
        {
            return _KeyToValueDict.TryGetValue(strKey, out objValue);
        }

        public bool Contains(string strKey)
        {
            return _KeyToValueDict.ContainsKey(strKey);
        }

        public object this[string strKey]
        {
            get
            {
                return _KeyToValueDict[strKey];
            }
            set 
            {
                _KeyToValueDict[strKey] = value;
            }
        }

        /// <summary>
        /// Starts empty and is replaced by a larger copy whenever a higher index is requested; it
        /// never shrinks.
        /// </summary>
        private object[] _ValueArray = new object[0];
        private readonly object _ValueArraySync = new object();

        public object EnsuredGetSafe(TypeDataIndex eIndex, FuncVoidObj fnCreate)
        {
            return EnsuredGetSafe((int)eIndex, fnCreate);
        }

        public object EnsuredGetSafe(int iIndex, FuncVoidObj fnCreate)
        {
            object objValue;

            // The fast path reads without the lock, and the null check is repeated under the lock
            // so that only one thread creates the value.
            if (iIndex < _ValueArray.Length)
            {
                objValue = _ValueArray[iIndex];
                if (objValue == null)
                {
                    lock (_ValueArraySync)
                    {
                        objValue = _ValueArray[iIndex];
                        if (objValue == null)
                        {
                            // A null result is stored as null, so the next call runs fnCreate
                            // again.
                            objValue = fnCreate();
                            _ValueArray[iIndex] = objValue;
                        }
                    }
                }
            }
            else
            {
                lock (_ValueArraySync)
                {
                    if (iIndex >= _ValueArray.Length)
                    {
                        // Grows to exactly iIndex + 1 slots: requesting index 4 on a 2-slot array
                        // gives 5 slots, with the first two copied over.
                        var valueArrayResized = new object[iIndex + 1];
                        Array.Copy(_ValueArray, 0, valueArrayResized, 0, _ValueArray.Length);
                        _ValueArray = valueArrayResized;
                    }

                    objValue = _ValueArray[iIndex];
                    if (objValue == null)
                    {
                        objValue = fnCreate();
                        _ValueArray[iIndex] = objValue;
                    }
                }
            }

            return objValue;
        }

        public bool Contains(TypeDataIndex eIndex)
        {
            return Contains((int)eIndex);
        }

        public bool Contains(int iIndex)
        {
            // False both for indexes past the end and for slots not yet filled.
            return iIndex < _ValueArray.Length && _ValueArray[iIndex] != null;
        }

        public object this[TypeDataIndex eIndex]
        {
            get
            {
                // An index beyond the array throws IndexOutOfRangeException, because no growth
                // happens here.
                return _ValueArray[(int)eIndex];
            }
            set
            {
                _ValueArray[(int)eIndex] = value;
            }
        }

        public object this[int iIndex]
        {
            get
            {
                return _ValueArray[iIndex];
            }
            set
            {
                _ValueArray[iIndex] = value;
            }
        }

        /// <summary>
        /// Concatenates without separators, e.g. ("Get", "Name", typeof(int)) gives
        /// "_GetNameSystem.Int32". The StringBuilder is returned so callers can append more.
        /// </summary>
        internal static StringBuilder CreateKey(string strOperation, string strName, params Type[] objarrType)
        {
            var key = new StringBuilder();
            key.Append('_');
            key.Append(strOperation);
            key.Append(strName);

            for (int i = 0; i < objarrType.Length; ++i)
            {
                key.Append(objarrType[i].FullName);
            }

            return key;
        }
    }
}
