using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// General helper methods
    /// </summary>
    public class ObjectEx
    {
        /// <summary>
        /// Shared empty instance.
        /// </summary>
        public static readonly ObjectEx Empty = new ObjectEx();

        /// <summary>
        /// Joins hash codes
        /// </summary>
        /// <param name="objarrProperty">Instance to operate on</param>
        /// <returns>Hash code for multiple properties</returns>
        public static int CombineHashCode(params object[] objarrProperty)
        {
            // Nulls are skipped and XOR makes order irrelevant: (a, b) hashes like (b, a), and two
            // equal items cancel to 0. CombineHashCode(null, true) gives true.GetHashCode(), which
            // is 1.
            return objarrProperty
                .Where(item => item != default)
                .Aggregate(0, (hash, item) => hash ^ item.GetHashCode());
        }

        /// <summary>
        /// Compares a pair of values. Differs
        /// from <see cref="object.Equals(object)"/> in that
        /// <br />1. null values are considered equal.
        /// <br />2. Success is established sooner (no className etc.)
        /// </summary>
        /// <typeparam name="T1">First value class</typeparam>
        /// <typeparam name="T2">Second value class</typeparam>
        /// <param name="objValue1">First value.</param>
        /// <param name="objValue2">Second value</param>
        /// <param name="fnEquals">Comparison function. Called only when
        /// both values are not <see langword="null"/>.</param>
        /// <returns>False if different, true otherwise.</returns>
        public static bool Equals<T1, T2>(T1 objValue1, T2 objValue2, Func<T1, T2, bool> fnEquals)
                          where T1 : class
                          where T2 : class
        {
            // With the class constraints this is a reference comparison, so two nulls or the same
            // instance are equal without calling fnEquals.
            if (object.ReferenceEquals(objValue1, objValue2))
                return true;

            if (objValue1 == default || objValue2 == default)
                return false;

            return fnEquals(objValue1, objValue2);
        }

        /// <summary>
        /// The compiler supplies the calling member's name when no argument is given.
        /// </summary>
        public static string GetCallerName([CallerMemberName] string strName = null)
        {
            return strName;
        }
    }
}
