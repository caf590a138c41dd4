/*
 * Counts references to a shared resource and runs the supplied dispose action when the count drops
 * to zero. The count starts at 1 for the creator, and once it has reached zero both AddRef and
 * Release throw ObjectDisposedException named after T.
 */
using System;
using ActionObj = System.Action<object>;

namespace Torritix.Obviria.FrameworkCore
{
    public class ReferenceCountable<T> : IReferenceCountable
    {
        private readonly ActionObj _DisposeAction;
        private int _Count;

        public ReferenceCountable(ActionObj disposeAction)
        {
            _DisposeAction = disposeAction;
            _Count = 1;
        }

        public int AddRef()
        {
            if (_Count == 0)
            {
                throw new ObjectDisposedException(typeof(T).FullName);
            }

            return ++_Count;
        }

        public int Release(object state = null)
        {
            if (_Count > 0)
            {
                // Example: created at 1, AddRef gives 2, Release gives 1, and the next Release
                // gives 0 and calls the action with that call's state.
                if (--_Count == 0)
                {
                    _DisposeAction(state);
                }

                return _Count;
            }

            throw new ObjectDisposedException(typeof(T).FullName);
        }
    }
}
