/*
 * Collects the cases of a switch as calls to the given actions, and compiles them into a delegate
 * that takes the switch value and a target object. Case and Default record the calls. Compile
 * builds an expression switch over the value, passing it first through the optional conversion
 * expression, and is reached through a derived class.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Torritix.Obviria.FrameworkCore
{
    public class DynamicSwitchStatement<TValue, TActualValue>
    {
        private readonly Expression<Func<TValue, TActualValue>>?     _ConvertTypeExpression;
        private readonly Func<TValue, TActualValue>?                 _ConvertType;
        private readonly Object?                                     _ComposeTarget;
        private readonly ParameterExpression                         _TargetExpression;
        private readonly List<SwitchCase>                            _SwithCaseList;
        private          MethodCallExpression?                       _Default;

        public DynamicSwitchStatement(Expression<Func<TValue, TActualValue>>? convertTypeExpression, Object composeTarget)
        {
            if (convertTypeExpression != null)
            {
                _ConvertTypeExpression = convertTypeExpression;
                _ConvertType           = convertTypeExpression.Compile();
            }

            _ComposeTarget     = composeTarget;
            _TargetExpression  = Expression.Variable(typeof(Object), "Target");
            _SwithCaseList     = new List<SwitchCase>();
        }

        public DynamicSwitchStatement<TValue, TActualValue> Case(TValue value, Action execute)
        {
            Case(new[] { value }, execute);
            
            return (this);
        }
        
        public DynamicSwitchStatement<TValue, TActualValue> Case(IEnumerable<TValue> valueList, Action execute)
        {
            var body1_left = (Expression)null!;

            // An action whose target is the compose target is called on the Target parameter
            // rather than on a stored constant, so each run of the compiled delegate acts on the
            // object passed in for that run. Other instance actions are bound to their captured
            // target as a constant, and static methods get a null instance.
            if (!ReferenceEquals(execute.Target!, _ComposeTarget))
            {
                body1_left = execute.Method.IsStatic ? null! : Expression.Constant(execute.Target);
            }
            else
            {
                body1_left = Expression.Convert(_TargetExpression, _ComposeTarget!.GetType());
            }

            var arg0_1 = body1_left;
            var methodCall_1 = Expression.Call(arg0_1, execute.GetMethodInfo());
            // Labels are typed constants, so they match the type of the switch value.
            var list_constExpr = _ConvertType != null 
                               ? valueList.Select(item => Expression.Constant(_ConvertType(item), typeof(TActualValue)))
                               : valueList.Select(item => Expression.Constant(item, typeof(TValue)));

            // Labels are converted once, here, by the compiled conversion, while the switch value
            // is converted by the expression on each run. For example, with x => (int)x, a case
            // value of 3.7 becomes label 3.
            _SwithCaseList.Add(Expression.SwitchCase(methodCall_1, list_constExpr));

            return (this);
        }

        public void Default(Action execute)
        {
            var body_left = (Expression)null!;

            if (!ReferenceEquals(execute.Target!, _ComposeTarget))
            {
                body_left = execute.Method.IsStatic ? null! : Expression.Constant(execute.Target);
            }
            else
            {
                body_left = Expression.Convert(_TargetExpression, _ComposeTarget!.GetType());
            }

            var arg0   = body_left;
            // A later Default call replaces the earlier one. Without any Default, a value that
            // matches no case does nothing.
            _Default = Expression.Call(arg0, execute.GetMethodInfo());
        }

        protected Action<TValue, Object> Compile()
        {
            // Reusing the conversion expression's own parameter keeps it as the lambda's first
            // parameter, so the invoked conversion receives the incoming value.
            var arg0_stmt = _ConvertTypeExpression?.Parameters[0] ?? Expression.Parameter(typeof(TValue), "Value");
            var stmt = (_ConvertTypeExpression == null) ? (Expression)arg0_stmt : Expression.Invoke(_ConvertTypeExpression, arg0_stmt);

            var switchStmt = Expression.Switch(stmt, _Default, _SwithCaseList.ToArray());

            return (Expression.Lambda<Action<TValue, Object>>(switchStmt, arg0_stmt, _TargetExpression).Compile());
        }
    }
}
