/*
 * Listens to a client annunciator dispatcher plugin and turns its settings-change notifications
 * into per-feature refresh messages on the shared WeakReferenceMessenger. Initialize looks the
 * dispatcher up and also hooks the plugin manager's PluginsStarted event, so a dispatcher reported
 * later is still found and wired. The dispatcher's plugin condition decides whether the settings
 * and refresh handlers stay attached: an error condition detaches them, and a running condition
 * leaves exactly one attachment from this class. The settings handler drops changes whose
 * parenthesised old value equals the new value, then routes the rest by source name and setting
 * name.
 */
namespace Torritix.UUE.CoreCommon.Annunciator
{
    using Torritix.Client.Framework.Common;
    using Torritix.Client.Framework.Common.PluginConditions;
    using Torritix.Client.Framework.Interfaces;
    using Torritix.Client.Framework.UX.WPF;
    using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
    using Torritix.Enterprise.Client.Framework.Contract.Settings;
    using Torritix.UUE.CoreCommon.Collaboration.Models;
    using Torritix.UUE.CoreCommon.Network.Models;
    using Torritix.UUE.CoreCommon.Power.Models;
    using Torritix.UUE.CoreCommon.PresenceDetection.Models;
    using Torritix.UUE.CoreCommon.VoipApps.Models;

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Text.RegularExpressions;

    using CommunityToolkit.Mvvm.Messaging;

    using Microsoft.VisualStudio.Threading;

    /// <summary>A client annunciator service.</summary>
    public class ClientAnnunciatorService : IClientAnnunciatorService
    {
        /// <summary>The logger.</summary>
        private ILog? _log = null;

        /// <summary>The client annunciator dispatcher.</summary>
        private IClientAnnunciatorDispatcher? _clientAnnunciatorDispatcher = null;

        /// <summary>The plugin condition lock.</summary>
        private readonly object _pluginConditionLock = new object();

        /// <summary>Initializes the given console.</summary>
        ///
        /// <param name="console">The console.</param>
        /// <param name="log">    The log.</param>
        public void Initialize(IConsole console, ILog log)
        {
            // The log is stored before anything else so the failure path below can still report
            // errors.
            this._log = log;

            try
            {
                this._log?.Info("ClientAnnunciator: search for plugin");
                // Subscribing before the lookup means a dispatcher that starts after this call is
                // still caught by PluginManager_PluginsStarted.
                console.PluginManager.PluginsStarted += this.PluginManager_PluginsStarted;
                // The "as" cast yields null when the returned plugin is missing or is not a
                // dispatcher, and the next check handles both cases.
                this._clientAnnunciatorDispatcher = console.PluginManager.FindPluginByType(typeof(IClientAnnunciatorDispatcher), PluginResolution.WaitUntilScanned)
                                                    as IClientAnnunciatorDispatcher;

                // Returning here leaves the PluginsStarted subscription in place, so a dispatcher
                // reported later can still fill the field.
                if (this._clientAnnunciatorDispatcher == null)
                {
                    return;
                }

                this._log?.Info("ClientAnnunciator: FOUND***");

                if (this._clientAnnunciatorDispatcher is IFrameworkPluginConditionNotification conditionNotification)
                {
                    // On this path the settings and refresh handlers are not attached directly.
                    // Only a running condition found by the validation below attaches them.
                    conditionNotification.PluginConditionChangeHandler += this.ClientAnnunciatorPluginCondition_PluginConditionChangeHandler;
                }

                // Checks the current condition once now, because the change handler only fires on
                // later changes.
                this.Validate_ClientAnnunciatorDispatcher_NotificationCondition();
            }
            catch (Exception ex)
            {
                // Any subscriptions made before the failure stay attached. Only the error is
                // logged.
                this._log?.Error(ex, "ClientAnnunciator: ApplicationStarted: ClientAnnunciator failed to open listener channel");
            }
        }

        /// <summary>Plugin manager plugins started.</summary>
        ///
        /// <param name="sender">The sender.</param>
        /// <param name="e">     Event information to send to registered event handlers.</param>
        [ExcludeFromCodeCoverage]
        private void PluginManager_PluginsStarted(object? sender, PluginsStartedEventArgs e)
        {
            // Each dispatcher in the batch overwrites the field, so if several appear, the last
            // one is the one used by the condition handler and validation.
            foreach (IFrameworkPlugin plugin in e.ChangedPlugins)
            {
                if (plugin is IClientAnnunciatorDispatcher annunciatorDispatcher)
                {
                    this._log?.Info("Found IClientAnnunciatorDispatcher");
                    this._clientAnnunciatorDispatcher = annunciatorDispatcher;

                    // Unlike Initialize, this path attaches the handlers at once without checking
                    // the plugin condition first. A later error condition still detaches them
                    // through the validation method.
                    annunciatorDispatcher.SettingsChangedReceived += this.ClientAnnunciatorDispatcher_SettingsChangedReceived;
                    annunciatorDispatcher.RefreshReceived += this.ClientAnnunciatorDispatcher_RefreshReceived;
                    if (annunciatorDispatcher is IFrameworkPluginConditionNotification notification)
                    {
                        notification.PluginConditionChangeHandler += this.ClientAnnunciatorPluginCondition_PluginConditionChangeHandler;
                    }
                }
            }
        }

        /// <summary>Client annunciator plugin condition plugin condition change handler.</summary>
        ///
        /// <param name="sender">The sender.</param>
        /// <param name="e">     Event information to send to registered event handlers.</param>
        [ExcludeFromCodeCoverage]
        private void ClientAnnunciatorPluginCondition_PluginConditionChangeHandler(object? sender, EventArgs e)
        {
            // Condition changes arriving before the dispatcher was found are ignored.
            if (this._clientAnnunciatorDispatcher == null)
            {
                return;
            }

            // Re-reads the condition rather than trusting the event arguments, which carry nothing
            // used here.
            this.Validate_ClientAnnunciatorDispatcher_NotificationCondition();
        }

        /// <summary>Validate annunciator dispatcher notification condition.</summary>
        private void Validate_ClientAnnunciatorDispatcher_NotificationCondition()
        {
            // A fresh context is made on each call, and Run blocks the calling thread until the
            // async lambda, including the condition query, has finished.
            var _joinableTaskFactory = new JoinableTaskFactory(new JoinableTaskContext());

            _joinableTaskFactory.Run(async () =>
            {
                // A dispatcher that does not report conditions is left alone, and its handler
                // subscriptions stay as they are.
                if (this._clientAnnunciatorDispatcher is IFrameworkPluginConditionNotification notification)
                {
                    PluginCondition newPluginCondition = await notification.CurrentConditionAsync();

                    // The lock keeps two validations running at once from interleaving their
                    // removes and adds on the dispatcher's events.
                    lock (_pluginConditionLock)
                    {
                        if (newPluginCondition is PluginErrorCondition)
                        {
                            // After this the service ignores settings and refresh events until a
                            // running condition reattaches the handlers.
                            this._log?.Error("clientAnnunciatorPluginCondition - Plugin is in an error condition");

                            // Do not repond to annunciator events.
                            this._clientAnnunciatorDispatcher.SettingsChangedReceived -= this.ClientAnnunciatorDispatcher_SettingsChangedReceived;
                            this._clientAnnunciatorDispatcher.RefreshReceived -= this.ClientAnnunciatorDispatcher_RefreshReceived;
                        }
                        else if (newPluginCondition is PluginRunningCondition)
                        {
                            // Removing first keeps repeated running notifications from stacking
                            // duplicate handlers. For example, after PluginsStarted attached one
                            // handler, this removes it and the next lines add one back. Removing a
                            // handler that is not attached does nothing.
                            this._clientAnnunciatorDispatcher.SettingsChangedReceived -= this.ClientAnnunciatorDispatcher_SettingsChangedReceived;
                            this._clientAnnunciatorDispatcher.RefreshReceived -= this.ClientAnnunciatorDispatcher_RefreshReceived;

                            this._clientAnnunciatorDispatcher.SettingsChangedReceived += this.ClientAnnunciatorDispatcher_SettingsChangedReceived;
                            this._clientAnnunciatorDispatcher.RefreshReceived += this.ClientAnnunciatorDispatcher_RefreshReceived;
                        }
                    }
                }
            });
        }

        /// <summary>Client annunciator dispatcher refresh received.</summary>
        ///
        /// <param name="sender">The sender.</param>
        /// <param name="e">     Event information to send to registered event handlers.</param>
        [ExcludeFromCodeCoverage]
        private void ClientAnnunciatorDispatcher_RefreshReceived(object? sender, RefreshMessage? e)
        {
            // A null message falls through this pattern test and returns.
            if (e is not RefreshMessage refreshMessage)
            {
                return;
            }

            string source = refreshMessage.Source.Name;

            switch (source)
            {
                case "IAppPerformance":
                    break;
                case "IAudio":
                    break;
                case "ICollaborationTouchpad":
                    break;
                case "IAnalytics":
                    break;
                default:
                    break;
            }
        }

        /// <summary>Client annunciator dispatcher received.</summary>
        ///
        /// <param name="sender">The sender.</param>
        /// <param name="e">     Event information to send to registered event handlers.</param>
        [ExcludeFromCodeCoverage]
        private void ClientAnnunciatorDispatcher_SettingsChangedReceived(object? sender, SettingsChangedMessage e)
        {
            // Logged before the try so that every call leaves a start entry, even when processing
            // fails.
            this._log?.Info("RalveZa ClientAnnunciatorDispatcher_SettingsChangedReceived Started - Received the Settings Changed Event");

            try
            {
                if (e is not SettingsChangedMessage settingsChangedMessage)
                {
                    return;
                }

                // Captures the text between the first "(" and the nearest ")" after it, without
                // the parentheses. For "Balanced (2)" the match is "2", and for "()" it is an
                // empty string.
                var regex = new Regex(@"(?<=\()(.*?)(?=\))", RegexOptions.Compiled | RegexOptions.IgnoreCase);

                var settingList = new List<SettingsName>();

                foreach (var item in settingsChangedMessage.ChangedSettingsList)
                {
                    // A change with no previous value is skipped entirely, even if its new value
                    // is set.
                    if (item.ValueFrom is null)
                    {
                        continue;
                    }

                    if (item.ValueFrom.ToString() is string valueFrom)
                    {
                        // A value with both parentheses counts as changed only when the bracketed
                        // text differs from ValueTo. "High (3)" with ValueTo "3" is dropped, and
                        // with ValueTo "4" it is kept.
                        if (valueFrom.Contains('(') && valueFrom.Contains(')'))
                        {
                            // If ")" comes before "(", as in "a)b(c", the match fails and the
                            // setting is dropped.
                            var match = regex.Match(valueFrom);
                            if (match.Success && !match.Groups[0].Value.Equals(item.ValueTo))
                            {
                                settingList.Add(item.Name);
                            }
                        }
                        else
                        {
                            // A value without both parentheses is always kept, with no comparison
                            // against ValueTo.
                            settingList.Add(item.Name);
                        }
                    }
                }

                var settingData = settingList.ToList();

                // When nothing survived the filter, the method logs and returns, so no refresh
                // message is sent.
                if (settingData.Count == 0)
                {
                    this._log?.Info("ClientAnnunciatorDispatcher_SettingsChangedReceived - Valuefrom and ValueTo are same, so no need to update the setting again");
                    return;
                }

                var settingsNames = settingList.ToArray();
                // Setting names are joined with commas for the log, for example
                // "IAudio.X,IAudio.Y".
                this._log?.Info(
                    "ClientAnnunciatorDispatcher_SettingsChangedReceived-settingsNames:" + string.Join(',', settingsNames.ToList()));

                if (settingsNames.Any(s => s.LastPart == "PluginState"))
                {
                    // When plugin state changed
                }

                // Routing depends on the message source name. Sources not listed here send
                // nothing.
                switch (settingsChangedMessage.Source.Name)
                {
                    case "IProximitySensor":
                        {
                            // Only the last part of each name is kept, and the source prefix is
                            // rebuilt from it. A name such as "IProximitySensor.WakeOnApproach"
                            // therefore maps back to itself and is matched by the string cases
                            // below.
                            var priority = settingData.Select(t => t.LastPart).ToList().Select(item => "IProximitySensor." + item);
                            foreach (var property in priority)
                            {
                                this._log?.Info("ClientAnnunciatorDispatcher_SettingsChangedReceived - IProximitySensor - " + property + "  ");

                                switch (property)
                                {
                                    // A sensor category change goes both to presence detection and
                                    // to the special-use-case listener.
                                    case "IProximitySensor.SensorCategory":
                                        WeakReferenceMessenger.Default.Send(new PresenceDetectionRefreshSettings { SettingName = property });
                                        WeakReferenceMessenger.Default.Send(new SpecialUseCaseRefreshSettings { SettingName = property });
                                        break;

                                    case "IProximitySensor.ODScreenEffect":
                                    case "IProximitySensor.ODNotification":
                                    case "IProximitySensor.OnlookerDetection":
                                    case "IProximitySensor.ODSnoozeTimer":
                                    case "IProximitySensor.ODPrompt":
                                    case "IProximitySensor.ODNotificationFrequent":
                                        WeakReferenceMessenger.Default.Send(new OnLookerDetectRefreshSettings { SettingName = property });
                                        // Of the on-looker settings, only the main
                                        // OnlookerDetection switch also notifies the
                                        // special-use-case listener.
                                        if (property == "IProximitySensor.OnlookerDetection")
                                        {
                                            WeakReferenceMessenger.Default.Send(new SpecialUseCaseRefreshSettings { SettingName = property });
                                        }

                                        break;

                                    case "IProximitySensor.LookAwayDetect":
                                        WeakReferenceMessenger.Default.Send(new LookAwayDetectRefreshSettings { SettingName = property });
                                        WeakReferenceMessenger.Default.Send(new SpecialUseCaseRefreshSettings { SettingName = property });
                                        break;
                                    case "IProximitySensor.WalkAwayLockTimer":
                                    case "IProximitySensor.WalkAwayLock":
                                    case "IProximitySensor.SnoozeTimer":
                                        WeakReferenceMessenger.Default.Send(new WalkAwayLockRefreshSettings { SettingName = property });
                                        // Only the WalkAwayLock switch itself also notifies the
                                        // special-use-case listener. The timers do not.
                                        if (property == "IProximitySensor.WalkAwayLock")
                                        {
                                            WeakReferenceMessenger.Default.Send(new SpecialUseCaseRefreshSettings { SettingName = property });
                                        }

                                        break;

                                    case "IProximitySensor.WakeOnApproach":
                                        WeakReferenceMessenger.Default.Send(new WakeOnApproachRefreshSettings { SettingName = property });
                                        WeakReferenceMessenger.Default.Send(new SpecialUseCaseRefreshSettings { SettingName = property });
                                        break;
                                    case "IProximitySensor.EnableWithExternalMonitor":
                                    case "IProximitySensor.CameraBasedDetection":
                                        // These two settings have no feature-specific message and
                                        // only notify the special-use-case listener.
                                        WeakReferenceMessenger.Default.Send(new SpecialUseCaseRefreshSettings { SettingName = property });
                                        break;
                                }
                            }
                        }

                        break;
                    case "ILorveVan":
                        // The explicit cast turns the string into a SettingsName for comparison
                        // with the full names. If both settings changed, only the Suggestions
                        // message is sent because of the else branch.
                        if (settingsNames.Contains((SettingsName)"ILorveVan.Suggestions"))
                        {
                            WeakReferenceMessenger.Default.Send(new StickyBannerRefreshSettings { SettingName = "ILorveVan.Suggestions" });
                        }
                        else if (settingsNames.Contains((SettingsName)"ILorveVan.StickyBanners"))
                        {
                            WeakReferenceMessenger.Default.Send(new StickyBannerRefreshSettings { SettingName = "ILorveVan.StickyBanners" });
                        }

                        break;
                    case "ISystemPowerConfiguration":
                        // Uses the same last-part rebuild as the proximity case. Names matching no
                        // case below are ignored.
                        var powerOptionsItems = settingData.Select(t => t.LastPart).ToList().Select(item => "ISystemPowerConfiguration." + item);

                        foreach (var powerOptionItem in powerOptionsItems)
                        {
                            switch (powerOptionItem)
                            {
                                case "ISystemPowerConfiguration.ThermalMode":
                                case "ISystemPowerConfiguration.SyncThermalModeAndWindowsPowerSlider":
                                    // Both thermal settings share one message type, and the
                                    // SettingName tells the listener which one changed.
                                    WeakReferenceMessenger.Default.Send(new ThermalManagementRefreshsettings { SettingName = powerOptionItem });
                                    break;

                                case "ISystemPowerConfiguration.PeakShiftState":
                                case "ISystemPowerConfiguration.PeakShiftBatteryThreshold":
                                    WeakReferenceMessenger.Default.Send(new PeakShiftRefreshSettings { SettingName = powerOptionItem });
                                    break;

                                case "ISystemPowerConfiguration.ChargingMode":
                                    // The IDynamicCharge source below sends this same message type
                                    // with a different SettingName.
                                    WeakReferenceMessenger.Default.Send(new ChargingModeRefreshSettings { SettingName = powerOptionItem });
                                    break;
                            }
                        }

                        break;
                    case "IDynamicCharge":
                        if (settingsNames.Contains((SettingsName)"IDynamicCharge.State"))
                        {
                            // Only a change to State is forwarded. Other IDynamicCharge settings
                            // send nothing.
                            WeakReferenceMessenger.Default.Send(new ChargingModeRefreshSettings { SettingName = "IDynamicCharge.State" });
                        }

                        break;
                    case "IBatteryExtender":
                        if (settingsNames.Contains((SettingsName)"IBatteryExtender.State"))
                        {
                            WeakReferenceMessenger.Default.Send(new BatteryExtenderRefreshSettings { SettingName = "IBatteryExtender.State" });
                        }

                        break;
                    case "INetwork":
                        if (settingsNames.Contains((SettingsName)"INetwork.State"))
                        {
                            WeakReferenceMessenger.Default.Send(new NetworkRefreshSettings { SettingName = "INetwork.State" });
                        }

                        break;
                    case "ICollaborationTouchpad":

                        foreach (var item in settingsNames)
                        {
                            // Every surviving name is forwarded in full, converted to string, with
                            // no filtering by setting name.
                            WeakReferenceMessenger.Default.Send(new CollaborationRefreshSettings { SettingName = (string)item });
                        }

                        break;
                    case "IVoipApps":
                        foreach (var item in settingsNames)
                        {
                            // As with collaboration, one message is sent for each surviving
                            // setting name.
                            WeakReferenceMessenger.Default.Send(new VoipAppsRefreshSettings { SettingName = (string)item });
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception stops routing for the rest of this message. Messages already sent
                // are not undone.
                this._log?.Error(ex, "ClientAnnunciator: SettingsChangedReceived Failed");
            }

            // Runs after the catch as well, so a failed call still logs its end. The early returns
            // inside the try skip it.
            this._log?.Info("RalveZa ClientAnnunciatorDispatcher_SettingsChangedReceived - END");
        }
    }
}
