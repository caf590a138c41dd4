using System.Linq.Expressions;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Provides and implements the lambda expression to compute the logical operations such as And/Or/Not.
    /// </summary>
    public static class ExpressionOperator
    {
        /// <summary>
        /// Computes the Not of lambda expression.
        /// </summary>
        /// <typeparam name="T">The type of the lambda expression.</typeparam>
        /// <param name="expr">The lambda expression.</param>
        /// <returns>Returns an expression that corresponds with provided not expression.</returns>
        /// <example>
        /// <code>
        /// using Torritix.Obviria.FrameworkCore.ObjectExtension;
        /// <br/>
        /// object[] objInstance = { new Person { Age = 38 }, new Person { Age = 22 }, new Person { Age = 66 }, new Person { Age = 45 } };
        /// Expression<Func<Person, bool>> first = item => item.Age > 40;
        /// Expression not expression of first lambda expression
        /// Expression<Func<Person, bool>> notEpression = first.Not();
        /// Apply the not expression on the objects result to filter.
        /// IEnumerable<object> results = objInstance.Where( notEpression.Compile() );
        /// </code>
        /// </example>
        public static Expression<T> Not<T>( this Expression<T> expr )
        {
            // The original parameters are reused, so the result keeps the same signature and the
            // body must be bool.
            return Expression.Lambda<T>(
                Expression.Not( expr.Body ),
                expr.Parameters
            );
        }

        /// <summary>
        /// Computes the And of lambda expression.
        /// </summary>
        /// <typeparam name="T">The type of the lambda expression.</typeparam>
        /// <param name="exprLeft">The lambda expression.</param>
        /// <param name="exprRight">The lambda expression.</param>
        /// <returns>Computes and expression that would return the bool value as And expression of both lambda epxression. </returns>
        /// <example>
        /// <code>
        /// using Torritix.Obviria.FrameworkCore.ObjectExtension;
        /// <br/>
        /// object[] objInstance = { new Person { Age = 38 }, new Person { Age = 22 }, new Person { Age = 66 }, new Person { Age = 45 } };
        /// Expression<Func<Person, bool>> first = item => item.Age > 40;
        /// Expression<Func<Person, bool>> second= item => item.Age < 60;
        /// Expression and expression of both first and second lambda expression
        /// Expression<Func<Person, bool>> andEpression = first.And(second);
        /// Apply the and expression on the objects result to filter using these lambda expression.
        /// IEnumerable<object> results = objInstance.Where( andEpression.Compile() );
        /// </code>
        /// </example>
        public static Expression<T> And<T>( this Expression<T> exprLeft, Expression<T> exprRight )
        {
            // The right lambda is called through Invoke on the left parameter, not rebound to it,
            // because each lambda has its own parameter object. Some LINQ providers cannot
            // translate Invoke, but Compile() handles it. AndAlso short-circuits, so the right
            // side runs only when the left is true.
            return Expression.Lambda<T>(
                Expression.AndAlso( exprLeft.Body, Expression.Invoke( exprRight, exprLeft.Parameters[ 0 ] ) ),
                exprLeft.Parameters
            );
        }

        /// <summary>
        /// Computes the Or of lambda expression.
        /// </summary>
        /// <typeparam name="T">The type of the lambda expression.</typeparam>
        /// <param name="exprLeft">The lambda expression.</param>
        /// <param name="exprRight">The lambda expression.</param>
        /// <returns>Computes and expression that would return the bool value as Or expression of both lambda epxression. </returns>
        /// <example>
        /// <code>
        /// using Torritix.Obviria.FrameworkCore.ObjectExtension;
        /// <br/>
        /// object[] objInstance = { new Person { Age = 38 }, new Person { Age = 22 }, new Person { Age = 66 }, new Person { Age = 45 } };
        /// Expression<Func<Person, bool>> first = item => item.Age > 40;
        /// Expression<Func<Person, bool>> second= item => item.Age < 60;
        /// Expression or expression of both first and second expression
        /// Expression<Func<Person, bool>> orExression = first.Or( second );
        /// Apply the or expression on the objects result to filter using these lambda expression
        /// IEnumerable<object> results = objInstance.Where( orExression.Compile() );
        /// </code>
        /// </example>
        public static Expression<T> Or<T>( this Expression<T> exprLeft, Expression<T> exprRight )
        {
            // Invoke joins the right lambda as in And. OrElse evaluates the right side only when
            // the left is false. Only the first parameter is passed, so only single-parameter
            // predicates combine correctly.
            return Expression.Lambda<T>(
                Expression.OrElse( exprLeft.Body, Expression.Invoke( exprRight, exprLeft.Parameters[ 0 ] ) ),
                exprLeft.Parameters
            );
        }
    }
}
