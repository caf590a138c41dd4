/*
 * Extension methods that combine lambda expression trees with logical not, and, or, returning a
 * new lambda over the left operand's parameters; the right operand is embedded through an Invoke
 * node rather than having its parameters rewritten.
 */
using System.Linq.Expressions;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class ExpressionOperator
    {
        public static Expression<T> Not<T>(this Expression<T> expr)
        {
            return Expression.Lambda<T>(
                Expression.Not(expr.Body),
                expr.Parameters);
        }

        /// <summary>
        /// AndAlso short-circuits, so the right lambda runs only when the left body is true; only
        /// the first left parameter is passed, so exprRight must take exactly one argument or
        /// Expression.Invoke throws.
        /// </summary>
        public static Expression<T> And<T>(this Expression<T> exprLeft, Expression<T> exprRight)
        {
            return Expression.Lambda<T>(
                Expression.AndAlso(exprLeft.Body, Expression.Invoke(exprRight, exprLeft.Parameters[0])),
                exprLeft.Parameters);
        }

        public static Expression<T> Or<T>(this Expression<T> exprLeft, Expression<T> exprRight)
        {
            return Expression.Lambda<T>(
                Expression.OrElse(exprLeft.Body, Expression.Invoke(exprRight, exprLeft.Parameters[0])),
                exprLeft.Parameters);
        }
    }
}
