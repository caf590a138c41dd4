using System;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Helpers;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Interfaces;
using Torritix.UUE.CommonPlugins.OnboardingPlugins.Languages;

namespace Torritix.UUE.CommonPlugins.OnboardingPlugins.Models
{
    /// <summary>
    /// Onboarding Display page model.
    /// </summary>
    public class OnboardingDisplayModel : IOnboardingModel
    {
        /// <inheritdoc/>
        public string Name { get; set; } = Resources.Display_Header;

        /// <inheritdoc/>
        public string Title { get; set; } = Resources.Display_Title;

        /// <inheritdoc/>
        public string Description { get; set; } = Resources.Display_Description;

        /// <inheritdoc/>
        public string ImageName { get; set; } = Resources.Display_Title;

        /// <inheritdoc/>
        public Uri ImagePath { get; set; } = new Uri(OnboardingNavigationHelper.GetApplicationBasePath() + "Display.png", UriKind.RelativeOrAbsolute);
    }
}
