/*
 * Event data carrying the value before and after a change as Prev and Next; marked serializable.
 */
using System;

namespace Torritix.Obviria.FrameworkCore
{
    [Serializable]
    public class ValueChangeEventArgs<T>
        : EventArgs
    {
        public T Prev { get; }
        public T Next { get; }

        public ValueChangeEventArgs(T varPrev, T varNext)
        {
            this.Prev = varPrev;
            this.Next = varNext;
        }
    }
}
