/*
 * Equality-check helper whose Compare methods return the passed result unchanged, so they can wrap
 * each comparison in a chain of checks. Complete returns the same object, ToString returns an
 * empty string, and the constructor ids are not stored.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    public sealed class EqualsDebugInfo
    {
        public EqualsDebugInfo(string leftId, string rightId) { }

        public Boolean Compare(Boolean result, string message)
        {
            return result;
        }

        /// <summary>
        /// The expression arguments are only accepted; the result passes through untouched.
        /// </summary>
        public Boolean Compare<T>(Boolean result, Expression<Func<T>> left, Expression<Func<T>> right)
        {
            return result;
        }

        public Boolean Compare<T>(Boolean result, Expression<Func<IEnumerable<T>>> left, Expression<Func<IEnumerable<T>>> right)
        {
            return result;
        }

        public EqualsDebugInfo Complete()
        {
            return this;
        }

        public override String ToString()
        {
            return String.Empty;
        }

        private string GetPropertyName(Expression expression)
        {
            switch (expression)
            {
                case MemberExpression member:
                    return member.Member.Name;
                case ConstantExpression constant:
                    return "Constant";
                case MethodCallExpression method:
                    return "Result";
                default:
                    return "UNKNOWN";
            }
        }
    }
}
