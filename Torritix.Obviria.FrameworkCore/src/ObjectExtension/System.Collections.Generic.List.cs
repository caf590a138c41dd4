using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the List generic
    /// </summary>
    public static class System_Collections_Generic_List
    {
        /// <summary>
        /// Move all items of the list that match the specified predicate to a new list
        /// </summary>
        /// <typeparam name="T">Type of item in the list</typeparam>
        /// <param name="list">The list to move items from</param>
        /// <param name="predicate">The condition to meet for moving item</param>
        public static List<T> MoveAll<T>(this List<T> list, Predicate<T> predicate)
        {
            List<T> result = new List<T>();
            // RemoveAll calls the predicate once per item in order, so the moved items keep their
            // original relative order.
            list.RemoveAll(item => {
                if (predicate(item))
                {
                    result.Add(item);
                    return true;
                }
                return false;
            });
            return result;
        }
    }
}
