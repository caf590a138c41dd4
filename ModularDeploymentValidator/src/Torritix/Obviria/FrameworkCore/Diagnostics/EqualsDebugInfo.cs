/*
 * Pass-through helper for equality checks: each Compare returns the result it is given unchanged,
 * the constructor ignores its arguments, Complete returns the same instance and ToString yields an
 * empty string. A chain of these calls therefore leaves the outcome of a comparison as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Torritix.Obviria.FrameworkCore.Diagnostics
{
    public sealed class EqualsDebugInfo
    {
        public EqualsDebugInfo(string leftId, string rightId)
        {
        }

        public bool Compare(bool result, string message)
        {
            return result;
        }

        public bool Compare<T>(bool result, Expression<Func<T>> left, Expression<Func<T>> right)
        {
            return result;
        }

        public bool Compare<T>(bool result, Expression<Func<IEnumerable<T>>> left, Expression<Func<IEnumerable<T>>> right)
        {
            return result;
        }

        public EqualsDebugInfo Complete()
        {
            return this;
        }

        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Labels an expression by its shape: a member access gives the member's name, a constant
        /// "Constant", a method call "Result", and any other shape "UNKNOWN".
        /// </summary>
        private string GetPropertyName(Expression expression)
        {
            switch (expression)
            {
                case MemberExpression member:
                    return member.Member.Name;
                case ConstantExpression _:
                    return "Constant";
                case MethodCallExpression _:
                    return "Result";
            }

            return "UNKNOWN";
        }
    }
}
