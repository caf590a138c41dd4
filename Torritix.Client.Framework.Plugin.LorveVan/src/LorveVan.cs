/*
 * Copies three UI element XML files from the extracted app-config folder into a local
 * configuration folder and loads them into static lists, then runs a scheduler-driven plugin. On
 * start it subscribes to setting changes, scheduler expirations and sleep/resume events, binds
 * persistent settings to a file, and schedules first-launch jobs. Every expired scheduler event
 * goes through EventExpired. Predefined EventId values run telemetry jobs under a shared lock: a
 * settings snapshot, battery BMU data and a powercfg report. Other ids are matched against hashed
 * enable/disable ids of displayable elements to flip their Status settings. Toast actions and
 * telemetry enable/disable notifications feed the same telemetry and scheduler paths.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Battery;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Serialization;
using Torritix.Enterprise.Client.Framework.Settings;
using LorveVan;
using RalveZa.Plugin.LorveVan.DisplayableElements;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace RalveZa.Plugin.LorveVan
{
    [PluginInfo("3a9be590-9f70-4245-8e9d-7f93fcf8ecfc", "LorveVan", Version = "1.0", Description = "Configure settings and install-time policies that are not related to any specific feature plugin")]
    public sealed class LorveVan : Plugin<RalveZa.Plugin.LorveVan.LorveVan>, ILorveVan, IContract
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(RalveZa.Plugin.LorveVan.LorveVan));

        /// <summary>
        /// Holds the copied XML files and the .cfg storage files that ConfigureSetting creates, so
        /// the constructor creates it before anything is copied into it.
        /// </summary>
        private static readonly string _ConfigurationFolder = Path.Combine(ApplicationData.LocalFolder, "Configuration");

        /// <summary>
        /// Source of the three XML files; each is copied and loaded only when it exists here, and
        /// otherwise the matching static list keeps its previous value.
        /// </summary>
        private static readonly string _AppConfigExtractedFolder = Path.Combine(ApplicationData.EnvironmentFolder, "AppConfig", "Extracted");

        private static readonly string _UISuggestionsXml = "UISuggestions.xml";

        private static readonly string _UIStickiesXml = "UIStickies.xml";

        private static readonly string _UIUrlsXml = "UIUrls.xml";

        private static readonly string _UISuggestionsXmlPath = Path.Combine(_ConfigurationFolder, _UISuggestionsXml);

        private static readonly string _UIStickiesXmlPath = Path.Combine(_ConfigurationFolder, _UIStickiesXml);

        private static readonly string _UIUrlsXmlPath = Path.Combine(_ConfigurationFolder, _UIUrlsXml);

        /// <summary>
        /// Static, so it is shared by every instance; it is assigned only when the extracted XML
        /// exists and deserializes to a non-null object, and it stays null until then.
        /// </summary>
        internal static List<RalveZa.Plugin.LorveVan.DisplayableElements.DisplayableElement> SupportedSuggestions { get; set; }

        internal static List<RalveZa.Plugin.LorveVan.DisplayableElements.DisplayableElement> SupportedStickies { get; set; }

        internal static List<DisplayableElement> Urls { get; set; }

        /// <summary>
        /// Compared case-insensitively against ActionInfo.Action in ActionTriggered to tell a click
        /// on the toast body from a click on its header.
        /// </summary>
        private readonly string _ClickToastId = "F6153A96-A46E-497E-9C5C-E03E9D7C0610";
        //click on the toast
        private readonly string _ClickToastHeaderId = "FA17BFA7-0A31-4A65-BB26-DD75A7D61910";
        //click on the header

        private static readonly Dictionary<string, int> _DisplayableElementEvenIdMap = new Dictionary<string, int>();

        /// <summary>
        /// Serializes TriggerPredefinedEvents, because EventExpired runs each expiry on a
        /// thread-pool task and the settings cases read and write the same PersistentSettings
        /// fields.
        /// </summary>
        private static readonly object _EventLocker = new object();

        public LorveVan(IAgent agent) : base(agent)
        {
            // Any failure while copying or deserializing is logged and rethrown, so the plugin
            // fails to construct rather than run with partial lists.
            try
            {
                //create configuration folder
                Directory.CreateDirectory(_ConfigurationFolder);
                //move the configuration to target path
                string xmlPath = Path.Combine(_AppConfigExtractedFolder, _UISuggestionsXml);
                // Each of the three files goes through the same steps: clear read-only on an
                // existing copy, overwrite it, mark it read-only again, then deserialize the local
                // copy rather than the source.
                if (File.Exists(xmlPath))
                {
                    // File.Copy with overwrite throws on a read-only destination, so the attribute
                    // set on a previous run has to be removed first.
                    if (File.Exists(_UISuggestionsXmlPath))
                    {
                        File.SetAttributes(_UISuggestionsXmlPath, File.GetAttributes(_UISuggestionsXmlPath) & ~FileAttributes.ReadOnly);
                    }

                    File.Copy(xmlPath, _UISuggestionsXmlPath, true);
                    // Setting ReadOnly this way replaces all other attributes of the copy instead
                    // of adding to them.
                    File.SetAttributes(_UISuggestionsXmlPath, FileAttributes.ReadOnly);

                    // Deserializes the local copy, so what is loaded matches the file left in the
                    // configuration folder.
                    UISuggestions uiSuggestions = Torritix.Enterprise.Client.Framework.Serialization.Xml.Deserialize<UISuggestions>(new FileInfo(_UISuggestionsXmlPath));
                    if (uiSuggestions != null)
                    {
                        SupportedSuggestions = uiSuggestions.Group.Suggestions;
                    }
                }

                // Same copy-and-load sequence for the stickies file, reusing xmlPath for the new
                // source.
                xmlPath = Path.Combine(_AppConfigExtractedFolder, _UIStickiesXml);
                if (File.Exists(xmlPath))
                {
                    if (File.Exists(_UIStickiesXmlPath))
                    {
                        File.SetAttributes(_UIStickiesXmlPath, File.GetAttributes(_UIStickiesXmlPath) & ~FileAttributes.ReadOnly);
                    }

                    File.Copy(xmlPath, _UIStickiesXmlPath, true);
                    File.SetAttributes(_UIStickiesXmlPath, FileAttributes.ReadOnly);

                    UIStickies uiStickies = Torritix.Enterprise.Client.Framework.Serialization.Xml.Deserialize<UIStickies>(new FileInfo(_UIStickiesXmlPath));
                    if (uiStickies != null)
                    {
                        SupportedStickies = uiStickies.Group.Stickies;
                    }
                }

                // Same sequence again for the URLs file, which fills the Urls list.
                xmlPath = Path.Combine(_AppConfigExtractedFolder, _UIUrlsXml);
                if (File.Exists(xmlPath))
                {
                    if (File.Exists(_UIUrlsXmlPath))
                    {
                        File.SetAttributes(_UIUrlsXmlPath, File.GetAttributes(_UIUrlsXmlPath) & ~FileAttributes.ReadOnly);
                    }

                    File.Copy(xmlPath, _UIUrlsXmlPath, true);
                    File.SetAttributes(_UIUrlsXmlPath, FileAttributes.ReadOnly);

                    UIUrls uUrls = Torritix.Enterprise.Client.Framework.Serialization.Xml.Deserialize<UIUrls>(new FileInfo(_UIUrlsXmlPath));
                    if (uUrls != null)
                    {
                        Urls = uUrls.Group.Urls;
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to initialize LorveVan", ex);
                throw ex;
            }
        }

        /// <summary>
        /// The proxy handler works over ProxySettings.ProxySettingsItems, the same items that
        /// StartSSBTimer and EventExpired search for per-element Status entries.
        /// </summary>
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new StaticSettingsHandler<Settings>(true),
                new ProxySettingsHandler(ProxySettings.ProxySettingsItems)
            };
        }

        protected override void OnStart()
        {
            // Only the telemetry enable and disable events are subscribed, and those two are what
            // OnNotification acts on.
            EnableNotifying(NotifyingActivationMode.Automatic, new NotifyIncluding(TelemetryEvent.OnEnable, TelemetryEvent.OnDisable));
            PluginSettings.ValueChanged += SettingChanged;

            //Start the schedule process
            Scheduler.EventExpired += EventExpired;

            // Must run before CheckForFirstLaunch, which reads and writes PersistentSettings; this
            // binds that type to Configuration/PersistentSettings.cfg.
            ConfigureSetting<PersistentSettings>();

            CheckForFirstLaunch();

            // The handler is attached before the listener starts; if starting throws, it is
            // detached again so no handler is left on a listener that is not running.
            try
            {
                SystemEventsListener.SystemEvent += OnSystemEventTriggered;
                SystemEventsListener.StartSleepResumeEventListener();
            }
            catch (Exception exception)
            {
                SystemEventsListener.SystemEvent -= OnSystemEventTriggered;
                _Logger.Error(exception);
            }
        }

        /// <summary>
        /// Schedules a one-time event ten seconds ahead so the scheduler runs its expiry processing
        /// soon after a resume. ForceSchedulerRecheck is a defined EventId with no case in
        /// TriggerPredefinedEvents, so the expiry ends there with no further work.
        /// </summary>
        private void ForceSchedulerTriggerExpiredEvent()
        {
            _Logger.Info("Forcing scheduler to check expired events");
            try
            {
                Scheduler.RegisterOneTimeEvent((int)EventId.ForceSchedulerRecheck, DateTime.Now.AddSeconds(10));
            }
            catch (Exception exception)
            {
                _Logger.Error("error on force scheduler",exception);
            }
        }

        /// <summary>
        /// Only a SleepResume event whose payload is SleepStatus.Resume forces a recheck; every
        /// other event is just logged.
        /// </summary>
        private void OnSystemEventTriggered(SystemEventType type, object payload)
        {
            _Logger.Info($"System event ({type} - {payload}) is triggered");
            if (type == SystemEventType.SleepResume && payload is SleepStatus status)
            {
                if (status == SleepStatus.Resume)
                {
                    ForceSchedulerTriggerExpiredEvent();
                }
            }
        }

        /// <summary>
        /// Mirrors the subscription in OnStart; failures are logged and not rethrown, so stopping
        /// continues.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                SystemEventsListener.SystemEvent -= OnSystemEventTriggered;
                SystemEventsListener.CloseSleepResumeEventListener();
            }
            catch (Exception exception)
            {
                _Logger.Error(exception);
            }
        }

        /// <summary>
        /// Marks the plugin Busy as soon as it activates.
        /// </summary>
        protected override void OnActivate()
        {
            //plugin considerations during quiet period
            //Suppress any Toast requests until the QuietPeriodCompleteDateTime has occured
            PluginStateInfo = PluginStateInfo.Busy;
        }

        /// <summary>
        /// Sets HasSentOnBoardingOnUserLogon the first time a Startup logon is seen; later logons
        /// and other logon types change nothing.
        /// </summary>
        private void LogonUser_EventOccurred(object sender, LogonEventArgs e)
        {
            _Logger.Info($"Logon event type: {e.Type}");
            if (!PersistentSettings.HasSentOnBoardingOnUserLogon && e.Type == LogonEventType.Startup)
            {
                PersistentSettings.HasSentOnBoardingOnUserLogon = true;
            }
        }

        /// <summary>
        /// On enable, an unsent initial settings snapshot is sent synchronously, and the 30-day
        /// monthly job is ensured. InitialSettingsSent is read again afterwards, so the 10- and
        /// 15-minute BMU and powercfg jobs are registered only when that first send did not succeed
        /// or telemetry was off.
        /// </summary>
        protected override void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            _Logger.Info($"Received notification {eventId}");
            if (eventId == TelemetryEvent.OnEnable)
            {
                if (!PersistentSettings.InitialSettingsSent)
                {
                    TriggerPredefinedEvents((int)EventId.SendTelemetrySettings);
                }
                // The returned task is not awaited; the existence check and registration run in
                // the background.
                RegisterEveryNumberOfDaysEventIfNotExists(EventId.SendTelemetryMonthlySettings, 30);

                // Register send BMU telemetry at scheduled time
                if (!PersistentSettings.InitialSettingsSent)
                {
                    // Delay 10 minutes to send telemetry at background
                    Scheduler.RegisterOneTimeEvent((int)EventId.SendTelemetryBmuData, DateTime.Now.AddMinutes(10));
                    // Delay 15 minutes to send power data at background
                    Scheduler.RegisterOneTimeEvent((int)EventId.SendPowerCfgData, DateTime.Now.AddMinutes(15));

                }
            }
            else if (eventId == TelemetryEvent.OnDisable)
            {
                // Disabling removes the monthly job and any pending hourly retry, but leaves the
                // BMU and powercfg jobs registered.
                Scheduler.UnregisterEvent((int)EventId.SendTelemetryMonthlySettings);
                Scheduler.UnregisterEvent((int)EventId.SendTelemetrySettings);
            }
        }

        /// <summary>
        /// Only these two friendly names are routed to the survey handlers; any other action is
        /// ignored here.
        /// </summary>
        protected override void OnUserAction(ActionInfo actionInfo)
        {
            switch (actionInfo.FriendlyName)
            {
                case "CommercialSurvey":
                    CommercialSurvey.HandleUserAction(actionInfo);
                    break;
                case "PNPSCommercialSurvey":
                    CommercialSurvey.HandlePNPSUserAction(actionInfo);
                    break;
            }
        }

        /// <summary>
        /// Returns true on every path. The PNPS survey returns before any telemetry is built, and
        /// every other action sends a "DO-Toast-" event whose State pair describes what the user
        /// did.
        /// </summary>
        public bool ActionTriggered(ActionInfo actionInfo)
        {
            if (string.Compare(actionInfo.FriendlyName, "PNPSCommercialSurvey", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                return true;
            }

            // The tag embeds the friendly name, so a toast named Welcome reports as
            // "DO-Toast-Welcome".
            ComplexEvent eventInfo = new ComplexEvent()
            {
                Tag = new EventTag { Value = "DO-Toast-" + actionInfo.FriendlyName },
                KeyValuePairs = new List<KeyValuePair<string, string>>()
            };

            //user input on the toast
            if (String.Compare(actionInfo.Action, _ClickToastHeaderId, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0)
            {
                // A header click reports State=ClickHeader; telemetry failures are swallowed so
                // the action still completes.
                _Logger.Info("ActionTriggered: User click on the header of toast Id: " + actionInfo.ToastId.ToString() + ", contract: " + actionInfo.ContractName + ", friendlyName: " + actionInfo.FriendlyName);
                try
                {
                    eventInfo.KeyValuePairs.Add(new KeyValuePair<string, string>("State", "ClickHeader"));
                    CommandRouter?.Get<ITelemetry>()?.Send(eventInfo);
                }
                catch
                { }
                //disregard the current toast for user clicking on the toast
                return true;
            }

            //user click on the toast
            if (String.Compare(actionInfo.Action, _ClickToastId, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0)
            {
                // A body click reports State=ClickBody, with the same swallowed failures and early
                // return.
                _Logger.Info("ActionTriggered: User click on the toast Id: " + actionInfo.ToastId.ToString() + ", contract: " + actionInfo.ContractName + ", friendlyName: " + actionInfo.FriendlyName);
                try
                {
                    eventInfo.KeyValuePairs.Add(new KeyValuePair<string, string>("State", "ClickBody"));
                    CommandRouter?.Get<ITelemetry>()?.Send(eventInfo);
                }
                catch
                { }
                //disregard the current toast for user clicking on the toast
                return true;
            }

            // The same event object is sent once per input with another State pair appended each
            // time. For inputs "a" then "b", the first send carries State=a and the second carries
            // State=a and State=b.
            if (actionInfo.UserInput.Count > 0)
            {
                //handle user input for the toast, different toast may have different user input field and different id associated with it
                foreach (var item in actionInfo.UserInput)
                {
                    try
                    {
                        _Logger.Info("ActionTriggered: UserInput on the toast: " + actionInfo.FriendlyName + ", UserInputKey: " + item.Key + ", UserInputValue: " + item.Value);
                        eventInfo.KeyValuePairs.Add(new KeyValuePair<string, string>("State", item.Value));
                        CommandRouter?.Get<ITelemetry>()?.Send(eventInfo);
                    }
                    catch
                    { }
                }
            }
            else
            {
                //action directly on the toast, for example, dismiss on the toast. use actionInfo.ActionFriendlyName to track what is the action
                try
                {
                    // With no user input, the raw action string becomes the State value, for
                    // example a dismiss action.
                    eventInfo.KeyValuePairs.Add(new KeyValuePair<string, string>("State", actionInfo.Action));
                    CommandRouter?.Get<ITelemetry>()?.Send(eventInfo);
                }
                catch
                { }
            }

            return true;
        }

        /// <summary>
        /// Quiet only while the GUI has not been launched, the OOBE completion time is valid, and
        /// the current time is before the quiet-period end; any one of these failing ends it.
        /// </summary>
        public bool IsInQuietPeriod()
        {
            //plugin considerations during quiet period
            //"do not trigger Toast popups during the 'Quiet' period" In this function
            return (((PersistentSettings.IsGUIFirstLaunched == false)) && (OobeCheck.IsValidOOBECompleteDateTime) && (DateTime.Now < OobeCheck.QuietPeriodCompleteDateTime)) ? true : false;
        }

        /// <summary>
        /// Derives the .cfg file name from the type. PersistentSettings gives
        /// "PersistentSettings.cfg", a generic Foo&lt;Bar&gt; (named Foo`1) gives "Bar.Foo.cfg",
        /// and a prefix "p" adds "p." in front. Failures are logged and not thrown.
        /// </summary>
        public void ConfigureSetting<T>(string prefix = null)
        {
            string configFile = typeof(T).Name;
            if (typeof(T).IsGenericType)
            {
                string parentName = typeof(T).GenericTypeArguments.FirstOrDefault()?.Name;
                if (!string.IsNullOrEmpty(parentName))
                {
                    configFile = parentName + "." + configFile.Remove(configFile.IndexOf('`'));
                }
            }

            try
            {
                string config = Path.Combine(_ConfigurationFolder, (string.IsNullOrEmpty(prefix) ? "" : prefix + ".") + configFile + ".cfg");
                // Binds the settings type to an XML file store behind a first-read, last-write
                // selector at the derived path.
                ConfigManager.Configure(typeof(T), new FirstReadLastWriteSelector(new XmlFileStorage(config)), true);
                _Logger.Info($"{configFile} settings file configured.");
            }
            catch (Exception ex)
            {
                _Logger.Error($"Failed to configure {configFile} settings file.", ex);
            }
        }

        public void SetGUIOnboardingComplete(bool value)
        {
            PersistentSettings.GUIOnboardingComplete = value;
        }

        public bool GetGUIOnboardingComplete()
        {
            return PersistentSettings.GUIOnboardingComplete;
        }

        public void SetGUIFirstLaunchedFlag(bool value)
        {
            PersistentSettings.IsGUIFirstLaunched = value;
        }

        public bool GetGUIFirstLaunchedFlag()
        {
            return PersistentSettings.IsGUIFirstLaunched;
        }

        /// <summary>
        /// Maps an element and its enable or disable state to a non-negative scheduler event id.
        /// The key is lower-cased, so "Suggestions", "X" and disabled give "suggestions.x.disable",
        /// and the id is cached so later calls in the process return the same number.
        /// </summary>
        private int GetDisplayableElementEventId(string type, string id, bool enabled)
        {
            string eventKey = (type + "." + id + (enabled ? "" : ".disable")).ToLower();

            if (_DisplayableElementEvenIdMap.ContainsKey(eventKey))
                return _DisplayableElementEvenIdMap[eventKey];

            //Here its guaranteed that there will not be key with same has code for id range from 1 to 50, as the hashcode for these will always chosen by us
            //So now we just need to guarantee that we do not choose hashcode for new event such that conflict occurs
            int hashCode = eventKey.GetHashCode();
            // Math.Abs throws OverflowException for Int32.MinValue, so that single value is mapped
            // to Int32.MaxValue instead, which keeps every id non-negative.
            hashCode = (hashCode == Int32.MinValue) ? Int32.MaxValue : Math.Abs(hashCode);  // ID = -1 might be treated as unregister event from scheduler in actual schedule plugin
            string tempKey = eventKey;

            // Probes until the id is used neither by another element key nor by a predefined
            // EventId, appending "_" to a working key and rehashing each time; the result is still
            // cached under the original key.
            while (_DisplayableElementEvenIdMap.ContainsValue(hashCode) || Enum.IsDefined(typeof(EventId), (EventId)hashCode))
            {
                tempKey += "_"; //Try to change key such that it does not act as key only, generate another hashcode and repeat the process
                hashCode = tempKey.GetHashCode();
                hashCode = (hashCode == Int32.MinValue) ? Int32.MaxValue : Math.Abs(hashCode); // ID = -1 might be treated as unregister event from scheduler in actual schedule plugin
            }

            _DisplayableElementEvenIdMap[eventKey] = hashCode;
            return hashCode;
        }

        /// <summary>
        /// duration is in days; the element's enable event is scheduled that many days from now.
        /// </summary>
        public void StartSSBTimer(string type, string id, int duration, bool overwrite = false)
        {
            // Zero schedules nothing, so the element is not re-enabled by a timer.
            if (duration == 0)
            {
                return; // Meaning we will wait till platform restart to resume      
            }

            // Finds the proxy setting whose name ends in <type>.<id>.Status, compared
            // case-insensitively, for example "...Suggestions.X.Status".
            var isEnabled = ProxySettings.ProxySettingsItems.FirstOrDefault(s => s.Name.LastPart == "Status" && s.Name.PartCount >= 3 && s.Name[s.Name.PartCount - 3].Equals(type, StringComparison.InvariantCultureIgnoreCase) && s.Name[s.Name.PartCount - 2].Equals(id, StringComparison.InvariantCultureIgnoreCase));

            if (isEnabled == null)
            {
                _Logger.Warn($"Failed to get Status for {type}.{id}");
                return;
            }

            if (((DisplayableElementStatus)isEnabled.GetValue()) == DisplayableElementStatus.Disable)
            {
                _Logger.Info($"Status for {type}.{id} is disabled");
                return;
            }

            var eventId = GetDisplayableElementEventId(type, id, true);
            // Without overwrite, an already scheduled enable event is kept, so repeated calls do
            // not push its date back.
            if (!overwrite && Scheduler.GetEvents().FirstOrDefault(e => ((int)e.EventID) == eventId) != null)
            {
                return;
            }

            //Unregister disable event if found exist.
            var disableEventId = GetDisplayableElementEventId(type, id, false);
            // Any pending disable for the same element is removed before the enable is registered,
            // so the two events do not compete.
            Scheduler.UnregisterEvent(disableEventId);
            Scheduler.RegisterOneTimeEvent(eventId, DateTime.Now.AddDays(duration));
        }

        /// <summary>
        /// Runs once: the flag is cleared only after event 3 (one minute), BMU (ten minutes) and
        /// powercfg (fifteen minutes) are registered. If a registration throws, the flag stays set
        /// and the next start retries.
        /// </summary>
        private void CheckForFirstLaunch()
        {
            try
            {
                if (PersistentSettings.IsFirstLaunch == true)
                {
                    if (GetGUIOnboardingComplete() == false)
                    {
                        _Logger.Info($"The 1st launching and Gui OnBoarding is not completed, IsValidOOBECompleteDateTime: {OobeCheck.IsValidOOBECompleteDateTime}");
                    }

                    Scheduler.RegisterOneTimeEvent(3, DateTime.Now.AddMinutes(1));

                    // Delay 10 minutes to send telemetry at background
                    Scheduler.RegisterOneTimeEvent((int)EventId.SendTelemetryBmuData, DateTime.Now.AddMinutes(10));
                    // Delay 15 minutes to send power data at background
                    Scheduler.RegisterOneTimeEvent((int)EventId.SendPowerCfgData, DateTime.Now.AddMinutes(15));

                    PersistentSettings.IsFirstLaunch = false;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("CheckForFirstLaunch throw exception.", ex);
            }
        }

        /// <summary>
        /// Returns true when a settings name must be left out of the telemetry JSON; a name with
        /// any empty part is excluded as well.
        /// </summary>
        private bool ShouldExclude(SettingsName name)
        {
            // Four-part names under ILorveVan.Suggestions, StickyBanners or Urls are the
            // per-element settings, and they are left out of settings telemetry.
            if (name.PartCount == 4 && name[0] == "ILorveVan")
            {
                if (name[1] == "Suggestions" || name[1] == "StickyBanners" || name[1] == "Urls")
                {
                    return true;
                }
            }

            // Proximity-sensor settings are reported only when the device has a sensor; for
            // example "IProximitySensor.X" is excluded when the category is None or the query
            // fails.
            if (name.PartCount >= 1 && name[0] == "IProximitySensor")
            {
                return !AnyProximitySensor();
            }

            for (int i = 0; i < name.PartCount; i++)
            {
                if (string.IsNullOrEmpty(name[i]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a JSON object with one entry per reported setting, holding Value, Locked, and
        /// fixed "none" ClientName and Message. If the item list cannot be read, an empty string is
        /// returned, which callers treat as no snapshot.
        /// </summary>
        private string GetSettingsInJson()
        {
            IReadOnlyList<SettingsItem> items = null;
            try
            {
                items = (this.CommandRouter.Get<ISettings>() as ISettingsDescriptor<SettingsItem, Serialize.Linq.Nodes.ExpressionNode>).GetItemList();
            }
            catch(Exception ex)
            {
                _Logger.Warn("Possible loss of data in item list", ex);
                return string.Empty;
            }
            Dictionary<string, Dictionary<string, string>> reportedSettings = new Dictionary<string, Dictionary<string, string>>();

            if (items != null)
            {
                foreach (var item in items)
                {
                    //No metadata-> Not a settings item
                    if (item.Metadata != null)
                    {
                        // Internal settings are reported only when the telemetry configuration
                        // allows their name.
                        if (item.Metadata.IsInternal && SettingsItemTelemetryConfig.IsAllowedSetting(item.Name.Invariant.ToString()) == false)
                        {
                            continue;
                        }

                        if (!ShouldExclude(item.Name.Invariant))
                        {
                            // The key is the invariant name without its first character; if two
                            // items produce the same key, the later one overwrites the earlier.
                            reportedSettings[item.Name.Invariant.ToString().Substring(1)] = new Dictionary<string, string>
                            {
                                { "Value", item.Value.Invariant?.ToString() },
                                { "Locked", item.Metadata.IsLocked.ToString() },
                                { "ClientName", "none" },
                                { "Message", "none" }
                            };
                        }
                    }
                }
            }

            return JsonConvert.SerializeObject(reportedSettings);
        }

        /// <summary>
        /// SendPowerCfgData calls report generation through this delegate rather than calling
        /// GeneratePowerCfg directly.
        /// </summary>
        private readonly static Func<string, bool> _GenerateCfg = GeneratePowerCfg;

        private static readonly string _RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{1344E072-D68B-48FF-BD2A-C1CCCC511A50}";

        /// <summary>
        /// Returns false only when the id is not an EventId value, which tells EventExpired to try
        /// the displayable-element ids instead. Every defined value returns true, including those
        /// without a case.
        /// </summary>
        private bool TriggerPredefinedEvents(int id)
        {
            if (!Enum.IsDefined(typeof(EventId), id))
            {
                return false;
            }

            lock (_EventLocker)
            {
                EventId eventId = (EventId)id;
                _Logger.Info($"Predefined event - {System.Enum.GetName(typeof(EventId), eventId)} triggered");
                switch (eventId)
                {
                    case EventId.GetTelemetryInitialSettings:
                        {
                            // The initial snapshot is captured only once; an empty result leaves
                            // it empty, so a later trigger tries again.
                            if (string.IsNullOrEmpty(PersistentSettings.InitialSettings))
                            {
                                PersistentSettings.InitialSettings = GetSettingsInJson();
                            }
                        }
                        break;

                    case EventId.SendTelemetryMonthlySettings:
                    case EventId.SendTelemetrySettings:
                        {
                            // Snapshot of both cached values, taken before this run changes them,
                            // so the failure paths can tell whether a cache already existed.
                            var cachedSettings = PersistentSettings.CachedSettings;
                            var initialSettings = PersistentSettings.InitialSettings;

                            try
                            {
                                // A missing or false ITelemetry.State drops the event and clears
                                // the cache, so stale payloads are not sent once telemetry
                                // returns.
                                if ((((bool?)(this.CommandRouter.Get<ISettings>() as ISettingsDescriptor<SettingsItem, Serialize.Linq.Nodes.ExpressionNode>).GetItem("ITelemetry.State")?.Value.Invariant) ?? false) == false)
                                {
                                    PersistentSettings.CachedSettings = "";
                                    _Logger.Info($"Event ({System.Enum.GetName(typeof(EventId), eventId)}) is dropped because Telemetry plugin is disabled or unavailable");
                                    return true;
                                }
                                var result = CommandRouter.Get<ITelemetry>();
                                // The first send uses the stored initial snapshot. Later sends, or
                                // runs with no snapshot, use the cached unsent payload if there is
                                // one and otherwise a fresh snapshot, and InitialSettings is
                                // filled only if still empty.
                                if (PersistentSettings.InitialSettingsSent == true || string.IsNullOrEmpty(initialSettings))
                                {
                                    initialSettings = string.IsNullOrEmpty(cachedSettings) ? GetSettingsInJson() : (string)cachedSettings;
                                    if (string.IsNullOrEmpty(PersistentSettings.InitialSettings))
                                    {
                                        PersistentSettings.InitialSettings = initialSettings;
                                    }
                                }
                                // On success the initial-sent flag is set and the cache is
                                // cleared, so the next monthly run builds a fresh snapshot.
                                if (result.Send(new ScalarEvent(new EventTag("DO-Monthly-Settings"), new EventValue(initialSettings))))
                                {
                                    PersistentSettings.InitialSettingsSent = true;
                                    PersistentSettings.CachedSettings = "";
                                    _Logger.Info($"Settings status sent for {System.Enum.GetName(typeof(EventId), eventId)}");
                                }
                                else
                                {
                                    // On failure the payload is cached only if none was cached
                                    // before, so the oldest unsent payload wins. The retry always
                                    // uses SendTelemetrySettings, even when the monthly event
                                    // fired.
                                    if (string.IsNullOrEmpty(cachedSettings))
                                    {
                                        PersistentSettings.CachedSettings = initialSettings;
                                    }
                                    _Logger.Warn($"Failed to send event ({System.Enum.GetName(typeof(EventId), eventId)}) for settings. Retry one hour later.");
                                    Scheduler.RegisterOneTimeEvent((int)EventId.SendTelemetrySettings, DateTime.Now.AddHours(1));
                                }
                            }
                            catch (Exception e)
                            {
                                // An exception is handled like a failed send: cache if empty, then
                                // retry in an hour.
                                if (string.IsNullOrEmpty(cachedSettings))
                                {
                                    PersistentSettings.CachedSettings = initialSettings;
                                }
                                _Logger.Error($"Failed to send event ({System.Enum.GetName(typeof(EventId), eventId)}) for settings. Retry one hour later.", e);
                                Scheduler.RegisterOneTimeEvent((int)EventId.SendTelemetrySettings, DateTime.Now.AddHours(1));
                            }
                        }
                        break;

                    // Replaces the one-time BMU event with a recurring one at BatteryConfig's
                    // interval. The unregister and register helpers return tasks that are not
                    // awaited here.
                    case EventId.SendTelemetryBmuData:
                        {
                            _Logger.Info("Try to send BMU data");

                            // Unregister the event if it exists
                            UnRegisterEventIfExisted(EventId.SendTelemetryBmuData);
                            // Get and send BMU telemetry first
                            SendBmuTelemetry();
                            // The register event of periodic scan again
                            RegisterEveryNumberOfDaysEventIfNotExists(EventId.SendTelemetryBmuData,(int)BatteryConfig.PeriodicScanDayInterval);
                  
                        }
                        break;

                    // Same replace-with-recurring pattern for the powercfg report, using
                    // PowerConfig's interval.
                    case EventId.SendPowerCfgData:
                        {
                            _Logger.Info("Try to send PowerCfg data");

                            // Unregister the event if it exists
                            UnRegisterEventIfExisted(EventId.SendPowerCfgData);
                            // Send the power cfg telemetry
                            SendPowerCfgData();
                            // Register the periodic event if not existed
                            RegisterEveryNumberOfDaysEventIfNotExists(EventId.SendPowerCfgData, (int)PowerConfig.PowerConfigInterval);
                        }
                        break;
                }
                return true;
            }
        }

        /// <summary>
        /// Work moves to a thread-pool task, so the scheduler's callback returns at once;
        /// predefined ids are handled first, and others are matched against element Status
        /// settings.
        /// </summary>
        private void EventExpired(object source, PluginSchedulerEventArgs e)
        {
            Task.Run(() =>
            {
                if (TriggerPredefinedEvents(Convert.ToInt32(e.ScheduledEvent.EventID.ToString())))
                {
                    return;
                }

                // For each Status setting, both enable and disable ids are derived from its type
                // and id, and the loop stops at the first match.
                foreach (var item in ProxySettings.ProxySettingsItems)
                {
                    if (item.Name.LastPart.Equals("Status"))
                    {
                        if (item.Name.PartCount >= 3)
                        {
                            int count = item.Name.PartCount;
                            string type = item.Name[count - 3];
                            string id = item.Name[count - 2];

                            var enableEventId = GetDisplayableElementEventId(type, id, true);
                            var disableEventId = GetDisplayableElementEventId(type, id, false);
                            if (enableEventId == (int)e.ScheduledEvent.EventID)
                            {
                                item.SetValue(DisplayableElementStatus.Enable);
                                // Enabling this one suggestion also schedules its disable two
                                // months later; other elements stay enabled until something else
                                // changes them.
                                if (type == "Suggestions" && id == "AnalyticsReportUtilization")
                                {
                                    Scheduler.RegisterOneTimeEvent(disableEventId, DateTime.Now.AddMonths(2));
                                }
                                break;
                            }
                            else if (disableEventId == (int)e.ScheduledEvent.EventID)
                            {
                                item.SetValue(DisplayableElementStatus.Disable);
                                break;
                            }
                        }
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Success requires the battery plugin to be present and neither Cancelled nor Disabled.
        /// BMU data, EPPID and BIOS version are read either way, and a failure sends a BIOS-only
        /// "BMUFailure" event when a BIOS version was found.
        /// </summary>
        private void SendBmuTelemetry()
        {
            try
            {
                bool success = true;

                var battery = CommandRouter.Get<IBattery>();
                if (battery == null)
                {
                    success = false;
                }
                var state = battery?.GetPluginState();
                if (state?.State == PluginState.Cancelled || state?.State == PluginState.Disabled)
                {
                    success = false;
                }

                var settings = CommandRouter.Get<ISettings>() as ISettingsDescriptor<SettingsItem, Serialize.Linq.Nodes.ExpressionNode>;
                string bmu = (settings.GetValue("IBattery.BMUData") as string);
                string eppid = (settings.GetValue("IBattery.EPPID")) as string;
                string bios = GetBiosVersion();

                if (success)
                {
                    var bmuEvent = new ComplexEvent(new EventTag("SmartPower-BMU"), new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("BIOS", bios),
                        new KeyValuePair<string, string>("ePPID", eppid),
                        new KeyValuePair<string, string>("BMUData", bmu)
                    });
                    CommandRouter?.Get<ITelemetry>()?.Send(bmuEvent);
                }
                else if (!string.IsNullOrEmpty(bios))
                {
                    var bmuEvent = new ComplexEvent(new EventTag("BMUFailure"), new List<KeyValuePair<string, string>>()
                    {
                        new KeyValuePair<string, string>("BIOS", bios)
                    });
                    CommandRouter?.Get<ITelemetry>()?.Send(bmuEvent);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("LorveVan: Unable to send telemetry", ex);
            }
        }

        /// <summary>
        /// Deletes the previous report first so an old file is never uploaded. It then runs
        /// powercfg from the system folder to write a SRUM CSV and waits for it; a non-zero exit
        /// logs standard error and returns false, and exceptions reach the caller's catch.
        /// </summary>
        private static bool GeneratePowerCfg(string outputFile)
        {
            File.Delete(outputFile);
            var process = Process.Start(new ProcessStartInfo
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "powercfg.exe"),
                Arguments = " /SRUMUTIL /OUTPUT \"" + outputFile + "\" /CSV",
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true,
                Verb = "runas"
            });
            try
            {
                process.WaitForExit();
                var exitCode = process.ExitCode;
                if (exitCode != 0)
                {
                    var message = process.StandardError.ReadToEnd();
                    _Logger.Error($"Event failed with exit code={exitCode} {message}");
                    return false;
                }
            }
            finally
            {
                process?.Dispose();
            }
            return true;
        }

        private void SendPowerCfgData()
        {
            try
            {
                // The same path is used on every run, so each report replaces the last one.
                var e3csvPath = Path.Combine(ApplicationData.LocalFolder, "e3-report.csv");
                // Send the power cfg data to telemetry
                if (_GenerateCfg.Invoke(e3csvPath))
                {
                    var pairs = new List<SerializableKeyValuePair<string, string>>() { new SerializableKeyValuePair<string, string>("PluginName", "PowerManager"), new SerializableKeyValuePair<string, string>("DataType", "E3") };
                    bool? result = CommandRouter?.Get<ITelemetry>()?.Send(new FileEvent(e3csvPath, pairs));
                    // A null result means the router or telemetry plugin was unavailable; it is
                    // logged the same way as a rejected upload.
                    if (result == null || result == false)
                    {
                        _Logger.Error("Telemetry upload failed");
                    }
                }
            }

            catch (Exception exception)
            {
                _Logger.Error(" Exception happened in telemetry", exception);
            }
        }

        /// <summary>
        /// Queries WMI for the BIOS version; with several instances the last one wins, and with
        /// none the result is an empty string.
        /// </summary>
        private static string GetBiosVersion()
        {
            using (var searcher = new ManagementObjectSearcher("SELECT SMBIOSBIOSVersion FROM Win32_BIOS"))
            {
                string version = String.Empty;
                foreach (ManagementObject wmi in searcher.Get())
                {
                    version = wmi["SMBIOSBIOSVersion"].ToString();
                }
                return version;
            }
        }

        /// <summary>
        /// Registers the recurring event only when no event with this id exists, at the current
        /// time of day, so an existing schedule keeps its time. Callers do not await the returned
        /// task.
        /// </summary>
        private Task RegisterEveryNumberOfDaysEventIfNotExists(EventId id, int days)
        {
            return Task.Run(() =>
            {
                if (Scheduler.GetEvents().All(x => x.EventID != (EventID)((int)id)))
                {
                    Scheduler.RegisterEveryNumberOfDaysEvent((int)id, days, DateTime.Now.TimeOfDay);
                }
            });
        }

        /// <summary>
        /// Unregisters only when an event with this id is present; callers do not await the
        /// returned task.
        /// </summary>
        private Task UnRegisterEventIfExisted(EventId id)
        {
            return Task.Run(() =>
            {
                if (Scheduler.GetEvents().Any(e => e.EventID == (EventID)((int)id)))
                {
                    Scheduler.UnregisterEvent((int)id);
                }
            });
        }

        /// <summary>
        /// Only changes whose name ends in Suggestions or StickyBanners are forwarded, and they are
        /// renamed to ILorveVan.&lt;last part&gt;, for example "ILorveVan.Suggestions".
        /// </summary>
        private void SettingChanged(object sender, ValueChangedEventArgs e)
        {
            // Only changes to the whole Suggestions or StickyBanners lists are forwarded to the
            // client UI, named under ILorveVan.
            if (e.Name.LastPart == "Suggestions" || e.Name.LastPart == "StickyBanners")
            {
                CommandRouter.Get<IClientAnnunciator>().SendMessage(new SettingsChangedMessage(typeof(ILorveVan), new List<ChangedSettings>
            {
                new ChangedSettings(new SettingsName(("ILorveVan." + e.Name.LastPart)), e.ValueFrom, e.ValueTo)
            }));
            }
        }

        /// <summary>
        /// Any category other than None counts as a sensor. An exception, for example when the
        /// proximity plugin cannot be reached, is logged and gives false.
        /// </summary>
        private bool AnyProximitySensor()
        {
            try
            {
                SensorCategory category = CommandRouter.Get<IProximitySensor>().GetSensorCategory();
                return category != SensorCategory.None ? true : false;
            }
            catch (Exception ex)
            {
                _Logger.Warn("Exception happened while checking any proximity sensor!!", ex);
            }
            return false;
        }
    }
}
