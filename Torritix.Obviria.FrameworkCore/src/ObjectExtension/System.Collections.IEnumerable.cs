using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the IEnumerable
    /// </summary>
    public static class System_Collections_IEnumerable
    {
        /// <summary>
        /// Unlike Zip, this keeps going until both sequences run out. The shorter side is filled in
        /// with default values. For example, [1,2,3] with [a] gives (1,a), (2,default),
        /// (3,default).
        /// </summary>
        public static IEnumerable<TResult> ZipAll<TLeft, TRight, TResult>(this IEnumerable<TLeft> objLeft, IEnumerable<TRight> objRight, Func<TLeft, TRight, TResult> fnSelector)
        {
            // Both enumerators are disposed once enumeration finishes or stops early.
            using (IEnumerator<TLeft> objLeftEnum = objLeft.GetEnumerator())
            using (IEnumerator<TRight> objRightEnum = objRight.GetEnumerator())

            while (true)
            {
                var bLeftValid = objLeftEnum.MoveNext();
                var bRightValid = objRightEnum.MoveNext();

                if (!bLeftValid && !bRightValid)
                {
                    break;
                }

                yield return fnSelector(bLeftValid ? objLeftEnum.Current : default(TLeft), bRightValid ? objRightEnum.Current : default(TRight)); ;
            }
        }

        /// <summary>
        /// String join for the given list with the item surrounded
        /// </summary>
        /// <typeparam name="T">Type of object in the list</typeparam>
        /// <param name="objValue">The list to join strings</param>
        /// <param name="strDelimiter">The character to use as separator (default is empty)</param>
        public static string ToEnclosedListString<TValue, TEnclosure>(this IEnumerable<TValue> objValue, TEnclosure varStart, TEnclosure varEnd, Func<TValue, string> fnToString, string strDelimiter = ", ")
        {
            var objText = new StringBuilder();
            using (var objEnum = objValue.GetEnumerator())
            {
                // An empty sequence gives an empty string. The delimiter only goes between items,
                // never before the first one.
                if (objEnum.MoveNext())
                {
                    // StringBuilder.Append picks the overload matching the enclosure's type, so a
                    // char adds that character and an object adds its ToString text.
                    objText.Append(varStart);
                    objText.Append(fnToString(objEnum.Current));
                    objText.Append(varEnd);

                    while (objEnum.MoveNext())
                    {
                        objText.Append(strDelimiter);
                        objText.Append(varStart);
                        objText.Append(fnToString(objEnum.Current));
                        objText.Append(varEnd);
                    }
                }
            }

            return objText.ToString();
        }

        /// <summary>
        /// String join for the given list
        /// </summary>
        /// <typeparam name="T">Type of object in the list</typeparam>
        /// <param name="objValue">The list to join strings</param>
        /// <param name="strDelimiter">The string to use as separator (default is empty)</param>
        public static string ToListString<T>(this IEnumerable<T> objValue, string strDelimiter = ", ")
        {
            var objText = new StringBuilder();
            using (var objEnum = objValue.GetEnumerator())
            {
                if (objEnum.MoveNext())
                {
                    // Appending a null item adds nothing, so the delimiters stay but that slot is
                    // empty.
                    objText.Append(objEnum.Current);

                    while (objEnum.MoveNext())
                    {
                        objText.Append(strDelimiter);
                        objText.Append(objEnum.Current);
                    }
                }
            }

            return objText.ToString();
        }

        /// <summary>
        /// String join for the given list with single quotation
        /// </summary>
        /// <typeparam name="T">Type of object in the list</typeparam>
        /// <param name="objValue">The list to join strings</param>
        /// <param name="strDelimiter">The string to use as separator (default is empty)</param>
        /// <remarks>SingleQuoted means the each item is enclosed in 'item'</remarks>
        public static string ToSingleQuotedListString<T>(this IEnumerable<T> objValue, string strDelimiter = ", ")
        {
            // Calling ToString on a null item throws.
            return objValue.ToEnclosedListString('\'', '\'', lvar => lvar.ToString(), strDelimiter);
        }

        /// <summary>
        /// String join for the double quoted elements in the given list
        /// </summary>
        /// <typeparam name="T">Type of object in the list</typeparam>
        /// <param name="objValue">The list to join strings</param>
        /// <param name="strDelimiter">The string to use as separator (default is empty)</param>
        /// <remarks>DoubleQuoted means each item is enclosed in "item"</remarks>
        public static string ToDoubleQuotedListString<T>(this IEnumerable<T> objValue, string strDelimiter = ", ")
        {
            return objValue.ToEnclosedListString('"', '"', lvar => lvar.ToString(), strDelimiter);
        }

        /// <summary>
        /// Delegate to perform an operation on each item while the enumerable is being enumerated
        /// </summary>
        /// <typeparam name="T">The type of items in the enumerable</typeparam>
        /// <param name="objValue">The enumerable for items</param>
        /// <param name="fnAction">The action to perform on each item</param>
        /// <returns>The items of the enumerable after the action was performed on each</returns>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> objValue, Action<T> fnAction)
        {
            // This is lazy: the action only runs when the result is enumerated, and it runs again
            // on every new enumeration.
            foreach (var objItem in objValue)
            {
                fnAction(objItem);

                yield return objItem;
            }
        }

        /// <summary>
        /// Delegate to perform an operation on all items in the enumerable
        /// </summary>
        /// <typeparam name="T">The type of items in the enumerable</typeparam>
        /// <param name="objValue">The enumerable for items</param>
        /// <param name="fnAction">The action to perform on each item</param>
        public static void Execute<T>(this IEnumerable<T> objValue, Action<T> fnAction)
        {
            using (IEnumerator<T> objEnum = objValue.GetEnumerator())
            {
                while (objEnum.MoveNext())
                {
                    fnAction(objEnum.Current);
                }
            }
        }

        /// <summary>
        /// Groups items in the enumerable into sublists of maximum count
        /// </summary>
        /// <typeparam name="T">The type of items in the enumerable</typeparam>
        /// <param name="objValue">The enumerable for items</param>
        /// <param name="iCount">The count of items in each partition</param>
        /// <returns>An enumerable of enumerables where each enumerable has exactly the count supplied</returns>
        public static IEnumerable<IEnumerable<T>> Partition<T>(this IEnumerable<T> objValue, int iCount)
        {
            // Because of GroupBy, the whole source is read before the first partition comes out.
            // For example, 7 items with a count of 3 gives groups of 3, 3 and 1. A count of zero
            // throws DivideByZeroException when the result is enumerated.
            return objValue.Select((item, index) => new { Index = index, Item = item })
                           .GroupBy(item => item.Index / iCount)
                           .Select(item => item.Select(subitem => subitem.Item));
        }

        /// <summary>
        /// Extension method to compare two enumerables for first X (second) items
        /// </summary>
        /// <typeparam name="T">The type of items in the enumerables</typeparam>
        /// <param name="objListA">The first enumerable to compare</param>
        /// <param name="objListB">The second enumerable to compare</param>
        /// <param name="iLength">The maximum item to be compared</param>
        /// <returns>True if the enumerable has exactly the items of the second list in the same order</returns>
        public static bool SequenceEqual<T>(this IEnumerable<T> objListA, IEnumerable<T> objListB, int iLength)
        {
            using (IEnumerator<T> objEnumA = objListA.GetEnumerator())
            using (IEnumerator<T> objEnumB = objListB.GetEnumerator())
            {
                var j = 0;
                // MoveNext is called before the length check, so both enumerators advance one step
                // past iLength. Sources with side effects will see that extra read.
                while (objEnumA.MoveNext() && objEnumB.MoveNext() && j < iLength)
                {
                    ++j;

                    if (!Equals(objEnumA.Current, objEnumB.Current))
                    {
                        return false;
                    }
                }

                // Returns false when either sequence is shorter than iLength. Anything past
                // iLength is ignored, so [1,2,3] against [1,2,9] with a length of 2 is true.
                return j == iLength;
            }
        }

        /// <summary>
        /// Join two sequences by their matching keys. Items without matching keys in the other sequence are also
        /// returned (the matching item would be set to default).
        /// </summary>
        /// <typeparam name="TOuter">The type of items in the outer sequence.</typeparam>
        /// <typeparam name="TInner">The type of items in the inner sequence.</typeparam>
        /// <typeparam name="TKey">The type of keys for the items in both sequences.</typeparam>
        /// <typeparam name="TResult">The type of the combined result.</typeparam>
        /// <param name="objOuter">The outer (first) sequence of items.</param>
        /// <param name="objInner">The inner (second) sequence of items.</param>
        /// <param name="fnOuterKeySelector">Delegate to extract the key from an outer item.</param>
        /// <param name="fnInnerKeySelector">Delegate to extract the key from an inner item.</param>
        /// <param name="fnResultSelector">Delegate to combine two items where the right item can be null or default of the item type.</param>
        /// <returns>The combined sequence of items (with left and right justified).</returns>
        public static IEnumerable<TResult> FullJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> objOuter, IEnumerable<TInner> objInner, Func<TOuter, TKey> fnOuterKeySelector, Func<TInner, TKey> fnInnerKeySelector, Func<TOuter, TInner, TResult> fnResultSelector)
        {
            // ToDictionary throws when two inner items share a key.
            return objOuter.FullJoin(objInner.ToDictionary(fnInnerKeySelector), fnOuterKeySelector, fnResultSelector);
        }

        /// <summary>
        /// Join two sequences by their matching keys. Items without matching keys in the other sequence are also
        /// returned (the matching item would be set to default).
        /// </summary>
        /// <typeparam name="TOuter">The type of items in the outer sequence.</typeparam>
        /// <typeparam name="TInner">The type of items in the inner sequence.</typeparam>
        /// <typeparam name="TKey">The type of keys for the items in both sequences.</typeparam>
        /// <typeparam name="TResult">The type of the combined result.</typeparam>
        /// <param name="objOuter">The outer (first) sequence of items.</param>
        /// <param name="objInnerDict">The inner (second) sequence of items are turned into a dictionary.</param>
        /// <param name="fnOuterKeySelector">Delegate to extract the key from an outer item.</param>
        /// <param name="fnResultSelector">Delegate to combine two items where the right item can be null or default of the item type.</param>
        /// <returns>The combined sequence of items (with left and right justified).</returns>
        public static IEnumerable<TResult> FullJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> objOuter, IDictionary<TKey, TInner> objInnerDict, Func<TOuter, TKey> fnOuterKeySelector, Func<TOuter, TInner, TResult> fnResultSelector)
        {
            // Each key appears only once in the output. Add throws when two outer items share a
            // key.
            var objResultDict = new Dictionary<TKey, Tuple<TOuter, TInner>>();

            foreach (var objOuterItem in objOuter)
            {
                var objKey = fnOuterKeySelector(objOuterItem);

                // A key with no inner match leaves objInnerItem at default, so the selector gets
                // default on the right side.
                objInnerDict.TryGetValue(objKey, out TInner objInnerItem);
                objResultDict.Add(objKey, new Tuple<TOuter, TInner>(objOuterItem, objInnerItem));
            }

            // Only inner keys that did not match any outer item are added here, with default on
            // the outer side.
            foreach (var objItem in objInnerDict)
            {
                if (!objResultDict.ContainsKey(objItem.Key))
                {
                    objResultDict.Add(objItem.Key, new Tuple<TOuter, TInner>(default(TOuter), objItem.Value));
                }
            }

            // The output follows the Dictionary's enumeration order, and the selector runs again
            // every time the result is enumerated.
            return objResultDict.Select(objResultPair => fnResultSelector(objResultPair.Value.Item1, objResultPair.Value.Item2));
        }

        /// <summary>
        /// Extension method to convert the given enumerator to an ObservableCollection
        /// </summary>
        /// <typeparam name="T">The type of objects in the enumerable</typeparam>
        /// <param name="objValue">The enumerable to convert</param>
        /// <returns>The converted ObservableCollection</returns>
        /// <remarks>Unlike the LINQ ToList this will always return a new ObservableCollection and no optimization is applied if the enumaberable is a list already</remarks>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> objValue)
        {
            return new ObservableCollection<T>(objValue);
        }

        /// <summary>
        /// Extension method to convert the given enumerator to an HashSet
        /// </summary>
        /// <typeparam name="T">The type of objects in the enumerable</typeparam>
        /// <param name="objValue">The enumerable to convert</param>
        /// <returns>The converted HashSet</returns>
        /// <remarks>Unlike the LINQ ToList this will always return a new HashSet and no optimization is applied if the enumaberable is a list already</remarks>
        public static HashSet<T> ToSet<T>(this IEnumerable<T> objValue)
        {
            return new HashSet<T>(objValue);
        }

        /// <summary>
        /// Delegate to perform an asynchronous operation on all items in the enumerable
        /// </summary>
        /// <typeparam name="T">The type of items in the enumerable</typeparam>
        /// <param name="objValue">The enumerable for items</param>
        /// <param name="fnAction">The action to perform on each item</param>
        /// <returns>A <see cref="Task"/> object which can be used to track the completion of the operation</returns>
        public static async Task ExecuteAsync<T>(this IEnumerable<T> objValue, Func<T, Task> fnAction)
        {
            using (IEnumerator<T> objEnum = objValue.GetEnumerator())
            {
                while (objEnum.MoveNext())
                {
                    // Each item's task is awaited before the next item is read, so the actions run
                    // one after another and never overlap. The first fault stops the loop.
                    await fnAction(objEnum.Current).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Extension method to convert the given enumerator to a List
        /// </summary>
        /// <typeparam name="T">The type of objects in the enumerable</typeparam>
        /// <param name="objValue">The enumerable to convert</param>
        /// <returns>The converted List</returns>
        /// <remarks>If the enumerable is a list to begin with then no copying is performed and the given list is returned</remarks>
        public static Task<List<T>> ToListAsync<T>(this IEnumerable<T> objValue)
        {
            // A List is returned as-is, so the caller shares it instead of getting a copy.
            var objList = objValue as List<T>;
            if (objList is null)
            {
                // Any other source is enumerated on a thread-pool task, so a source that is not
                // thread-safe must not be used elsewhere at the same time.
                return Task.Factory.StartNew(() =>
                {
                    // Prepare the needed variables
                    List<T> objTargetList = new List<T>();

                    // First enumerate the enumerator into the list.
                    using (var objListEnum = objValue.GetEnumerator())
                    {
                        while (objListEnum.MoveNext())
                        {
                            objTargetList.Add(objListEnum.Current);
                        }
                    }

                    return objTargetList;
                }, TaskCreationOptions.PreferFairness);
            }

            return Task.FromResult(objList);
        }
    }
}
