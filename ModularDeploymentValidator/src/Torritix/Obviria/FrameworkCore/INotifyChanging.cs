using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    ///     Defines methods and properties to notify clients that one property is changing.
    /// </summary>
    public interface INotifyChanging
    {
        /// <summary>
        ///     Occurs when one property value is changing.
        /// </summary>
        event EventHandler Changing;
    }

    /// <summary>
    ///     Defines methods and properties to notify clients that one property is changing.
    /// </summary>
    /// <typeparam name="TEventArgs">
    ///     The event data associated with <see cref="Changing" /> event, This class must inherit
    ///     <see cref="EventArgs" />.
    /// </typeparam>
    public interface INotifyChanging<TEventArgs> where TEventArgs : EventArgs
    {
        /// <summary>
        ///     Occurs when one property value is changing.
        /// </summary>
        event EventHandler<TEventArgs> Changing;
    }
}
