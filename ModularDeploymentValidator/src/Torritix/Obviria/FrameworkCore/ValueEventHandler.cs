namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    ///     Represents the method that will handle an event when value is changed.
    /// </summary>
    /// <typeparam name="T">The type of the value associated with this event.</typeparam>
    /// <param name="sender">
    ///     Source of the event.
    /// </param>
    /// <param name="e">
    ///     A <see cref="ValueChangeEventArgs{T}" /> that contains the new value associated with this event.
    /// </param>
    /// <remarks>
    ///     <para>
    ///         When you create a <b> ValueChangeEventHandler </b> delegate, you identify the method that will handle the
    ///         event.
    ///     </para>
    ///     <para>
    ///         To associate the event with your event handler, add an instance of the delegate to the event. The event handler
    ///         is called whenever the event occurs, until you remove the delegate.
    ///     </para>
    /// </remarks>
    public delegate void ValueChangeEventHandler<T>(object sender, ValueChangeEventArgs<T> e);

    /// <summary>
    ///     Represents the method that will handle an event when value is changing.
    /// </summary>
    /// <typeparam name="T">The type of the value associated with this event.</typeparam>
    /// <param name="sender">
    ///     Source of the event.
    /// </param>
    /// <param name="e">
    ///     A <see cref="CancelValueChangeEventArgs{T}" /> that contains the new and proposed updated values.
    /// </param>
    /// <remarks>
    ///     <para>
    ///         When you create a <b> CancelValueChangeEventHandler </b> delegate, you identify the method that will handle the
    ///         event.
    ///     </para>
    ///     <para>
    ///         To associate the event with your event handler, add an instance of the delegate to the event. The event handler
    ///         is called whenever the event occurs, until you remove the delegate.
    ///     </para>
    /// </remarks>
    public delegate void CancelValueChangeEventHandler<T>(object sender, CancelValueChangeEventArgs<T> e);
}
