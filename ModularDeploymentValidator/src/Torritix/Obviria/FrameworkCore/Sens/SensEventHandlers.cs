namespace Torritix.Obviria.FrameworkCore.Sens
{
    /// <summary>
    ///     Represents the method that will handle a SENS event.
    /// </summary>
    /// <param name="sender">
    ///     Source of the event.
    /// </param>
    /// <param name="e">
    ///     A <see cref="SensEventArgs" /> that contains the event data associated with this event.
    /// </param>
    /// <remarks>
    ///     When you create a <b>SensEventHandler</b> delegate, you identify the method that will handle the event.
    ///     To associate the event with your event handler, add an instance of the delegate to the event. The event handler
    ///     is called whenever the event occurs, until you remove the delegate.
    /// </remarks>
    internal delegate void SensEventHandler(object sender, SensEventArgs e);

    /// <summary>
    ///     Represents the method that will handle a SENS logon event.
    /// </summary>
    /// <param name="sender">
    ///     Source of the event.
    /// </param>
    /// <param name="e">
    ///     A <see cref="SensLogonEventArgs" /> that contains the event data associated with this event.
    /// </param>
    /// <remarks>
    ///     When you create a <b>SensLogonEventHandler</b> delegate, you identify the method that will handle the event.
    ///     To associate the event with your event handler, add an instance of the delegate to the event. The event handler
    ///     is called whenever the event occurs, until you remove the delegate.
    /// </remarks>
    public delegate void SensLogonEventHandler(object sender, SensLogonEventArgs e);
}
