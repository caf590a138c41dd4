/*
 * Splits a list in place: items matching the predicate are removed and returned in a new list,
 * keeping their order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Collections_Generic_List
    {
        // https://stackoverflow.com/questions/5066993/moved-all-x-such-that-fn-x-is-true-from-one-list-to-a-second-list
        public static List<T> MoveAll<T>(this List<T> list, Predicate<T> predicate)
        {
            List<T> result = new List<T>();
            // RemoveAll calls the predicate once per item, so each match is copied out and removed
            // in one pass.
            list.RemoveAll(item => {
                if (predicate(item))
                {
                    result.Add(item);
                    return true;
                }
                else
                {
                    return false;
                }
            });
            return result;
        }
    }
}
