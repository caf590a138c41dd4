using Torritix.Client.Framework.UX.WPF;
using System;

namespace BELVEDOR.Systray.Interfaces;

/// <summary>
/// A plugin the systray creates ([Plugin] class of a systray plugin assembly); it may take
/// <see cref="ISystrayConsole"/> in its constructor to add tray menu items.
/// </summary>
public interface ISystrayPlugin
{
}

/// <summary>
/// The systray's notification plugin: started and stopped with the systray, it shows the
/// notification manager's operations to the user.
/// </summary>
public interface ISystrayNotificationPlugin : ISystrayPlugin, IConsoleStartStopPlugin, IDisposable
{
}
