using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    ///     Defines methods and properties to notify clients that one property is changed.
    /// </summary>
    public interface INotifyChanged
    {
        /// <summary>
        ///     Occurs when one property value is changed.
        /// </summary>
        event EventHandler Changed;
    }

    /// <summary>
    ///     Defines methods and properties to notify clients that one property is changed.
    /// </summary>
    /// <typeparam name="TEventArgs">
    ///     The event data associated with <see cref="Changed" /> event. This class must inherit
    ///     <see cref="EventArgs" />.
    /// </typeparam>
    public interface INotifyChanged<TEventArgs> where TEventArgs : EventArgs
    {
        /// <summary>
        ///     Occurs when one property value is changed.
        /// </summary>
        event EventHandler<TEventArgs> Changed;
    }
}
