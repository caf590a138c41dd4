using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Collections
{
    /// <summary>
    /// Defines methods to support sorted collections.
    /// </summary>
    public interface IOrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// inserts a key/value pair into the dictionary at a specified index.
        /// </summary>
        /// <param name="index">index to insert key/value pair.</param>
        /// <param name="key">key to insert.</param>
        /// <param name="value">value to insert.</param>
        void Insert(int index, TKey key, TValue value);

        /// <summary>
        /// removes key/value pair at specified index.
        /// </summary>
        /// <param name="index">index to remove.</param>
        void RemoveAt(int index);

        /// <summary>
        /// gets or sets key and value at specified index.
        /// </summary>
        /// <param name="index">index to access.</param>
        KeyValuePair<TKey, TValue> this[int index] { get; set; }
    }
}
