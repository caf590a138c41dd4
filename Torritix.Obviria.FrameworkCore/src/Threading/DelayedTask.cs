/*
 * Runs an action once after a delay on a System.Threading.Timer and allows it to be rescheduled,
 * fired early or cancelled before it runs. The timer is created by the first Start and rescheduled
 * by later calls. When it elapses, Timer_Elapsed disposes it, clears the field and calls OnFire,
 * all under _TimerSync, so Start, Trigger and Cancel cannot interleave with firing. OnFire invokes
 * the stored action with the stored state, and subclasses using the parameterless constructor can
 * override it; the static Start overloads create an instance and arm it in one call.
 */
using System;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore.Threading
{
    public class DelayedTask
    {

        #region Fields -----------------------------------------------------------

        private readonly object _TimerSync = new();
        private readonly Action<object?>? _Action;
        private readonly object? _State;
        private Timer? _Timer;

        #endregion

        #region Constructors  ----------------------------------------------------

        protected DelayedTask(Action<object?> fnAction, object? objState) : this(fnAction)
        {
            _State = objState;
        }

        /// <summary>
        /// The parameterless action is wrapped in the state-taking form, which ignores the state
        /// argument.
        /// </summary>
        protected DelayedTask(Action fnAction) : this((object? item) => fnAction())
        {
        }

        protected DelayedTask()
        {
        }

        private DelayedTask(Action<object?> fnAction)
        {
            // A null action throws here; only the protected parameterless constructor leaves
            // _Action null, and then OnFire does nothing unless it is overridden.
            _Action = fnAction ?? throw new ArgumentNullException(nameof(fnAction));
        }

        #endregion

        #region Delayed Operation Logic  -----------------------------------------

        public void Start(int iDueTime)
        {
            lock (_TimerSync)
            {
                // A period of Infinite makes the timer fire once; calling Start again before it
                // fires moves the due time rather than adding a second run.
                if (_Timer == null)
                {
                    _Timer = new Timer(Timer_Elapsed, _State, iDueTime, Timeout.Infinite);
                }
                else
                {
                    _ = _Timer.Change(iDueTime, Timeout.Infinite);
                }
            }
        }

        public void Start(TimeSpan sDueTime)
        {
            lock (_TimerSync)
            {
                if (_Timer == null)
                {
                    _Timer = new Timer(Timer_Elapsed, _State, sDueTime, Timeout.InfiniteTimeSpan);
                }
                else
                {
                    _ = _Timer.Change(sDueTime, Timeout.InfiniteTimeSpan);
                }
            }
        }

        public void Trigger()
        {
            lock (_TimerSync)
            {
                // Reschedules an armed timer to fire immediately; with no timer (never started,
                // already fired or cancelled) this does nothing.
                _Timer?.Change(0, Timeout.Infinite);
            }
        }

        public void Cancel()
        {
            lock (_TimerSync)
            {
                if (_Timer != null)
                {
                    _Timer.Dispose();
                    // Clearing the field makes a callback the timer has already queued find null
                    // in Timer_Elapsed and skip the action.
                    _Timer = null;
                }
            }
        }

        //--------

        protected virtual void OnFire(object? objState)
        {
            _Action?.Invoke(objState);
        }

        private void Timer_Elapsed(object? objState)
        {
            lock (_TimerSync)
            {
                // The null check drops a callback arriving after Cancel. The timer is cleared
                // before OnFire, so a Start made from inside the action arms a fresh timer, while
                // other threads calling Start or Cancel wait until the action returns.
                if (_Timer != null)
                {
                    _Timer.Dispose();
                    _Timer = null;
                    OnFire(objState);
                }
            }
        }

        #endregion

        #region Factory Methods  -------------------------------------------------

        public static DelayedTask Start(Action<object?> fnAction, int iDueTime, object? objState)
        {
            DelayedTask objDelayedTask = new(fnAction, objState);
            objDelayedTask.Start(iDueTime);

            return objDelayedTask;
        }

        public static DelayedTask Start(Action<object?> fnAction, TimeSpan sDueTime, object? objState)
        {
            DelayedTask objDelayedTask = new(fnAction, objState);
            objDelayedTask.Start(sDueTime);

            return objDelayedTask;
        }

        public static DelayedTask Start(Action fnAction, int iDueTime)
        {
            DelayedTask objDelayedTask = new(fnAction);
            objDelayedTask.Start(iDueTime);

            return objDelayedTask;
        }

        public static DelayedTask Start(Action fnAction, TimeSpan sDueTime)
        {
            DelayedTask objDelayedTask = new(fnAction);
            objDelayedTask.Start(sDueTime);

            return objDelayedTask;
        }

        //--------------------------------------------------------------------------------

        public static DelayedTask New(Action<object?> fnAction, object? objState)
        {
            return new DelayedTask(fnAction, objState);
        }

        /// <summary>
        /// This overload returns an unarmed task, which runs only after an instance Start call.
        /// </summary>
        public static DelayedTask Start(Action fnAction)
        {
            return new DelayedTask(fnAction);
        }

        #endregion

    }
}
