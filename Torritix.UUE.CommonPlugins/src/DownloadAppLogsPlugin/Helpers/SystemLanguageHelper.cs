namespace Torritix.UUE.CommonPlugins.DownloadAppLogsPlugin.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// The Windows display language and the language the save dialog is shown in.
    /// </summary>
    public class SystemLanguageHelper : ISystemLanguageHelper
    {
        private const string DefaultDisplayLanguage = "en";

        private static readonly HashSet<string> SupportedLanguages = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "de", "es", "es-ES", "fr", "ja", "ko", "pt-BR", "zh-Hans", "zh-Hant"
        };

        public CultureInfo GetWindowsDisplayLanguage() => CultureInfo.CurrentUICulture;

        /// <summary>
        /// The language itself or its nearest supported parent ("fr-CA" gives "fr"); English when none is supported.
        /// </summary>
        public CultureInfo GetDisplayLanguageForSystemDialog(CultureInfo language)
        {
            for (; language != null && !Equals(language, CultureInfo.InvariantCulture); language = language.Parent)
            {
                if (SupportedLanguages.Contains(language.Name))
                {
                    return language;
                }
            }
            return new CultureInfo(DefaultDisplayLanguage);
        }
    }
}
