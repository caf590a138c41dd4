/*
 * Builds IEqualityComparer objects from delegate pairs and converts between the generic and
 * non-generic comparer interfaces. Each Create wraps its delegates in a private Instance class
 * that forwards Equals and GetHashCode straight to them and holds no other state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.Collections
{
    public static class EqualityComparer
    {
        public static IEqualityComparer<T> Create<T>(Func<T, T, Boolean> fnEquals, Func<T, Int32> fnGetHash)
        {
            return new Instance<T>(fnEquals, fnGetHash);
        }

        public static IEqualityComparer Create(Func<object, object, Boolean> fnEquals, Func<object, Int32> fnGetHash)
        {
            return new Instance(fnEquals, fnGetHash);
        }

        /// <summary>
        /// Adapts a typed comparer for non-generic use. Each argument is cast to T, so an object of
        /// another type throws InvalidCastException when it is compared or hashed.
        /// </summary>
        public static IEqualityComparer Create<T>(IEqualityComparer<T> objComparer)
        {
            Func<object, object, Boolean> fnEquals = (x, y) => objComparer.Equals((T)x, (T)y);
            Func<object, Int32> fnGetHashCode = obj => objComparer.GetHashCode((T)obj);
            return new Instance(fnEquals, fnGetHashCode);
        }
        /// <summary>
        /// The reverse adaptation: T values are passed as object to the non-generic comparer, which
        /// boxes value types on each call.
        /// </summary>
        public static IEqualityComparer<T> Create<T>(IEqualityComparer objComparer)
        {
            Func<T, T, Boolean> fnEquals = (x, y) => objComparer.Equals(x, y);

            Func<T, Int32> fnGetHashCode = obj => objComparer.GetHashCode(obj);
            return new Instance<T>(fnEquals, fnGetHashCode);
        }

        /// <summary>
        /// The delegates are stored as given, without null checks; a null delegate fails only when
        /// its method is first called.
        /// </summary>
        private class Instance<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, Boolean> _Equals;
            private readonly Func<T, Int32> _GetHashCode;

            public Instance(Func<T, T, Boolean> fnEquals, Func<T, Int32> fnGetHashCode)
            {
                _Equals = fnEquals;
                _GetHashCode = fnGetHashCode;
            }

            Boolean IEqualityComparer<T>.Equals(T x, T y) => _Equals(x, y);

            Int32 IEqualityComparer<T>.GetHashCode(T obj) => _GetHashCode(obj);
        }

        private class Instance : IEqualityComparer
        {
            private readonly Func<object, object, Boolean> _Equals;
            private readonly Func<object, Int32> _GetHashCode;

            public Instance(Func<object, object, Boolean> fnEquals, Func<object, Int32> fnGetHashCode)
            {
                _Equals = fnEquals;
                _GetHashCode = fnGetHashCode;
            }

            Boolean IEqualityComparer.Equals(object x, object y) => _Equals(x, y);

            Int32 IEqualityComparer.GetHashCode(object obj) => _GetHashCode(obj);
        }
    }
}
