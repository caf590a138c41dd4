using System.Text.Json;
using System.Timers;
using Torritix.TechHub.Plugins.SystemNotification.Events;
using Torritix.TechHub.Plugins.SystemNotification.Providers;
using Torritix.TechHub.Sdk.Common;
using Torritix.TechHub.Sdk.Common.Interfaces;

namespace Torritix.TechHub.Plugins.SystemNotification;

using static Torritix.TechHub.Plugins.SystemNotification.Events.POWER_SOURCE;
using static Torritix.TechHub.Plugins.SystemNotification.Events.POWER_CHARGING;
using static Torritix.TechHub.Plugins.SystemNotification.Events.RESUME_NOTIFICATION;
using static Torritix.TechHub.Plugins.SystemNotification.Events.EFFECTIVE_POWER_MODE;

/// <summary>
/// Defines the contract for an interface that provides a variety of notification on device status. 
/// </summary>
[Interface(typeof(ISystemNotificationSupport))]
public interface ISystemNotificationSupport
{
    /// <summary>
    /// The delegate of receiving callback when event arrives.
    /// </summary>
    /// <typeparam name="TEvent"></typeparam>
    /// <param name="e"></param>
    public delegate void EventReceiveCallback<TEvent>(TEvent e) where TEvent: BaseEvent;

    /// <summary>
    /// Gets event listener so that consumer can have multi-thread awareness.
    /// </summary>
    /// <param name="userCallback">The delegate of receiving callback when event arrives.</param>
    /// <returns>The event listener.</returns>
    IEventListener GetEventListener<TEvent>(EventReceiveCallback<TEvent> userCallback, params object[] args) where TEvent : BaseEvent;

    /// <summary>
    /// Register to receive SystemNotification
    /// </summary>
    /// <param name="userCallback">The delegate of receiving callback when event arrives.</param>
    void RegisterEvent<TEvent>(EventReceiveCallback<TEvent> userCallback, params object[] args) where TEvent : BaseEvent;

    /// <summary>
    /// Unregister for receiving SystemNotification. 
    /// </summary>
    /// <param name="userCallback">The delegate of receiving callback when event arrives.</param>
    void DeregisterEvent<TEvent>(EventReceiveCallback<TEvent> userCallback) where TEvent : BaseEvent;

}
