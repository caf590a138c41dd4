/*
 * Hosts a battery extender controller as a plugin. Activation subscribes to settings-change events
 * and scheduler expiry, and starts the controller when the State setting is true. An external
 * request to change State is rejected when more than one battery is reported. An accepted change
 * starts or stops the controller and is then announced to the client UI. OnStart points persistent
 * settings at an XML file in local application data, and OverridePersona stores a persona there
 * before asking the controller to re-check power.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using System;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.BatteryExtender;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;

namespace RalveZa.Plugin.BatteryExtender
{
    [PluginInfo("72FAA96E-FE15-46B4-9BA4-4FC13F967B72", "BatteryExtender",
                Version = "1.0", Description = "BatteryExtender Plugin." )]
    public sealed class BatteryExtender : Plugin<BatteryExtender>, IBatteryExtender, IContract
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof (BatteryExtender));
        /// <summary>
        /// Receives every start, stop and power-check call from this plugin; set once in the
        /// constructor.
        /// </summary>
        private readonly IBatteryExtenderController _BatteryExtenderController;

        /// <summary>
        /// Uses the shared BatteryExtenderController.Instance as the controller.
        /// </summary>
        public BatteryExtender(IAgent agent)
            : this(agent, BatteryExtenderController.Instance)
        {
        }

        /// <summary>
        /// Takes any controller implementation, so a different one can be supplied in place of the
        /// shared instance.
        /// </summary>
        public BatteryExtender(IAgent agent,
                               IBatteryExtenderController batteryExtenderController)
            : base(agent)
        {
            _BatteryExtenderController = batteryExtenderController;
        }

        protected override void OnStart()
        {
            ConfigurePersistentSettingsFile();
        }

        protected override void OnStop()
        {
        }

        protected override void OnActivate()
        {
            // Each handler is removed before it is added, so activating more than once still
            // leaves a single subscription per event.
            PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
            PluginSettings.ValueChanging += PluginSettings_ValueChanging;

            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            PluginSettings.ValueChanged += PluginSettings_ValueChanged;

            Scheduler.EventExpired -= _BatteryExtenderController.SchedulerTimerExpired;
            Scheduler.EventExpired += _BatteryExtenderController.SchedulerTimerExpired;

            // The cast expects State to hold a boolean; the controller is only activated when it
            // is true.
            if((bool)Settings.State.Value)
            {
                _BatteryExtenderController.ActivateBatteryExtender();
            }
        }

        protected override void OnDeactivate()
        {
            PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
        }

        /// <summary>
        /// Settings requests are served by a static handler for Settings and a proxy handler over
        /// ProxySettings.ProxySettingsItems.
        /// </summary>
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<Settings>(true),
                new ProxySettingsHandler(ProxySettings.ProxySettingsItems, null)
            };
        }

        protected override IConfigurationHandler CreateConfigurationHandler()
        {
            return new ConfigurationHandler<BatteryExtenderConfig>();
        }

        /// <summary>
        /// A request counts as internal whenever RequestContext does not report an external
        /// context.
        /// </summary>
        private bool IsInternalRequest()
        {
            ExternalRequestContext externalContext;
            if(!RequestContext.IsExternal(out externalContext))
            {
                return true;
            }
            return false;
        }

        private void PluginSettings_ValueChanging(object sender,
                                                           ValueChangingEventArgs e)
        {
            //check if internal call - allow call to proceed
            if(IsInternalRequest())
            {
                return;
            }

            // Only external changes to State are checked; other names and all internal changes
            // pass.
            if(e.Name.LastPart == "State" 
                && HasMultipleBatteries())
            {
                // For such a change on a multi-battery system, a write of false is queued on the
                // thread pool, and the exception is thrown from the changing handler.
                Task.Run(() => PluginSettings.SetValue((SettingsName)"State", (object)false));
                throw new Exception("Battery Extender Policy is not supported when multiple batteries installed in the system");
            }
        }

        /// <summary>
        /// Returns true only for a count above one: one battery gives 1 &gt; 1, which is false. A
        /// missing router, service or list makes the comparison false. An exception is logged at
        /// Info level and also yields false.
        /// </summary>
        private bool HasMultipleBatteries()
        {
            try
            {
                var commandRouter = Instance.CommandRouter;
                var batteryInfo = commandRouter?.Get<ISystemPowerConfiguration>()?.GetAllBatteryInfo();

                return batteryInfo?.Count > 1;
            }
            catch (Exception e)
            {
                _Logger.Info("HasMultipleBatteries threw ", e);
            }
            return false;
        }

        private void PluginSettings_ValueChanged(object sender,
                                                 ValueChangedEventArgs e)
        {
            // The new value is passed as text and parsed back to a boolean in CheckSettingsChange.
            CheckSettingsChange(e.Name.LastPart, e.ValueTo.ToString());

            // notify client UI to refresh setting values
            NotifyClientRefresh(e.Name.LastPart, e.ValueFrom, e.ValueTo);
        }

        /// <summary>
        /// False stops the controller and true starts it. A State value that does not parse as a
        /// boolean does nothing, and any other setting name is logged as an error.
        /// </summary>
        private void CheckSettingsChange(string name,
                                         string value)
        {
            if(name == "State")
            {
                bool newState;
                if(bool.TryParse(value,
                                 out newState))
                {
                    if(!newState)
                    {
                        _BatteryExtenderController.Stop();
                    }
                    else
                    {
                        _BatteryExtenderController.StartBatteryExtenderController();
                    }
                }
            }
            else
            {
                _Logger.Error("PluginSettings_ValueChanged: " + name + " is not the setting item of BatteryExtender");
            }
        }

        public void SetPluginStateInfo(PluginStateInfo pluginStateInfo)
        {
            PluginStateInfo = pluginStateInfo;
        }

        /// <summary>
        /// The first attempt keeps the existing file. On any exception the file is deleted and
        /// configuration is retried once, and a second failure is not caught here.
        /// </summary>
        private void ConfigurePersistentSettingsFile()
        {
            try
            {
                ConfigureFile(false);
            }
            catch(Exception exception)
            {
                _Logger.Error("ConfigurePersistentSettingsFile: Exception: ", exception);
                //clear it and re-create the settings file
                ConfigureFile(true);
            }
        }

        private void ConfigureFile(bool deleteFile)
        {
            var fileName = ApplicationData.GetLocalPathName("BatteryExtender.cfg");

            if (deleteFile)
            {
                try
                {
                    // Delete errors are swallowed so the retry still reaches configuration;
                    // File.Delete does not throw for a missing file.
                    File.Delete(fileName);
                }
                catch
                {
                }
            }
            // A single XML storage backs the selector, so reads and writes both use this one file.
            var fileStorage = new XmlFileStorage(fileName);

            ConfigManager.Configure(typeof (PersistentSettings),
                                    new FirstReadLastWriteSelector(new ConfigStorage[]
                                    {
                                        fileStorage
                                    }),
                                    true);
            _Logger.Info("Persistent settings file configured.");
        }

        /// <summary>
        /// Null or empty input resets the override to Persona.None. Other input is parsed
        /// case-insensitively, so "none" matches Persona.None. Text that does not parse returns
        /// false without touching settings or the controller.
        /// </summary>
        public bool OverridePersona(string persona)
        {
            _Logger.Info("Trying to override persona");

            //clear the persona to allow FPM logic
            if (string.IsNullOrEmpty(persona))
            {
                PersistentSettings.overridePersona = Persona.None;
            }
            else
            {
                Persona parsedPersona = Persona.None;
                //validate persona to be valid
                if (!Enum.TryParse(persona, true, out parsedPersona))
                {
                    _Logger.Info("OverridePersona persona not supported");
                    return false;
                }
                PersistentSettings.overridePersona = parsedPersona;
            }

            // After every accepted override the controller re-checks power, passing true.
            _BatteryExtenderController.CheckPowerChangeCore(true);
            return true;
        }

        /// <summary>
        /// The work runs on the thread pool and returns at once; the caller in
        /// PluginSettings_ValueChanged does not wait for it. The task ends quietly if either the
        /// command router or the client annunciator is missing.
        /// </summary>
        public static Task NotifyClientRefresh(string name, object from, object to)
        {
            return Task.Run(() => {

                _Logger.Debug("NotifyClientRefresh: notification for [" + name + "] changed");

                var commandRouter = Instance.CommandRouter;
                if (commandRouter == null)
                {
                    return;
                }

                var client = commandRouter.Get<IClientAnnunciator>();
                if (client == null)
                {
                    return;
                }

                var type = typeof(IBatteryExtender);
                // The changed name is prefixed with the interface name, so a change to State is
                // sent as IBatteryExtender.State with its old and new values.
                var list = new List<ChangedSettings>
                {
                new ChangedSettings(new SettingsName(nameof(IBatteryExtender) + "." + name), @from, to)
                };

                client.SendMessage(new SettingsChangedMessage(type, list));
            });
        }
    }
}
