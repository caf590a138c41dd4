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
    /// The theme a user picks for the console (kept as an int under the product's UITheme registry value).
    /// </summary>
    public enum ClientTheme
    {
        Default = 0,
        Light = 1,
        Dark = 2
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

namespace Torritix.Client.Framework.UX.WPF.ResourceManager.Interfaces
{
    /// <summary>
    /// Chooses the console's colour theme and commits the resources of it.
    /// </summary>
    public interface IResourceManager
    {
        IResourceManager UseLightTheme();

        IResourceManager UseDarkTheme();

        /// <summary>
        /// Follows the app mode (light or dark) Windows is set to.
        /// </summary>
        IResourceManager UseAppTheme();

        IResourceManager DeclareExtraPreDefinedColorUIResourceDictionaries(PreDefinedColorType colorType, params ResourceDictionary[] dictionaries);

        void StageAndCommitResources();
    }
}

namespace Torritix.Client.Framework.UX.WPF.ResourceManager
{
    using Torritix.Client.Framework.UX.WPF.ResourceManager.Interfaces;

    /// <summary>
    /// Keeps the resource dictionaries plugins declare per colour set and merges those of the installed colour theme
    /// into the application's resources.
    /// </summary>
    public class ResourceManager : IResourceManager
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

        public IResourceManager UseLightTheme()
        {
            CurrentlyInstalledColorUIThemeType = ColorThemeType.LightTheme;
            return this;
        }

        public IResourceManager UseDarkTheme()
        {
            CurrentlyInstalledColorUIThemeType = ColorThemeType.DarkTheme;
            return this;
        }

        public IResourceManager UseAppTheme()
        {
            object appsUseLightTheme = null;
            try
            {
                appsUseLightTheme = Microsoft.Win32.Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize", "AppsUseLightTheme", 1);
            }
            catch (PlatformNotSupportedException)
            {
            }

            return appsUseLightTheme is int light && light == 0 ? UseDarkTheme() : UseLightTheme();
        }

        IResourceManager IResourceManager.DeclareExtraPreDefinedColorUIResourceDictionaries(PreDefinedColorType colorType, params ResourceDictionary[] dictionaries)
            => DeclareExtraPreDefinedColorUIResourceDictionaries(colorType, dictionaries);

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

namespace Torritix.Client.Framework.UX.WPF.ResourceManager
{
    using Torritix.Client.Framework.UX.WPF.ResourceManager.Interfaces;

    /// <summary>
    /// The user's theme choice of a client (console or systray).
    /// </summary>
    public interface IClientTheme
    {
        ClientTheme CurrentTheme { get; }

        void Load();

        void Save(ClientTheme theme);
    }

    /// <summary>
    /// The resource manager subsystem of a client: the resource manager its windows take their theme from.
    /// </summary>
    public interface IResourceManagerSubsystem
    {
        IResourceManager ResourceManager { get; }
    }

    /// <inheritdoc cref="IResourceManagerSubsystem"/>
    public class ResourceManagerSubsystem : IResourceManagerSubsystem
    {
        public IResourceManager ResourceManager { get; set; }

        /// <summary>
        /// True applies the app theme to the windows' content only, not to their frames.
        /// </summary>
        public bool AppThemeOnContentOnly { get; set; }
    }
}
