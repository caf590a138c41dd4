/*
 * Adds a feedback item to the gear menu once the masthead has loaded. Choosing the item opens a
 * survey URL in the system's default handler. The constructor checks its arguments and subscribes
 * to the masthead's Loaded event. The handler places the new item just after the localized user
 * guide item. OpenUrl maps the current UI culture to a language id and adds the app version,
 * system model and service tag to the URL query.
 */
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Torritix.UUE.CommonPlugins.InAppFeedbackPlugin.Languages;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
using Microsoft;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using UxLocalizationManager = BELVEDOR.ThickClient.Interfaces.LocalizationManager;

namespace Torritix.UUE.CommonPlugins.InAppFeedbackPlugin
{
    [Plugin("{21BC28B3-DFF2-4ECE-957F-4D3DB16501B0}", "InAppFeedback plugin", Version = "1.0.0.0", Category = Category.Product)]
    [Descriptor(Description = "Thick client InAppFeedback plugin")]
    [Publisher(Name = "InAppFeedback", Support = "Contact Torritix Optimizer Team")]
    public class InAppFeedbackPlugin : BELVEDOR.ThickClient.Interfaces.IThickClientPlugin
    {
        private const string PluginId = "{21BC28B3-DFF2-4ECE-957F-4D3DB16501B0}";
        private const string PluginName = "InAppFeedback plugin";
        private const string PluginVersion = "1.0.0.0";
        private const string Description = "Thick client InAppFeedback plugin";
        private const string Name = "InAppFeedback";
        private const string Support = "Contact Torritix Optimizer Team";
        private const string InAppFeedbackLog = "InAppFeedback";
        private const string UserGuide_UxResourceName = "UserGuide_GearMenuItem";
        private readonly IGearMenu _gearMenu;
        private readonly ILog _log;

        /// <summary>
        /// Keys are matched case-insensitively. GetLanguageCode returns only a key of this map or
        /// "en", so the indexer in OpenUrl finds a value. For example, "es-ES" maps straight to 3,
        /// while "es-MX" falls back to its parent "es" and gets 16.
        /// </summary>
        private static readonly ReadOnlyDictionary<string, int> _languageCodeLIDMap = new(
                    new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
                    {
                        { "en",     1 },
                        { "fr",     2 },
                        { "de",     5 },
                        { "zh-Hans", 6 },
                        { "zh-Hant", 7 },
                        { "ja",     8 },
                        { "ko",     9 },
                        { "es",     16 },
                        { "pt",     27 },
                        { "es-ES",  3 }
                    });
        

        public InAppFeedbackPlugin(IWindowLayout windowLayout, IGearMenu gearMenu, ILogFactory logFactory)
        {
            Requires.NotNull(windowLayout, "windowLayout");
            Requires.NotNull(gearMenu, "gearMenu");
            Requires.NotNull(logFactory, "logFactory");

            _gearMenu = gearMenu;
            _log = logFactory.CreateLogger("InAppFeedback", typeof(InAppFeedbackPlugin));


            // With no masthead the Loaded handler is never attached, so the feedback item is not
            // added.
            if (windowLayout.Masthead != null)
            {
                windowLayout.Masthead.Loaded += Masthead_Loaded;
            }
        }


        private void Masthead_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ends as the insertion index just past the user guide item. If that item is first,
            // count is 1. If it is never found, count equals the item count and the feedback item
            // goes last.
            int count = 0;

            // If the resource lookup yields null, no header matches and the loop runs to the end.
            string userGuideMenuItemHeader = UxLocalizationManager.Instance?.ResourceManager?.GetString(UserGuide_UxResourceName);
            foreach (var item in _gearMenu.GearMenuItems)
            {
                count++;
                if (item.Header.Equals(userGuideMenuItemHeader, StringComparison.InvariantCultureIgnoreCase))
                {
                    break;
                }
            }            
            var GiveFeedbackitem = new GearMenuItem(Resources.GiveFeedback_GearMenuItem, new RelayCommand(OpenUrl), "UUE_GearMenu_GiveFeedback_Id");
            _gearMenu.AddGearMenuItem(GiveFeedbackitem, count);
        }

        /// <summary>
        /// Walks from the specific culture up through its parents, stopping at the invariant
        /// culture. For example, "de-AT" is not a key, but its parent "de" is. Anything unmatched
        /// falls back to "en".
        /// </summary>
        private static string GetLanguageCode()
        {
            CultureInfo currentCulture = CultureInfo.CurrentUICulture;
            while (currentCulture != null && currentCulture != CultureInfo.InvariantCulture)
            {
                if (_languageCodeLIDMap.ContainsKey(currentCulture.Name))
                    return currentCulture.Name;

                currentCulture = currentCulture.Parent;
            }

            return "en";
        }

        internal void OpenUrl()
        {

            var languageCode = GetLanguageCode();
            int lID = _languageCodeLIDMap[languageCode];
            // Falls back to the plugin's own version string when the entry assembly or its version
            // is unavailable.
            string appVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? PluginVersion;
            var deviceInfoProvider = new DeviceInfoProvider();
            string systemModel = deviceInfoProvider.GetComputerSystemModel(_log);
            string serviceTag = deviceInfoProvider.GetServiceTag();
            
            var feedbackUrl = $@"https://collect.iperceptions.com/?lID={lID}&rn=129322&vm=1&pID=5&hs1=102214&hs2=102226&uni=1&siteID=1&am=true&referrer=Application&sdfc=YOUR_SURVEY_ID&source=102226&hv1=App_Name~RalveZa&hv2=App_Version~{appVersion}&hv3=System_Model~Torritix%20{systemModel}&hv4=ServiceTag~{serviceTag}";
            // UseShellExecute must be true so the URL is opened by its registered handler instead
            // of being started as an executable.
            var psi = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = feedbackUrl
            };
            Process.Start(psi);
        }
    }
}
