using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Provides a class containing utility methods that operate on objects.
    /// </summary>
    public class ObjectEx
    {
        /// <summary>
        /// Provides an <see cref="ObjectEx"/> that has no value, which is empty.
        /// </summary>
        public static readonly ObjectEx Empty = new ObjectEx();

        /// <summary>
        /// Combines the hash code of all items to use within <see cref="object.GetHashCode"/>.
        /// </summary>
        /// <param name="objarrProperty">Items to combine.</param>
        /// <returns>Single hash code combining all the <paramref name="objarrProperty"/> items.</returns>
        public static int CombineHashCode(params object[] objarrProperty)
        {
            // XOR of the non-null items' hashes, or 0 when none remain. XOR ignores order and
            // cancels pairs: (a, a) gives 0, and (null, true) gives 1.
            return objarrProperty
                  .Where(item => item != null)
                  .Aggregate(0, (hash, item) => hash ^ item.GetHashCode());
        }
        
        /// <summary>
        /// Returns a value indicating whether two instances of specified type are equal. A parameter specifies the method to use.
        /// </summary>
        /// <typeparam name="T1">Left hand side item type.</typeparam>
        /// <typeparam name="T2">Right hand side item type.</typeparam>
        /// <param name="objValue1">left hand side item.</param>
        /// <param name="objValue2">right hand side item.</param>
        /// <param name="fnEquals">The function to use to check equality.</param>
        /// <returns><c>true</c> if both instances are equal check using specified function; otherwise, <c>false</c>.</returns>
        public static bool Equals<T1, T2>(T1 objValue1, T2 objValue2, Func<T1, T2, bool> fnEquals)
            where T1 : class
            where T2 : class
        {
            // Also covers the case where both are null.
            if (ReferenceEquals(objValue1, objValue2))
                return true;
            
            if (objValue1 == null || objValue2 == null)
                return false;
            
            // fnEquals is only called with two distinct, non-null references.
            return fnEquals(objValue1, objValue2);
        }

        /// <summary>
        /// Returns caller member name.
        /// </summary>
        /// <param name="strName">Name of the member.</param>
        /// <returns>Caller name.</returns>
        public static string GetCallerName([CallerMemberName] string strName = null)
        {
            // The compiler fills in the calling member's name when the argument is omitted.
            return strName;
        }

    }
}
