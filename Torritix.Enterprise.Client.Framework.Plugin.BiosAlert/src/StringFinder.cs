using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Torritix.Obviria.FrameworkCore.Shell;
using Torritix.Obviria.Logger;
using Windows.Globalization;

namespace Torritix.Enterprise.Client.Framework.Plugin.BiosAlert
{
    /// <summary>
    /// Small utility to make finding string resources for translation easier.
    /// </summary>
    public static class StringFinder
    {
        /// <summary>
        /// ResourceManager
        /// </summary>
        public static ResourceManager ResourceManager = null;

        /// <summary>
        /// Helper method to take a enum of UserMessageCategory to string.
        /// </summary>
        /// <param name="category"></param>
        /// <returns>Language string value</returns>
        public static string CategoryToString(Message.UserMessageCategory category)
        {
            string msg = string.Empty;

            // Both notebook categories share the "System" string and both dock categories share
            // "DockingStation". Every other category shows "Unknown".
            switch (category)
            {
                case Message.UserMessageCategory.NotebookAdapter:
                case Message.UserMessageCategory.NotebookBattery:
                    msg = StringFinder.FindStringResource("System");
                    break;

                case Message.UserMessageCategory.DockAdapter:
                case Message.UserMessageCategory.Dock:
                    msg = StringFinder.FindStringResource("DockingStation");
                    break;

                default:
                    msg = StringFinder.FindStringResource("Unknown");
                    break;
            }

            return msg;
        }

        /// <summary>
        /// Given a resource name (case sensitive) find the resource of that name in the current locale.
        /// </summary>
        /// <param name="name">The string you want a localized version of.</param>
        /// <returns>The localized version requested. Otherwise, empty string.</returns>
        public static string FindStringResource(Enum name)
        {
            string result = string.Empty;

            // The key is the enum member name, so Dark looks up "Dark".
            string locResult = TryFindResource(name.ToString());

            if (!string.IsNullOrEmpty(locResult))
            {
                result = locResult;
            }

            return result;
        }

        /// <summary>
        /// Given a resource name (case sensitive) find the resource of that name in the current locale.
        /// </summary>
        /// <param name="name">The string you want a localized version of.</param>
        /// <returns>The localized version requested. Otherwise, empty string.</returns>
        public static string FindStringResource(string name)
        {
            string result = string.Empty;

            string locResult = TryFindResource(name);

            if (!string.IsNullOrEmpty(locResult))
            {
                result = locResult;
            }

            return result;
        }

        /// <summary>
        /// Given a resource name (case sensitive) find the resource of that name in the current locale.
        /// </summary>
        /// <param name="name">The string you want a localized version of.</param>
        /// <returns>The localized version requested. Otherwise, empty string.</returns>
        public static string FindUrlResource(Enum name)
        {
            string result = string.Empty;

            // The key is prefixed, so a member Dark looks up "UrlDark".
            string locResult = TryFindResource($"Url{name.ToString()}");

            if (!string.IsNullOrEmpty(locResult))
            {
                result = locResult;
            }

            return result;
        }

        /// <summary>
        /// Maps Windows language to resource string except some special cases.
        /// The reason to use this function is because as long as it does not increase,
        /// we can just list the special cases in this function rather than maintaining the whole list of strings (sizes of supported languages are increasing).
        /// Note. So far there is only one special case living in this class. Could do li'l more research and find more special cases in other classes.
        /// </summary>
        /// <param name="userLanguage"></param>
        /// <returns></returns>
        private static string MapLanguage(Language userLanguage)
        {
            // An unrecognised tag throws here. TryFindResource catches it and returns an empty
            // string.
            CultureInfo ci = new CultureInfo(userLanguage.LanguageTag);
            // Windows has language setting "zh-hant" whereas resource files use "zh-TW".
            // By default resource manager uses 2-letter ISO language (ci.TwoLetterISOLanguageName) but for "zh-hant" windows returns "zh" which does not match.
            // Handle this cases separately. None of the above solves the issue.
            if (ci.TwoLetterISOLanguageName.Equals("zh"))
            {
                // "zh-Hant-TW" maps to zh-TW. "zh-Hans-CN", and any other Chinese tag without
                // "hant", maps to zh-CN.
                if (userLanguage.LanguageTag.ToLower().Contains("hant"))
                {
                    return "zh-TW";
                }
                else
                {
                    return "zh-CN";
                }
            }
            else if (ci.TwoLetterISOLanguageName.Equals("nn") || ci.TwoLetterISOLanguageName.Equals("no"))
            {
                // Both Norwegian codes share the "nb" resources.
                return "nb";
            }

            // NOTE. We only have one PT-PT resource file to PT (I'm not sure why but if we create PT resource file, current thread pt-PT is always mapped to PT resource file)
            if (userLanguage.LanguageTag == "pt-PT")
            {
                // This is an exact, case-sensitive match. Other Portuguese tags such as pt-BR fall
                // through to "pt".
                return userLanguage.LanguageTag;
            }

            // For example, "de-DE" becomes "de".
            return ci.TwoLetterISOLanguageName;
        }

        private static Language TryGetUserLanguage()
        {
            try
            {
                // Runs inside ImpersonationContext.FromCurrentSession, so the language list read
                // is the one visible to that context.
                using (ImpersonationContext.FromCurrentSession(string.Empty).Impersonate())
                {
                    // Only the first preferred language is used. An empty list passes null, which
                    // makes the constructor throw.
                    return new Language(
                        Windows.System.UserProfile.GlobalizationPreferences.Languages.FirstOrDefault()
                    );
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                // Rethrown so that TryFindResource logs it again and returns an empty string.
                throw;
            }
        }

        private static string TryFindResource(string name)
        {
            try
            {
                // Resolved on every lookup, so a change in the user's language applies without a
                // restart. Each call pays for the impersonation and a new ResourceManager.
                var mappedLanguage = MapLanguage(TryGetUserLanguage());
                var resourceName = "Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Resources." + mappedLanguage;
                // An embedded .resources name is the base name plus ".resources", for example
                // "...Resources.de.resources".
                var resourceFound = Assembly.GetExecutingAssembly().GetManifestResourceNames().Contains(resourceName + ".resources");

                // If the user's language pack is not pre-defined in resource, go with the Microsoft defined language fallback behavior.
                // More details: https://msdn.microsoft.com/en-us/windows/uwp/design/globalizing/manage-language-and-region#how-windows-chooses-resources-to-use.
                // The fallback option specified in fallback behavior is "en-US" by default and there is no per-application override.
                if (!resourceFound)
                {
                    resourceName = "Torritix.Enterprise.Client.Framework.Plugin.BiosAlert.Resources.en";
                }

                // GetString returns null for an unknown name, and the public callers turn that
                // into an empty string.
                return new ResourceManager(resourceName, Assembly.GetExecutingAssembly()).GetString(name);
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
            }

            // Reached only after an exception, so any failure yields an empty string.
            return string.Empty;
        }

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(StringFinder));
    }
}
