/*
 * Event data for a cancellable value change: it holds the current value and the proposed one, and
 * a handler sets Cancel to veto the change.
 */
using System.ComponentModel;

namespace Torritix.Obviria.FrameworkCore
{
    [Serializable]
    public class CancelValueChangeEventArgs<T> : CancelEventArgs
    {
        public CancelValueChangeEventArgs(T varPrev, T varNext)
        {
            Prev = varPrev;
            Next = varNext;
        }

        public T Prev { get; }

        public T Next { get; }
    }
}
