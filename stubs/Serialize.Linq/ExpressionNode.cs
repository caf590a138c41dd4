// Stands in for the Serialize.Linq package (not served here): an ExpressionNode carries a LINQ expression
// and gives it back; it does not serialize the expression tree itself.
using System.Linq.Expressions;

namespace Serialize.Linq.Nodes
{
    public class ExpressionNode
    {
        private readonly Expression _Expression;

        public ExpressionNode(Expression expression)
        {
            _Expression = expression;
        }

        public Expression ToExpression() => _Expression;

        public Expression<TDelegate> ToExpression<TDelegate>() => (Expression<TDelegate>)_Expression;
    }
}

namespace Serialize.Linq.Extensions
{
    using Serialize.Linq.Nodes;

    public static class ExpressionExtensions
    {
        public static ExpressionNode ToExpressionNode(this Expression expression) => new ExpressionNode(expression);
    }
}

namespace Serialize.Linq.Serializers
{
    /// <summary>
    /// The package's serializers: callers import the namespace; the stand-in keeps expressions in memory only.
    /// </summary>
    public class ExpressionSerializer
    {
    }
}
