/*
 * Content for the onboarding welcome page. The name and description come from localized resources,
 * while the title and image name are the platform name from the device info provider.
 */
using Torritix.UUE.CommonPlugins.Helpers;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using Torritix.UUE.CoreInterfaces.Telemetry.Providers;
using System;
using System.Diagnostics.CodeAnalysis;
using static Torritix.UUE.CommonPlugins.OnboardingPlugins.Languages.Resources;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Models;

public class OnboardingWelcomeModel : IOnboardingModel
{
    private readonly IDeviceInfoProvider _deviceInfoProvider;

    public string Name { get; set; } = Welcome;

    public string Description { get; set; } = Welcome_Message_Description;

    public OnboardingWelcomeModel(IDeviceInfoProvider deviceInfoProvider)
    {
        _deviceInfoProvider = deviceInfoProvider;
        Title = _deviceInfoProvider.GetPlatformName();
        ImageName = Title;
        // The path is fixed to the LightTheme folder instead of going through
        // GetApplicationBasePath, so the same image is used under every theme. The file name comes
        // from ImagePathHelper for this device.
        ImagePath = new Uri("pack://application:,,,/Torritix.UUE.CommonPlugins;component/OnboardingPlugins/Assets/LightTheme/" + ImagePathHelper.GetPlatformImageName(_deviceInfoProvider) + ".png", UriKind.RelativeOrAbsolute);
    }

    public string Title { get; set; }

    public string ImageName { get; set; }

    public Uri ImagePath { get; set; }
}
