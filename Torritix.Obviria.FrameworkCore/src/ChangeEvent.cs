/*
 * Runs a change notification sequence: a changing callback, then optional work, then a changed
 * callback. The ref overloads first compare the stored value with the new one. They raise events
 * only when the two differ, and they assign the field between the two callbacks.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
    public static class ChangeEvent
    {
        public static void Report<TEventArgs>(Func<TEventArgs> fnCreateEventArgs,
                                              Action<TEventArgs> fnOnChanging,
                                              Action<TEventArgs> fnOnChanged,
                                              Action? fnWork = null)
        {
            var eventArgs = fnCreateEventArgs();

            fnOnChanging(eventArgs);

            fnWork?.Invoke();
            fnOnChanged(eventArgs);
        }

        public static void Report<T>(ref T varField, T varNewValue, Action<ValueChangeEventArgs<T>> fnOnChanging, Action<ValueChangeEventArgs<T>> fnOnChanged, Action<bool>? fnWork = null)
        {
            // Equals is called on the current field value, so a null reference in varField throws
            // NullReferenceException. fnWork receives true just before the assignment, or false
            // when the value is unchanged and no events fire.
            if (!varField.Equals(varNewValue))
            {
                var varEventArgs = new ValueChangeEventArgs<T>(varField, varNewValue);

                fnOnChanging(varEventArgs);

                fnWork?.Invoke(true);
                
                varField = varNewValue;

                fnOnChanged(varEventArgs);
                return;
            }

            fnWork?.Invoke(false);
        }

        public static void Report<T>(ref T varField, T varNewValue, Action<CancelValueChangeEventArgs<T>> fnOnChanging, Action<ValueChangeEventArgs<T>> fnOnChanged, Action<bool>? fnWork = null)
        {
            if (!varField.Equals(varNewValue))
            {
                var cvca = new CancelValueChangeEventArgs<T>(varField, varNewValue);

                fnOnChanging(cvca);

                // When a changing handler sets Cancel, the field keeps its value, no changed event
                // fires, and fnWork is not invoked at all, with neither true nor false.
                if (!cvca.Cancel)
                {
                    fnWork?.Invoke(true);

                    var varEventArgs = new ValueChangeEventArgs<T>(varField, varNewValue);

                    varField = varNewValue;
                    fnOnChanged(varEventArgs);        
                    return;
                }
            }
            else
            {
                fnWork?.Invoke(false);
            }
        }
    }
}
