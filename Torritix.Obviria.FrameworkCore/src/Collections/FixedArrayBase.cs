/*
 * Base for fixed-size arrays indexed by a key type whose values convert to int. A derived type
 * must fill the static KeyArray, usually through CreateKeyArray, before any instance is built. The
 * constructors size or check the value array against KeyArray, and the indexers map keys to
 * positions by their integer value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.Collections
{
    public class FixedArrayBase<TKey, TValue> : IEnumerable<TValue>
    {
        public TValue this[TKey eIndex]
        {
            // The key becomes its position through Convert.ToInt32, so a key whose value lies past
            // the array throws IndexOutOfRangeException.
            get => InnerArray[Convert.ToInt32(eIndex)];
            set => InnerArray[Convert.ToInt32(eIndex)] = value;
        }

        public TValue this[int iIndex]
        {
            get => InnerArray[iIndex];
            set => InnerArray[iIndex] = value;
        }

        public int Length => InnerArray.Length;

        /// <summary>
        /// This is static in a generic class, so one array is shared by every instance with the
        /// same TKey/TValue pair. It must be set before construction, or the constructors throw
        /// NullReferenceException.
        /// </summary>
        protected static Key<TKey>[] KeyArray { get; set; }

        protected TValue[] InnerArray { get; }

        protected FixedArrayBase()
        {
            InnerArray = new TValue[KeyArray.Length];
        }

        protected FixedArrayBase(TValue[] vararrValue)
        {
            if (vararrValue.Length != KeyArray.Length)
            {
                throw new ArgumentException($"Provided value array size {vararrValue.Length} does not match internally collected key array size {KeyArray.Length}");
            }
            // The caller's array becomes the storage without a copy, so later writes through
            // either reference are seen by both.
            InnerArray = vararrValue;
        }

        public IEnumerator<TValue> GetEnumerator() => ((IEnumerable<TValue>)InnerArray).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The array length is the last list entry's value plus one, so the list must end with its
        /// largest value. For values 0, 1 and 3 the array has 4 slots, and slot 2 stays null.
        /// </summary>
        protected static Key<TKey>[] CreateKeyArray(List<Key<TKey>> objOrderedEnumList)
        {
            Key<TKey> objLast = objOrderedEnumList.LastOrDefault();
            if (objLast != null)
            {
                Key<TKey>[] objKeys = new Key<TKey>[Convert.ToInt32(objLast.Value) + 1];
                foreach (var key in objOrderedEnumList)
                {
                    objKeys[Convert.ToInt32(key.Value)] = key;
                }

                return objKeys;
            }
            else
            {
                throw new InvalidOperationException("Key list must not be empty");
            }

        }

        protected class Key<T>
        {
            public String Name { get; set; }
            public T Value { get; set; }
        }
    }
}
