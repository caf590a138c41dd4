/*
 * Copies, swaps and splits lists. Shuffle returns a shuffled copy, Swap exchanges two entries in
 * place, and the two grouping methods lazily cut a list into a requested number of consecutive
 * groups. Both grouping methods read items by index in order and yield a new List for each group,
 * so a caller can keep or change one group without touching the others.
 */
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the IList generic
    /// </summary>
    public static class System_Collections_Generic_IList
    {
        /// <summary>
        /// This is a Fisher–Yates shuffle over a copy, so the input list is left unchanged. Each
        /// step swaps position i with a random j from 0 to i inclusive, because the upper bound of
        /// Next is exclusive.
        /// </summary>
        public static IList<T> Shuffle<T>(this IList<T> objList)
        {
            var objRandom = new Random();
            List<T> objNewList = new List<T>(objList);

            for (int i = objNewList.Count - 1; i > 0; i--)
            {
                int j = objRandom.Next(i + 1);
                (objNewList[i], objNewList[j]) = (objNewList[j], objNewList[i]);
            }

            return objNewList;
        }

        public static void Swap<T>(this IList<T> objList, int iIndex1, int iIndex2)
        {
            var tmp = objList[iIndex1];
            objList[iIndex1] = objList[iIndex2];
            objList[iIndex2] = tmp;
        }

        /// <summary>
        /// Items are dealt in order. iError grows by iGroupCount per item, and a group closes each
        /// time iError reaches the item count. Example: 5 items in 2 groups give errors 2, 4 and 6,
        /// so the first group closes after three items and the error drops to 1. It then reaches 3
        /// and 5 at the last item, giving groups of 3 and 2. The group count is checked only on
        /// first enumeration: zero or negative counts yield nothing, and an empty list yields one
        /// empty group.
        /// </summary>
        public static IEnumerable<IList<T>> BresenhamGroup<T>(this IList<T> objValue, int iGroupCount)
        {
            if (iGroupCount > 0)
            {
                // Based on Bresenham's circle drawing algorithm
                var iItemCount = objValue.Count;
                var iError = 0;
                var iDeltaError = iGroupCount;
                var objResult = new List<T>();

                for (int iI = 0; iI < iItemCount; iI++)
                {
                    objResult.Add(objValue[iI]);

                    iError += iDeltaError;
                    // A group closes once the accumulated error reaches the item count, unless no
                    // items remain, in which case the final yield below returns the group.
                    if (iI + 1 < iItemCount && iError >= iItemCount)
                    {
                        yield return objResult;
                        iError -= iItemCount;
                        objResult = new List<T>();
                    }
                }

                // The last group is still open when the loop ends and is yielded here.
                yield return objResult;
            }
        }

        /// <summary>
        /// Each group gets iItemCount / iGroupCount items, and the first iItemCount % iGroupCount
        /// groups take one extra item. Example: 7 items in 3 groups give 2 per group with remainder
        /// 1, so the groups hold 3, 2 and 2 items.
        /// </summary>
        public static IEnumerable<IList<T>> SimilarGroup<T>(this IList<T> objValue, int iGroupCount)
        {
            if (iGroupCount > 0)
            {
                var iItemCount = objValue.Count;
                var iItemInGroup = iItemCount / iGroupCount;
                var iError = iItemCount % iGroupCount;
                var objResult = new List<T>();

                for (var iI = 0; iI < iItemCount; iI++)
                {
                    // A full group either takes the current item as its extra one and closes, or
                    // it closes first and the item starts the next group.
                    if (objResult.Count == iItemInGroup)
                    {
                        if (iError > 0)
                        {
                            objResult.Add(objValue[iI]);
                            yield return objResult;
                            iError--;
                            objResult = new List<T>();

                            continue;
                        }

                        yield return objResult;
                        objResult = new List<T>();
                    }

                    objResult.Add(objValue[iI]);
                }

                yield return objResult;
            }
        }
    }
}
