/*
 * Advances an enumerator by one step and returns the new current item, or a fallback given by the
 * caller once the enumerator is exhausted. There are overloads for the non-generic and generic
 * interfaces. The compare overloads also swap one chosen value for another, so a sentinel item can
 * be mapped while reading.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Contains all of the extensions methods for the IEnumerator
    /// </summary>
    public static class System_Collections_IEnumerator
    {
        /// <summary>
        /// Each call moves the enumerator, so repeated calls read items in sequence. Every call
        /// after the end returns the fallback.
        /// </summary>
        public static object GetNext(this IEnumerator objEnum, object objEmptyValue)
        {
            if (objEnum.MoveNext())
            {
                return objEnum.Current;
            }

            return objEmptyValue;
        }

        public static object GetNext(this IEnumerator objEnum, object objEmptyValue, object objCompareValue, object objReplaceValue)
        {
            if (objEnum.MoveNext())
            {
                // A null Current is compared like any other value.
                if (object.Equals(objEnum.Current, objCompareValue))
                {
                    return objReplaceValue;
                }

                return objEnum.Current;
            }

            return objEmptyValue;
        }

        /// <summary>
        /// default(T) is returned at the end, so an item equal to default(T), such as 0 or null,
        /// cannot be told apart from exhaustion.
        /// </summary>
        public static T GetNext<T>(this IEnumerator<T> objEnum)
        {
            if (objEnum.MoveNext())
            {
                return objEnum.Current;
            }

            return default(T);
        }

        public static T GetNext<T>(this IEnumerator<T> objEnum, T varEmptyValue)
        {
            if (objEnum.MoveNext())
            {
                return objEnum.Current;
            }

            return varEmptyValue;
        }

        /// <summary>
        /// Only an item that was read is compared. The end-of-sequence fallback is returned as is,
        /// even when it equals varCompareValue. Example: items 1, 0 with compare 0 and replace -1
        /// give 1, then -1, then varEmptyValue.
        /// </summary>
        public static T GetNext<T>(this IEnumerator<T> objEnum, T varEmptyValue, T varCompareValue, T varReplaceValue)
        {
            if (objEnum.MoveNext())
            {
                // A null Current is compared like any other value for reference types.
                if (object.Equals(objEnum.Current, varCompareValue))
                {
                    return varReplaceValue;
                }

                return objEnum.Current;
            }

            return varEmptyValue;
        }
    }
}
