/*
 * Chooses the onboarding flow from a registry value that lists legacy apps, and supplies the
 * theme-dependent base path for onboarding images. The flow is worked out on the first read of
 * NavigationType and cached for the life of the instance. A failed registry read is logged and
 * treated as null, which yields a new-install flow.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF.ResourceManager;
using Torritix.Client.Framework.UX.WPF.ResourceManager.Enums;
using Microsoft;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers;

public class OnboardingNavigationHelper : IOnboardingNavigationHelper
{
    private readonly ILog _log;
    /// <summary>
    /// Nullable so that "not yet computed" can be told apart from a computed value.
    /// </summary>
    private OnboardingNavigationType? _navigationType;
    public OnboardingNavigationHelper(ILog log)
    {
        _log = log;
    }

    [ExcludeFromCodeCoverage]
    public OnboardingNavigationType NavigationType => _navigationType ??= GetNavigationType();

    [ExcludeFromCodeCoverage]
    private OnboardingNavigationType GetNavigationType()
    {
        var names = GetLegacyAppNames();
        // A missing, empty or whitespace-only value means no legacy app was recorded.
        if (string.IsNullOrWhiteSpace(names))
        {
            return OnboardingNavigationType.NewInstall;
        }

        // Checked before the optimizer names, so a record naming both apps yields the SytaNix
        // flow.
        if (names.Contains("SytaNix"))
        {
            return OnboardingNavigationType.UpgradeFromSytaNix;
        }

        // `string.Contains` compares ordinally and case-sensitively, so "ralveza" in lower case
        // would not match here.
        if (names.Contains("RalveZa") || names.Contains("Torritix Optimizer"))
        {
            return OnboardingNavigationType.UpgradeFromRalveZa;
        }

        // The value names apps, but none that this method recognises.
        return OnboardingNavigationType.NewInstall;
    }

    [ExcludeFromCodeCoverage]
    private string GetLegacyAppNames()
    {
        const string REG_INSTALL_FOLDER = @"SOFTWARE\TORRITIX\RalveZa\";
        var regKey = "LegacyApps";
        try
        {
            return RegistryWrapper.LocalMachine.GetRegKeyString(REG_INSTALL_FOLDER, regKey);
        }
        catch (Exception e)
        {
            // The exception is swallowed after logging, and the null that follows leads
            // GetNavigationType to NewInstall.
            _log.Error("Failed to get uninstalled legacy app names.", e);
        }

        return null;
    }


    [ExcludeFromCodeCoverage]
    private string GetInstallDateTime()
    {
        const string REG_INSTALL_FOLDER = @"SOFTWARE\TORRITIX\RalveZa\";
        var regKey = "InstallDateTime";
        try
        {
            return RegistryWrapper.LocalMachine.GetRegKeyString(REG_INSTALL_FOLDER, regKey);
        }
        catch (Exception e)
        {
            _log.Error("Failed to get install date time.", e);
        }

        return null;
    }

    [ExcludeFromCodeCoverage]
    private string GetUpdateDateTime()
    {
        const string REG_INSTALL_FOLDER = @"SOFTWARE\TORRITIX\RalveZa\";
        var regKey = "UpdateDateTime";
        try
        {
            return RegistryWrapper.LocalMachine.GetRegKeyString(REG_INSTALL_FOLDER, regKey);
        }
        catch (Exception e)
        {
            _log.Error("Failed to get update date time.", e);
        }

        return null;
    }

    [ExcludeFromCodeCoverage]
    public static string GetApplicationBasePath()
    {
        // Only the dark theme selects the DarkTheme folder, and every other theme gets LightTheme.
        // The trailing slash is needed because callers append a bare file name.
        return ResourceManager.CurrentlyInstalledColorUIThemeType == ColorThemeType.DarkTheme ? "pack://application:,,,/Torritix.UUE.CommonPlugins;component/OnboardingPlugins/Assets/DarkTheme/" : "pack://application:,,,/Torritix.UUE.CommonPlugins;component/OnboardingPlugins/Assets/LightTheme/";
    }
}
