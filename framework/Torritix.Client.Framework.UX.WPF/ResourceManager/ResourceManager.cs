using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;

namespace Torritix.Client.Framework.UX.WPF.ResourceManager.Enums
{
    /// <summary>
    /// The colour themes of the console.
    /// </summary>
    public enum ColorThemeType
    {
        Light,
        LightTheme,
        DarkTheme,
        BlackTextonLightTheme,
        HighContrastTheme
    }

    /// <summary>
    /// The colour sets a plugin can declare resource dictionaries for.
    /// </summary>
    public enum PreDefinedColorType
    {
        LightUIColors,
        DarkUIColors,
        HighContrastUIColors
    }
}

namespace Torritix.Client.Framework.UX.WPF.ResourceManager
{
    /// <summary>
    /// Keeps the resource dictionaries plugins declare per colour set and merges those of the installed colour theme
    /// into the application's resources.
    /// </summary>
    public class ResourceManager
    {
        private static ColorThemeType? _currentlyInstalledColorUIThemeType;
        private readonly Dictionary<PreDefinedColorType, List<ResourceDictionary>> _declared = new Dictionary<PreDefinedColorType, List<ResourceDictionary>>();
        private readonly bool _isUXHostRequired;

        public ResourceManager(bool isUXHostRequired = false)
        {
            _isUXHostRequired = isUXHostRequired;
        }

        /// <summary>
        /// Raised with the new theme when the console's colour theme changes.
        /// </summary>
        public static event EventHandler<ColorThemeType?> ColorThemeChanged;

        public static ColorThemeType? CurrentlyInstalledColorUIThemeType
        {
            get => _currentlyInstalledColorUIThemeType;
            set
            {
                _currentlyInstalledColorUIThemeType = value;
                ColorThemeChanged?.Invoke(null, value);
            }
        }

        public ResourceManager DeclareExtraPreDefinedColorUIResourceDictionaries(PreDefinedColorType colorType, params ResourceDictionary[] dictionaries)
        {
            lock (_declared)
            {
                if (!_declared.TryGetValue(colorType, out var list))
                {
                    _declared[colorType] = list = new List<ResourceDictionary>();
                }

                list.AddRange(dictionaries);
            }

            return this;
        }

        /// <summary>
        /// Merges the declared dictionaries of the installed theme's colour set into the application resources.
        /// </summary>
        public void StageAndCommitResources()
        {
            var application = Application.Current;
            if (application == null)
            {
                if (_isUXHostRequired)
                {
                    throw new InvalidOperationException("No UX host application to commit resources to.");
                }

                return;
            }

            var colorType = CurrentlyInstalledColorUIThemeType switch
            {
                ColorThemeType.DarkTheme => PreDefinedColorType.DarkUIColors,
                ColorThemeType.HighContrastTheme => PreDefinedColorType.HighContrastUIColors,
                _ => PreDefinedColorType.LightUIColors
            };
            List<ResourceDictionary> dictionaries;
            lock (_declared)
            {
                dictionaries = _declared.TryGetValue(colorType, out var list) ? list.ToList() : new List<ResourceDictionary>();
            }

            application.Dispatcher.Invoke(() =>
            {
                foreach (var dictionary in dictionaries.Where(d => !application.Resources.MergedDictionaries.Contains(d)))
                {
                    application.Resources.MergedDictionaries.Add(dictionary);
                }
            });
        }
    }
}
