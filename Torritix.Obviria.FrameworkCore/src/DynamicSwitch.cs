/*
 * Builds a switch statement once and then reuses it. The first call runs compose against a
 * Statement and compiles the result to a delegate under a double-checked lock. Every call then
 * runs that delegate with compose's target object. Later calls never rerun compose, so their cases
 * and conversion expression are ignored, and only their target is used.
 */
using System.Linq.Expressions;

namespace Torritix.Obviria.FrameworkCore
{
    public sealed class DynamicSwitch<TValue>
    {
        private Action<TValue, Object>? _Switch;
        private readonly Object          _SwitchAccess = new object();

        public void Switch<TActualValue>(TValue value, Action<DynamicSwitchStatement<TValue, TActualValue>> compose)
        {
            Switch(value, null, compose);
        }

        public void Switch<TActualValue>(TValue value, Expression<Func<TValue, TActualValue>>? convertTypeExpression, Action<DynamicSwitchStatement<TValue, TActualValue>> compose)
        {
            if (_Switch == null)
            {
                lock (_SwitchAccess)
                {
                    if (_Switch == null)
                    {
                        var swStatement = new Statement<TActualValue>(convertTypeExpression, compose.Target!);

                        compose(swStatement);
                        _Switch = swStatement.Compile();
                    }
                }
            }

            _Switch!(value, compose.Target!);
        }

        private sealed class Statement<TActualValue> : DynamicSwitchStatement<TValue, TActualValue>
        {
            public Statement(Expression<Func<TValue, TActualValue>>? convertTypeExpression, Object composeTarget) : base(convertTypeExpression, composeTarget)
            { }

            /// <summary>
            /// Re-exposes the protected Compile of the base class so that the enclosing class can
            /// call it.
            /// </summary>
            public new Action<TValue, Object> Compile()
            {
                return base.Compile();
            }
        }
    }
}
