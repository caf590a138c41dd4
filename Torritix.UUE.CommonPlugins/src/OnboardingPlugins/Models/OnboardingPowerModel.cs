using System;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Languages;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Models
{
    /// <summary>
    /// Onboarding Power page model.
    /// </summary>
    public class OnboardingPowerModel : IOnboardingModel
    {
        /// <inheritdoc/>
        public string Name { get; set; } = Resources.Power_Header;

        /// <inheritdoc/>
        public string Title { get; set; } = Resources.Power_Title;

        /// <inheritdoc/>
        public string Description { get; set; } = Resources.Power_Description;

        /// <inheritdoc/>
        public string ImageName { get; set; } = Resources.Power_Title;

        /// <inheritdoc/>
        public Uri ImagePath { get; set; } = new Uri(OnboardingNavigationHelper.GetApplicationBasePath() + "Power.png", UriKind.RelativeOrAbsolute);
    }
}
